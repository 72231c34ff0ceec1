// Stand-in for the maker's SDK (WPF part): the container the plug-in reads, the router screen, screen
// lookup, the administrator check, and the view activation that ReactiveUI.WPF (not served) would give.
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Forms;
using Autofac;
using ReactiveUI;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf
{
    public static class PluginContext
    {
        public static IContainer Container { get; set; }
    }

    /// <summary>Tells ReactiveUI that a WPF element is active while it is loaded.</summary>
    internal class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;
            return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => element.Loaded += handler, handler => element.Loaded -= handler).Select(_ => true)
                .Merge(Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => element.Unloaded += handler, handler => element.Unloaded -= handler).Select(_ => false));
        }
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    public class AppRouterScreen : ReactiveObject, IScreen
    {
        public RoutingState Router { get; } = new RoutingState();

        /// <summary>The window that shows this screen.</summary>
        public Window View { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        /// <summary>The window runs on its own UI thread.</summary>
        Background
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        public static Screen GetScreen(Func<Screen, bool> predicate) => Screen.AllScreens.FirstOrDefault(predicate);
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        /// <summary>True only when the PIN given at the till is an administrator's.</summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowPinPrompt("Введите ПИН-код администратора");
            if (pin == null)
            {
                return false;
            }

            try
            {
                return Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(pin).IsAdmin;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
