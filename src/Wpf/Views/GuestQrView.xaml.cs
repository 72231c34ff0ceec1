/*
 * A WPF control that shows a guest payment QR code and its status. On activation it binds the view
 * model's QR image. It also maps State to a caption and to which of two overlay grids is visible,
 * and disposes these bindings on deactivation. A resource service, if Splat has one, applies its
 * theme to the control's resources. When the control loads, the view model's command generates the
 * QR code.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Configs;
using ReactiveUI;
using Splat;
using Plugin.Sdk.Wpf.Services;
using System.Threading;

namespace Plugin.App.Wpf.Views
{
    public partial class GuestQrView : UserControl, IViewFor<GuestQrViewModel>
    {
        /// <summary>
        /// A dependency property, so XAML and ReactiveUI can set the view model; the CLR property
        /// below only wraps it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(GuestQrViewModel),
            typeof(GuestQrView));

        public GuestQrViewModel ViewModel
        {
            get => (GuestQrViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GuestQrViewModel)value; }

        public GuestQrView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, x => x.QrCodeSource, x => x.QrCodeImage.Source)
                    .DisposeWith(disposable);

                // Paid and Cancel get their own captions; any other state, the default included,
                // shows the waiting caption.
                this.OneWayBind(ViewModel, x => x.State, x => x.StateTextBlock.Text,
                        x => x switch
                        {
                            Enums.GuestQrViewState.Paid => "Оплачено",
                            Enums.GuestQrViewState.Cancel => "Отмена",
                            _ => "Ожидание оплаты"
                        })
                    .DisposeWith(disposable);

                // At most one overlay is visible: Paid shows this grid, Cancel the next one, and
                // any other state neither.
                this.OneWayBind(ViewModel, x => x.State, x => x.PaidBackgroundGrid.Visibility,
                        x => x is Enums.GuestQrViewState.Paid
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.State, x => x.CancelBackgroundGrid.Visibility,
                        x => x is Enums.GuestQrViewState.Cancel
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(disposable);
            });
            Locator.Current?.GetService<ResourceService>()
                ?.SetTheme(this.Resources);

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts generation without awaiting it and with no cancellation, so it is not stopped
            // if the control unloads. ViewModel must already be set when Loaded fires.
            ViewModel.GenerateQrCodeCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
