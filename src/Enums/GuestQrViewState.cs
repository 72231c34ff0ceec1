namespace Plugin.App.Enums
{
    /// <summary>
    /// Состояние экрана гостя: ожидание идёт и до показа QR кода.
    /// </summary>
    public enum GuestQrViewState
    {
        Wait,
        Paid,
        Cancel
    }
}
