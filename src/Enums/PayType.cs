namespace Plugin.App.Enums
{
    /// <summary>
    /// Тип оплаты.
    /// </summary>
    public enum PayType
    {
        /// <summary>
        /// Оплата гостем по QR коду.
        /// </summary>
        YandexPay
    }
}
