// Stand-in for the maker's SDK (WPF part): opens the plug-in's windows. A window shows a router
// screen; its content is the view for the router's current view model.
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : IRoutableViewModel;

        TViewModel Show<TViewModel>(ProcessAttachingType processAttaching, Screen screen, params Parameter[] parameters)
            where TViewModel : IRoutableViewModel;

        void Navigate<TViewModel>(IScreen screen, params Parameter[] parameters) where TViewModel : IRoutableViewModel;

        void ShowNotification(string title, string content, string actionText);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope)
        {
            _scope = scope;
            Locator.CurrentMutable.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        }

        /// <summary>A modal window on the calling (the host's UI) thread.</summary>
        public void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : IRoutableViewModel
        {
            RxApp.MainThreadScheduler = new DispatcherScheduler(Dispatcher.CurrentDispatcher);
            var screen = new AppRouterScreen();
            var window = CreateWindow(screen);
            Navigate<TViewModel>(screen, parameters);
            window.ShowDialog();
        }

        /// <summary>A full-size window on that screen, on its own UI thread and dispatcher.</summary>
        public TViewModel Show<TViewModel>(ProcessAttachingType processAttaching, Screen screen, params Parameter[] parameters)
            where TViewModel : IRoutableViewModel
        {
            var viewModel = default(TViewModel);
            using (var shown = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    var appScreen = new AppRouterScreen();
                    var window = CreateWindow(appScreen);
                    window.WindowStyle = WindowStyle.None;
                    window.Left = screen.Bounds.Left;
                    window.Top = screen.Bounds.Top;
                    window.Width = screen.Bounds.Width;
                    window.Height = screen.Bounds.Height;
                    window.Closed += (sender, args) => window.Dispatcher.InvokeShutdown();
                    viewModel = NavigateTo<TViewModel>(appScreen, parameters);
                    window.Show();
                    shown.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = processAttaching == ProcessAttachingType.Background;
                thread.Start();
                shown.Wait();
            }

            return viewModel;
        }

        public void Navigate<TViewModel>(IScreen screen, params Parameter[] parameters) where TViewModel : IRoutableViewModel
            => NavigateTo<TViewModel>(screen, parameters);

        public void ShowNotification(string title, string content, string actionText)
        {
            void Show()
            {
                var button = new System.Windows.Controls.Button { Content = actionText, IsDefault = true, Margin = new Thickness(16) };
                var window = new Window
                {
                    Title = title,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = new System.Windows.Controls.StackPanel
                    {
                        Children = { new System.Windows.Controls.TextBlock { Text = content, Margin = new Thickness(16) }, button }
                    }
                };
                button.Click += (sender, args) => window.Close();
                window.ShowDialog();
            }

            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(Show);
                return;
            }

            var thread = new Thread(Show);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        /// <summary>Resolves the view model with the screen and the parameters, and navigates the screen to it.</summary>
        private TViewModel NavigateTo<TViewModel>(IScreen screen, Parameter[] parameters) where TViewModel : IRoutableViewModel
        {
            var viewModel = _scope.Resolve<TViewModel>(parameters.Concat(new[] { new TypedParameter(typeof(IScreen), screen) }));
            screen.Router.Navigate.Execute(viewModel).Subscribe();
            return viewModel;
        }

        private static Window CreateWindow(AppRouterScreen screen)
        {
            var window = new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            screen.View = window;
            screen.Router.CurrentViewModel
                .Where(viewModel => viewModel != null)
                .Subscribe(viewModel => window.Dispatcher.Invoke(() => window.Content = CreateView(viewModel)));
            return window;
        }

        /// <summary>The IViewFor of the view model's type, from the view model's assembly.</summary>
        private static object CreateView(IRoutableViewModel viewModel)
        {
            var viewFor = typeof(IViewFor<>).MakeGenericType(viewModel.GetType());
            var view = (IViewFor)Activator.CreateInstance(viewModel.GetType().Assembly.GetTypes()
                .First(type => !type.IsAbstract && viewFor.IsAssignableFrom(type)));
            view.ViewModel = viewModel;
            return view;
        }
    }
}
