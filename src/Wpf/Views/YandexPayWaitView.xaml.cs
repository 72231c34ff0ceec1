/*
 * A WPF control for the screen that waits for payment. On activation it one-way binds the title,
 * the description and the cancel button's caption. It also binds a countdown timer, plus a status
 * message and its state, to a status panel. Then it binds the cancel command to the cancel button
 * and the force-check command to a second button. All bindings are disposed on deactivation. Theme
 * resources come from the Splat-registered resource service when one exists.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Configs;
using ReactiveUI;
using Splat;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Wpf.Views
{
    public partial class YandexPayWaitView : UserControl, IViewFor<YandexPayWaitViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(YandexPayWaitViewModel),
            typeof(YandexPayWaitView));

        public YandexPayWaitViewModel ViewModel
        {
            get => (YandexPayWaitViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (YandexPayWaitViewModel)value; }

        public YandexPayWaitView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, x => x.Title, x => x.TitleTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.CancelButtonText, x => x.CancelButton.Content)
                    .DisposeWith(disposable);

                // The colon is escaped because a TimeSpan custom format needs it; a TimeSpan of 90
                // seconds shows 01:30.
                this.OneWayBind(ViewModel, x => x.Timer, x => x.TimerTextBlock.Text, x => x.ToString("mm\\:ss"))
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.StatusMessage, x => x.StatePanel.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.StatusState, x => x.StatePanel.State)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.CancelCommand, x => x.CancelButton)
                    .DisposeWith(disposable);

                // Unlike CancelCommand, this sets the button's Command property through a plain
                // one-way bind rather than BindCommand.
                this.OneWayBind(ViewModel, x => x.ForceCheckCommand, x => x.ForceCheckButton.Command)
                    .DisposeWith(disposable);
            });

            // The null-conditional calls skip theming when there is no locator or resource
            // service.
            Locator.Current?.GetService<ResourceService>()
                ?.SetTheme(this.Resources);
        }
    }
}
