// Stand-in for the maker's SDK: the settings base class. Settings come from the terminal service's
// copy, else the JSON file in the terminal's settings folder, else the default; Save writes the file
// and hands the settings to the terminal service, which reports the update to its subscribers.
using System.IO;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Services
{
    public abstract class RemoteConfigurationService<T> where T : class
    {
        private readonly ITerminalService _terminalService;
        private readonly GeneralTerminalInfo _terminalInfo;
        private readonly IAppCache _appCache;

        protected RemoteConfigurationService(
            ITerminalService terminalService,
            GeneralTerminalInfo terminalInfo,
            IAppCache appCache,
            ILogger logger)
        {
            _terminalService = terminalService;
            _terminalInfo = terminalInfo;
            _appCache = appCache;
            Logger = logger;

            // LazyCache's default provider outlives the plug-in: a reloaded plug-in reads afresh.
            _appCache.Remove(CacheKey);
        }

        protected ILogger Logger { get; }

        protected abstract string ConfigFileName { get; }

        private string FilePath => Path.Combine(_terminalInfo.ConfigFolder, ConfigFileName);

        private string CacheKey => "Configuration " + typeof(T).FullName;

        protected abstract T GetDefaultConfig();

        public virtual T Load()
        {
            var config = _terminalService.GetConfiguration<T>();
            if (config == null && File.Exists(FilePath))
            {
                config = JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath));
            }

            return config ?? GetDefaultConfig();
        }

        /// <summary>Load, cached until the next Save.</summary>
        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        public void Save(T config)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(config, Formatting.Indented));
            _appCache.Remove(CacheKey);
            Logger.Information("Settings {File} saved", ConfigFileName);
            _terminalService.UpdateConfiguration(config);
        }
    }
}
