/*
 * Opens the plugin's windows through the dialog service. The configurator opens only for an
 * administrator; otherwise a notification explains the PIN requirement. A payment wait pairs a QR
 * view on the guest screen with a wait dialog. The dialog gets delegates that poll the purchase
 * service, plus cancel and complete actions that update the payment data and switch the guest
 * view's state. View models get their arguments as Autofac named parameters, which bind by
 * constructor parameter name, so those names must match.
 */
using System.Windows.Forms;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.App.Enums;
using System;
using Autofac;
using System.Reactive.Linq;
using Serilog;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="logger">Сервис логгирования.</param>
        /// <param name="dialogService">Сервис диалоговых окон.</param>
        public ViewService(ILogger logger, IDialogService dialogService)
        {
            _logger = logger;
            _dialogService = dialogService;
        }
        

        /// <inheritdoc />
        public void ShowYandexPayConfiguratorDialog(Resto.Front.Api.UI.IViewManager viewManager)
        {
            if (viewManager.CheckAdminPermission())
            {
                _dialogService.ShowDialog<YandexPayConfiguratorViewModel>(new NamedParameter("viewManager", viewManager));
                return;
            }

            _dialogService.ShowNotification(
                "Ошибка",
                "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.",
                "Назад");
        }


        /// <inheritdoc />
        public GuestQrViewModel ShowGuestQr(string qrCodeString)
        {
            // Вывод qr кода для гостя
            var screen = ScreenHelper.GetScreen(item => !item.Primary);

            // Any non-primary screen counts as the guest screen. With none, null is returned, and
            // callers must cope with having no QR view.
            if (screen == null)
            {
                _logger.Information("Гостевой экран отсутствует, вывод QR кода для гостя не производится.");

                return null;
            }

            return _dialogService.Show<GuestQrViewModel>(
                processAttaching: ProcessAttachingType.Background,
                screen: screen,
                new NamedParameter("qrCodeString", qrCodeString));
        }


        /// <summary>
        /// Показать диалоговое окно ожидания оплаты гостя.
        /// </summary>
        /// <param name="title">Заголовок окна ожидания.</param>
        /// <param name="description">Описание окна ожидания.</param>
        /// <param name="cancelButtonText">Текст на кнопке отмены.</param>
        /// <param name="isComplete">Делегат проверки оплаты.</param>
        /// <param name="onCancel">Действие при отмене оплаты.</param>
        /// <param name="onComplete">Действие при отметке оплаты.</param>
        private void ShowYandexPayWait(
            string title,
            string description,
            string cancelButtonText,
            Func<PayStatus> isComplete,
            Func<PayStatus> isForceComplete,
            Action onCancel,
            Action onComplete)
        {
            _dialogService.ShowDialog<YandexPayWaitViewModel>(
                new NamedParameter("title", title),
                new NamedParameter("description", description),
                new NamedParameter("cancelButtonText", cancelButtonText),
                new NamedParameter("isComplete", isComplete),
                new NamedParameter("isForceComplete", isForceComplete),
                new NamedParameter("onCancel", onCancel),
                new NamedParameter("onComplete", onComplete));
        }

        /// <inheritdoc />
        public void ShowWaitPaymentDialog(
            IPurchaseService purchaseService,
            YandexPayPaymentData paymentData)
        {
            // viewModel is null when no guest screen exists, which is why both actions below call
            // it with ?.
            var viewModel = ShowGuestQr(paymentData.PayLink);

            // isComplete reads the cached status, while isForceComplete queries the service
            // directly for the dialog's check-status button.
            ShowYandexPayWait(
                title: "Ожидание оплаты гостя через Яндекс Пэй",
                description: "Если ожидание статуса оплаты происходит длительное время, пожалуйста, нажмите на кнопку «Проверить статус оплаты».",
                cancelButtonText: "Отмена",
                isComplete: () => purchaseService.IsPaid(paymentData.SaleToken, false),
                isForceComplete: () => purchaseService.IsPaid(paymentData.SaleToken, true),
                onCancel: () =>
                {
                    // Changes the caller's own paymentData object, so the cancellation is visible
                    // to whoever passed it in. It then stops the service wait and shows the
                    // cancelled state on the guest screen.
                    paymentData.Success = false;
                    paymentData.ErrorMessage = "Оплата была отменена.";
                    purchaseService.CancelPay();
                    viewModel?.SetCancelStateCommand.Execute().RunAsync(default);
                },
                onComplete: () =>
                {
                    viewModel?.SetPaidStateCommand.Execute().RunAsync(default);
                });
        }
    }
}
