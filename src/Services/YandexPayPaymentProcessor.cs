/*
 * The plugin's payment system in the host. Pay creates the QR payment with a purchase service taken
 * fresh for each payment, so saved settings apply at once, and waits on the wait dialog. The payment
 * stands only when the dialog left it successful and the service says it is paid; its data is kept
 * for the return, which asks the service to return the sale.
 */
using System;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Services
{
    public class YandexPayPaymentProcessor : IPaymentProcessor
    {
        private readonly Func<IPurchaseService> _purchaseServiceFactory;
        private readonly Func<IViewService> _viewServiceFactory;

        public YandexPayPaymentProcessor(
            Func<IPurchaseService> purchaseServiceFactory,
            Func<IViewService> viewServiceFactory)
        {
            _purchaseServiceFactory = purchaseServiceFactory;
            _viewServiceFactory = viewServiceFactory;
        }

        public string PaymentSystemKey => "yandex_pay_key";

        public string PaymentSystemName => "Яндекс Пэй";

        public void Pay(decimal sum, IOrder order, IPaymentDataContext context)
        {
            var purchaseService = _purchaseServiceFactory();
            var paymentData = purchaseService.CreateAndGetPayData(sum, order.Items);
            if (!paymentData.Success)
            {
                throw new PaymentActionFailedException(paymentData.ErrorMessage);
            }

            _viewServiceFactory().ShowWaitPaymentDialog(purchaseService, paymentData);

            // The wait dialog also closes on a sale cancelled by the service, leaving Success set.
            if (!paymentData.Success || purchaseService.IsPaid(paymentData.SaleToken, true) != PayStatus.Paid)
            {
                throw new PaymentActionFailedException(paymentData.ErrorMessage ?? "Оплата была отменена.");
            }

            context.SetCustomData(new YandexPayCustomData
            {
                SaleToken = paymentData.SaleToken,
                PayLink = paymentData.PayLink,
                PayType = PayType.YandexPay
            });
        }

        public void ReturnPayment(decimal sum, IOrder order, IPaymentDataContext context)
        {
            var result = _purchaseServiceFactory().CancelPay(context.GetCustomData<YandexPayCustomData>().SaleToken);
            if (!result.Success)
            {
                throw new PaymentActionFailedException(result.ErrorMessage);
            }
        }
    }
}
