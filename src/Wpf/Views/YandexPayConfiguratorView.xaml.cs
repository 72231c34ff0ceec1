/*
 * A WPF control that binds its save and close buttons to the view model's commands while the
 * control is active. It starts the view model's load command when it is loaded, and it takes its
 * theme from a ResourceService when Splat can supply one. ViewModel must be set before loading, or
 * the load handler fails on null.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class YandexPayConfiguratorView : UserControl, IViewFor<YandexPayConfiguratorViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(YandexPayConfiguratorViewModel),
            typeof(YandexPayConfiguratorView));

        public YandexPayConfiguratorViewModel ViewModel
        {
            get => (YandexPayConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (YandexPayConfiguratorViewModel)value; }

        public YandexPayConfiguratorView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // These command bindings are disposed on deactivation through DisposeWith and
                // bound again on the next activation.
                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.SaveButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                    .DisposeWith(disposable);
            });

            Locator.Current?.GetService<ResourceService>()
                ?.SetTheme(this.Resources);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing through RunAsync is what starts the cold command; the returned task is
            // not awaited.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
