/*
 * Supplies the plugin's light and dark color dictionaries to the base resource service, always
 * picks the light one, and loads resources as soon as it is constructed.
 */
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services
{
    public class SimpleResourceService : ResourceService
    {
        protected override string DarkThemeUri =>
            "/Plugin;component/App/Wpf/Styles/Theme.Colors.Dark.xaml";

        protected override string LightThemeUri =>
            "/Plugin;component/App/Wpf/Styles/Theme.Colors.Light.xaml";

        public SimpleResourceService()
        {
            // Выполнить подготовительные мероприятия
            Load();
        }

        protected override bool IsDarkTheme => false;
    }
}
