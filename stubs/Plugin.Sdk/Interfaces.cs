// Stand-in for the maker's SDK: the contracts that a plug-in built on it implements.
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    public interface IFrontPlugin
    {
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    /// <summary>The plug-in's constants that the SDK and the plug-in read.</summary>
    public interface IGeneralConstantsService
    {
        string ReleaseType { get; }
        string IikoUserPin { get; }
    }
}

namespace Plugin.Sdk.Logging
{
    public static class PluginLogger
    {
        /// <summary>The plug-in's log setup with console output added.</summary>
        public static Serilog.ILogger Create(Serilog.LoggerConfiguration configuration)
            => Serilog.ConsoleLoggerConfigurationExtensions.Console(configuration.WriteTo).CreateLogger();
    }
}

namespace Plugin.Sdk.Models
{
    public class GeneralTerminalInfo
    {
        public GeneralTerminalInfo(string configFolder) => ConfigFolder = configFolder;

        /// <summary>The folder of the terminal's settings files.</summary>
        public string ConfigFolder { get; }
    }
}
