/*
 * Edits the user token of the payment configuration and checks it against the service before
 * persisting and moving on to register selection. LoadConfig keeps the stored configuration in
 * _config and copies its token into the bound UserToken. SaveConfig reads _config, so LoadConfig
 * has to run first or _config is null and saving throws. SaveConfig builds a candidate
 * configuration, resolves a POS client for it from the container and calls GetPos. Each failure
 * shows its own notification and stops. On success the stored PosKey is carried over, the
 * configuration is saved and the view navigates to CashRegisterSelectionViewModel.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Plugin.Sdk.Logging;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    public class YandexPayConfiguratorViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;
        private readonly RemoteConfigurationService<YandexPayConfig> _configurationService;
        private readonly IDialogService _dialogService;

        private YandexPayConfig _config;

        [Reactive] public string UserToken { get; set; }

        public IObservable<bool> CanSaveConfigObservable { get; }

        public YandexPayConfiguratorViewModel(
            ILogger logger,
            RemoteConfigurationService<YandexPayConfig> configurationService,
            IScreen screen,
            IViewManager viewManager,
            IDialogService dialogService)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;
            _dialogService = dialogService;

            _logger = logger;

            // The save condition tracks the token text, so SaveConfigCommand turns on as soon as
            // the field is non-empty.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.UserToken, CanSaveConfig);
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);

            _disposables = new CompositeDisposable();
            _disposables.Add(LoadConfigCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(SaveConfigCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
        }

        #region Properties

        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        public string UrlPathSegment { get; } = "YandexPayConfiguratorViewModel";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand
        {
            get
            {
                return ReactiveCommand.Create(() =>
                {
                    _disposables?.Dispose();
                    (HostScreen as AppRouterScreen).View.Close();
                });
            }
        }

        #endregion


        #region Methods

        public IObservable<Unit> LoadConfig()
        {
            return Observable.Start(() =>
            {
                _config = _configurationService.Load();
                UserToken = _config.UserToken;
            }, RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // Only these four values come from _config; any other properties of the new object
                // keep the type's defaults. PosKey is added after the access check, so GetPos runs
                // with a configuration that has no register key yet.
                var config = new YandexPayConfig
                {
                    Server = _config.Server,
                    ApiKey = _config.ApiKey,
                    UserToken = UserToken,
                    PayLifetimeInSecond = _config.PayLifetimeInSecond
                };

                if (CheckAccessToYandexPay(config))
                {
                    config.PosKey = _config.PosKey;
                    _configurationService.Save(config);
                    // Navigation touches the view, so it is marshalled onto the UI dispatcher from
                    // the worker task.
                    Dispatcher.Invoke(() => { _dialogService.Navigate<CashRegisterSelectionViewModel>(HostScreen); });
                }
            }), RxApp.MainThreadScheduler);
        }

        #endregion


        #region Validates

        internal bool CanSaveConfig(string userToken)
        {
            // Only null and "" are rejected; a whitespace token such as "  " passes.
            if (string.IsNullOrEmpty(userToken))
                return false;

            return true;
        }

        internal bool CheckAccessToYandexPay(YandexPayConfig config)
        {
            // The NamedParameter makes the container build the client from the candidate
            // configuration rather than the saved one, so the check exercises the new token.
            var res = PluginContext.Container
                .Resolve<IPosClient>(new NamedParameter("settings", config))
                .GetPos();
            // Status code 0 is handled as no response at all and is checked before
            // IsSuccessStatusCode, so an unreachable service gets the network message instead of
            // the generic error one.
            if (res.StatusCode == 0)
            {
                _dialogService.ShowNotification(
                    title: "Ошибка",
                    content: "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.",
                    actionText: "Назад");
                return false;
            }

            if (!res.IsSuccessStatusCode)
            {
                _dialogService.ShowNotification(
                    title: "Ошибка",
                    content: "Система Яндекс Пэй ответила ошибкой попробуйте еще раз.",
                    actionText: "Назад");
                return false;
            }

            // Both a null Data and an empty list count as the service not being activated for this
            // token.
            if (res.Data?.Any() != true)
            {
                _dialogService.ShowNotification(
                    title: "Ошибка",
                    content: "Система Яндекс Пэй не активирована. Вернитесь на предыдущий шаг и проверьте корректность введенных данных.",
                    actionText: "Назад");
                return false;
            }

            return true;
        }

        #endregion
    }
}
