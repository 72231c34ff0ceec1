/*
 * Groups the sale token, payment link and payment type of one QR payment in a single object.
 */
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    public class YandexPayCustomData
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
        /// Тип оплаты.
        /// </summary>
        public PayType PayType { get; set; }
    }
}
