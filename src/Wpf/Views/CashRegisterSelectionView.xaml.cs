/*
 * A WPF control that shows the view model's Items in a list and ties its save and back buttons to
 * the view model's commands. The bindings are made inside WhenActivated, so each deactivation
 * disposes them and each activation makes them again. The theme comes from a ResourceService found
 * through Splat. When the control loads, it runs the view model's load command, so ViewModel must
 * be set by then.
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
    public partial class CashRegisterSelectionView : UserControl, IViewFor<CashRegisterSelectionViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(CashRegisterSelectionViewModel),
            typeof(CashRegisterSelectionView));

        public CashRegisterSelectionViewModel ViewModel
        {
            get => (CashRegisterSelectionViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (CashRegisterSelectionViewModel)value; }

        public CashRegisterSelectionView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // One-way binding: changes to Items reach the list, and nothing flows back to the
                // view model.
                this.OneWayBind(ViewModel, x => x.Items, x => x.ItemsList.ItemsSource)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.SaveButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
            });

            // If there is no locator or no registered ResourceService, the control keeps its
            // default resources.
            Locator.Current?.GetService<ResourceService>()
                ?.SetTheme(this.Resources);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Execute gives a cold observable, and RunAsync subscribes to it. The call is not
            // awaited, so loading goes on after the handler returns. WPF can raise Loaded again
            // when the control re-enters the tree, and each time loads again.
            ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
