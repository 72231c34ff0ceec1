/*
 * The plugin's entry point, built on the SDK's WPF base class with the front plugin type and a
 * constants service type as its parameters.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using LazyCache;
using Newtonsoft.Json;
using ReactiveUI;
using Resto.Front.Api.Attributes;
using Plugin.App.Wpf.Views;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : Plugin.Sdk.EntryPointWpfV8<FrontPlugin, Plugin.App.Services.GeneralConstantsService>
    {
        protected override Serilog.LoggerConfiguration GetLoggerConfiguration()
        {
            // A bare configuration: no sinks or levels are added here.
            return new Serilog.LoggerConfiguration();
        }
    }
}
