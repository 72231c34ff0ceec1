/*
 * Shows a guest a QR code built from the string passed in and then reports the payment result
 * before closing. GenerateQrCode encodes the string on a worker task and, on the view's
 * dispatcher, sets State to Wait and publishes the image. SetPaidState and SetCancelState share
 * SetStateAndClose. It shows the Paid or Cancel state, waits 5 or 3 seconds, closes the window and
 * disposes the exception-logging subscriptions. Every property change goes through the dispatcher
 * of the AppRouterScreen's view, so HostScreen has to be an AppRouterScreen.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Plugin.App.Enums;
using Plugin.Sdk.Logging;
using Plugin.Sdk.Wpf.ViewModels;
using QRCoder;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    public class GuestQrViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;

        private readonly string _qrCodeString;

        [Reactive] public DrawingImage QrCodeSource { get; set; }
        [Reactive] public GuestQrViewState State { get; set; }


        public GuestQrViewModel(ILogger logger, IScreen screen, string qrCodeString)
        {
            _qrCodeString = qrCodeString;
            _logger = logger;
            HostScreen = screen;

            GenerateQrCodeCommand = ReactiveCommand.CreateFromObservable(GenerateQrCode);
            SetPaidStateCommand = ReactiveCommand.CreateFromObservable(SetPaidState);
            SetCancelStateCommand = ReactiveCommand.CreateFromObservable(SetCancelState);

            _disposables = new CompositeDisposable();
            _disposables.Add(GenerateQrCodeCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(SetPaidStateCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(SetCancelStateCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
        }

        #region Properties

        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        public string UrlPathSegment { get; } = "GuestQrViewModel";
        public IScreen HostScreen { get; }

        public ReactiveCommand<Unit, Unit> GenerateQrCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> SetPaidStateCommand { get; }
        public ReactiveCommand<Unit, Unit> SetCancelStateCommand { get; }

        #endregion


        #region Methods

        public IObservable<Unit> GenerateQrCode()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                var qrGenerator = new QRCodeGenerator();
                // ECC level L is QRCoder's lowest error-correction level, which gives the smallest
                // symbol for a given payload.
                var qrCodeData = qrGenerator.CreateQrCode(_qrCodeString, QRCodeGenerator.ECCLevel.L);
                var qrCode = new XamlQRCode(qrCodeData);
                Dispatcher.Invoke(() =>
                {
                    State = GuestQrViewState.Wait;
                    // Ten pixels per module, opaque black modules, a fully transparent light
                    // colour (alpha 00) and no quiet zone, so the background behind the image
                    // shows through.
                    QrCodeSource = qrCode.GetGraphic(10, "#FF000000", "#00FFFFFF", false);
                });
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SetPaidState()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
                {
                    SetStateAndClose(GuestQrViewState.Paid, TimeSpan.FromSeconds(5));
                })
            , RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SetCancelState()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                SetStateAndClose(GuestQrViewState.Cancel, TimeSpan.FromSeconds(3));
            })
            , RxApp.MainThreadScheduler);
        }

        private void SetStateAndClose(GuestQrViewState state, TimeSpan sleepBeforeClose)
        {
            Dispatcher.Invoke(() => { State = state; });
            // The sleep blocks the worker task rather than the UI thread, so the view keeps
            // rendering the new state during the pause.
            Thread.Sleep(sleepBeforeClose);
            Dispatcher.Invoke(() =>
            {
                // The finally disposes the subscriptions even when closing the window throws.
                try
                {
                    (HostScreen as AppRouterScreen).View.Close();
                }
                finally
                {
                    _disposables.Dispose();
                }
            });
        }

        #endregion
    }
}
