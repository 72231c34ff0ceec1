/*
 * Carries a payment's outcome between the purchase service and the views. A failure sets Success
 * to false and gives a message.
 */
namespace Plugin.App.Models
{
    /// <summary>
    /// A successful return sets only Success. The wait dialog's cancel also rewrites Success and
    /// ErrorMessage on this object.
    /// </summary>
    public class YandexPayPaymentData
    {
        /// <summary>
        /// Токен операции.
        /// </summary>
        public string SaleToken { get; set; }

        /// <summary>
        /// Ссылка для оплаты.
        /// </summary>
        public string PayLink { get; set; }

        /// <summary>
        /// Статус успешной обработки данных. При false есть сообщение ошибки.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Сообщение ошибки.
        /// </summary>
        public string ErrorMessage { get; set; }

    }
}
