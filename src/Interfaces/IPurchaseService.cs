/*
 * Declares the QR payment calls: create payment data from a cost, the order's root items and
 * optional staff, cancel with or without a sale token, and read a sale's PayStatus.
 */
using System.Collections.Generic;
using Clients.NewPay.Models;
using Plugin.App.Enums;
using Plugin.App.Models;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис оплаты по QR коду.
    /// </summary>
    public interface IPurchaseService
    {
        YandexPayPaymentData CreateAndGetPayData(decimal cost, IReadOnlyCollection<IOrderRootItem> items, Staff staff = null);

        void CancelPay();

        YandexPayPaymentData CancelPay(string saleToken);

        PayStatus IsPaid(string saleToken, bool force);
    }
}
