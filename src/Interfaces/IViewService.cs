/*
 * Declares the plugin's windows: the configurator, shown through a host view manager; the guest QR
 * screen, which returns its view model; and the payment wait dialog.
 */
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис окон плагина.
    /// </summary>
    public interface IViewService
    {
        void ShowYandexPayConfiguratorDialog(IViewManager viewManager);

        GuestQrViewModel ShowGuestQr(string qrCodeString);

        void ShowWaitPaymentDialog(IPurchaseService purchaseService, YandexPayPaymentData paymentData);
    }
}
