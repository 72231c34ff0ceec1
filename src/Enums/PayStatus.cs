namespace Plugin.App.Enums
{
    /// <summary>
    /// Статус оплаты.
    /// </summary>
    public enum PayStatus
    {
        NotPaid,
        Paid,
        Cancelled,
        NoConnection
    }
}
