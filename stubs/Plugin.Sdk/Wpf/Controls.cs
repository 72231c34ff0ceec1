// Stand-in for the maker's SDK (WPF part): the controls and the theme service that the plug-in's
// views use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Splat;

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState
    {
        None,
        Warning,
        Error,
        Success
    }

    /// <summary>A status line, coloured by its state.</summary>
    public class StatusPanel : Border
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(StatusPanel),
            new PropertyMetadata(null, (panel, e) => ((StatusPanel)panel)._text.Text = (string)e.NewValue));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            nameof(State), typeof(StatusPanelState), typeof(StatusPanel),
            new PropertyMetadata(StatusPanelState.None, (panel, e) => ((StatusPanel)panel).Background = Brush((StatusPanelState)e.NewValue)));

        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(8) };

        public StatusPanel() => Child = _text;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public StatusPanelState State
        {
            get => (StatusPanelState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        private static Brush Brush(StatusPanelState state)
        {
            switch (state)
            {
                case StatusPanelState.Warning: return Brushes.Khaki;
                case StatusPanelState.Error: return Brushes.LightCoral;
                case StatusPanelState.Success: return Brushes.LightGreen;
                default: return Brushes.Transparent;
            }
        }
    }

    /// <summary>A button for a long-running command; the command's can-execute disables it meanwhile.</summary>
    public class WaitingButton : Button
    {
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>The plug-in's light and dark colour dictionaries, merged into each view.</summary>
    public abstract class ResourceService
    {
        private Uri _themeUri;

        protected abstract string LightThemeUri { get; }
        protected abstract string DarkThemeUri { get; }
        protected abstract bool IsDarkTheme { get; }

        /// <summary>Registers the plug-in's theme service in Splat, created on first use.</summary>
        internal static void Register(Type serviceType)
            => Locator.CurrentMutable.RegisterLazySingleton(
                () => (ResourceService)Activator.CreateInstance(serviceType), typeof(ResourceService));

        /// <summary>Chooses the theme; no WPF type is held, so the SDK loads where WPF is missing.</summary>
        public void Load() => _themeUri = new Uri(IsDarkTheme ? DarkThemeUri : LightThemeUri, UriKind.Relative);

        /// <summary>Reads the chosen theme dictionary and merges it into the view's resources.</summary>
        public void SetTheme(ResourceDictionary resources)
            => resources.MergedDictionaries.Add(new ResourceDictionary { Source = _themeUri });
    }
}
