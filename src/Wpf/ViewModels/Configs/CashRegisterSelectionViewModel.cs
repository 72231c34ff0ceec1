/*
 * Lets the user pick one cash register from the list the POS client returns and stores its key in
 * the remote configuration. LoadConfigCommand starts LoadPosItemsCommand. That command reads the
 * configuration and the register list on a worker task, then refills Items on the view's
 * dispatcher, marking the entry whose key equals the stored PosKey. A change-set subscription on
 * Items assigns the selected entry to Item, and Item gates SaveConfigCommand. Saving writes the
 * key, shows a notification and closes the window, while Back navigates to the previous screen;
 * both dispose every subscription, so an instance is not reused afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using DynamicData;
using DynamicData.Binding;
using Plugin.App.Models;
using Plugin.Sdk.Logging;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    public class CashRegisterSelectionViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;
        private readonly RemoteConfigurationService<YandexPayConfig> _configurationService;
        private readonly IPosClient _posClient;
        private readonly IDialogService _dialogService;

        [Reactive] public ObservableCollection<PosItem> Items { get; set; }
        [Reactive] public PosItem Item { get; set; }
        [Reactive] public int ItemsCount { get; set; }


        public CashRegisterSelectionViewModel(
            ILogger logger,
            RemoteConfigurationService<YandexPayConfig> configurationService,
            IScreen screen,
            IPosClient posClient,
            IDialogService dialogService)
        {
            _posClient = posClient;
            _configurationService = configurationService;
            _dialogService = dialogService;

            _logger = logger;
            HostScreen = screen;

            Items = new ObservableCollection<PosItem>();

            // WhenAnyValue watches only the Item property itself, so reassigning Item re-evaluates
            // the save condition, but flipping Selected in place on the current Item does not.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.Item, CanSaveConfig);
            LoadPosItemsCommand = ReactiveCommand.CreateFromObservable(LoadPosItems);
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            BackCommand = ReactiveCommand.CreateFromObservable(Back);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);

            _disposables = new CompositeDisposable();
            _disposables.Add(LoadConfigCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(SaveConfigCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(BackCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(LoadPosItemsCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            // AutoRefresh re-emits a change when an item raises a property change, so toggling
            // Selected on an entry re-runs this query. The query scans only the changes in each
            // batch, not the whole collection. When no changed entry is selected, the Where drops
            // the batch and Item keeps its previous value, so this pipeline never resets Item to
            // null.
            _disposables.Add(Items
                .ToObservableChangeSet()
                .AutoRefresh()
                .Select(x => x.FirstOrDefault(item => item.Item.Current?.Selected == true))
                .Where(x => x != null)
                .Select(x => x.Item.Current)
                .Subscribe(item => { Item = item; }));
        }

        #region Properties

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen; for any other screen the cast yields null
        /// and this getter throws NullReferenceException.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        public string UrlPathSegment { get; } = "CashRegisterSelectionViewModel";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadPosItemsCommand { get; }
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }
        public IObservable<bool> CanSaveConfigObservable { get; }

        #endregion


        #region Methods

        public IObservable<Unit> LoadPosItems()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                var config = _configurationService.Load();
                // A null list from the client becomes an empty list, so the UI shows zero
                // registers instead of failing. Example: stored PosKey "B" and registers A and B
                // give A unselected and B selected.
                var items = _posClient.GetPosList()?.Select(item => new PosItem
                {
                    Name = item.PosName,
                    Key = item.PosKey,
                    Selected = item.PosKey == config.PosKey
                })?.ToList() ?? Enumerable.Empty<PosItem>().ToList();

                // Items is bound to the view, so count, clear and refill run together on the UI
                // dispatcher rather than on the worker task.
                Dispatcher.Invoke(() =>
                {
                    ItemsCount = items.Count;
                    Items.Clear();
                    Items.AddRange(items);
                });
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> LoadConfig()
        {
            return Observable.Start(() =>
            {
                // The returned task is not awaited, so LoadConfig completes before the items
                // arrive; failures surface through LoadPosItemsCommand's ThrownExceptions log
                // subscription.
                LoadPosItemsCommand.Execute().RunAsync(CancellationToken.None);
            }, RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> SaveConfig()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                var config = _configurationService.Load();
                // Item is non-null with Selected true whenever the command can execute, because
                // CanSaveConfigObservable gates it.
                config.PosKey = Item?.Key;
                _configurationService.Save(config);
                _dialogService.ShowNotification(
                    title: "Настройка завершена успешно",
                    content: "Теперь вы можете принимать оплату\nс помощью Яндекс Пэй.",
                    actionText: "Хорошо");
                Dispatcher.Invoke(() =>
                {
                    // Disposing first stops the exception logging and the Items-to-Item tracking
                    // before the window closes.
                    _disposables.Dispose();
                    (HostScreen as AppRouterScreen).View.Close();
                });
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> Back()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    _disposables.Dispose();
                    HostScreen.Router.NavigateBack.Execute().RunAsync(CancellationToken.None);
                });
            }), RxApp.MainThreadScheduler);
        }

        #endregion


        #region Validates

        private bool CanSaveConfig(PosItem item)
        {
            // Returns false for a null item.
            return item?.Selected ?? false;
        }

        #endregion
    }
}
