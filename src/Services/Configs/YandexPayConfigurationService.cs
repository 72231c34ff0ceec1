/*
 * Loads the terminal's payment settings through the remote configuration base class, which stores
 * them in a named JSON file. Load takes the base result, fills an empty API key by release type,
 * then replaces a legacy server address for official and market releases. Each configuration
 * update reported by the terminal service pushes the POS key back to the terminal as an attribute.
 * GetDefaultConfig supplies the server, empty credentials and the payment lifetime.
 */
using System;
using LazyCache;
using Plugin.Sdk.Services;
using Plugin.Sdk.Interfaces;
using TerminalService.Sdk.Interfaces;
using Serilog;
using System.Collections.Generic;
using Plugin.Sdk.Models;
using Clients.NewPay.Models;

namespace Plugin.App.Services.Configs
{
    /// <summary>
    /// Сервис работы с конфигурацией плагина.
    /// </summary>
    public sealed class YandexPayConfigurationService : RemoteConfigurationService<YandexPayConfig>
    {
        private readonly IGeneralConstantsService _constantsService;
        private readonly ITerminalService _terminalService;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="constantsService">Сервис базовых констант приложения.</param>
        /// <param name="terminalService">Сервис работы с терминалом.</param>
        /// <param name="terminalInfo">Информация о терминале и его настройках.</param>
        /// <param name="appCache">Сервис кэширования.</param>
        /// <param name="logger">Сервис логгирования.</param>
        public YandexPayConfigurationService(
            IGeneralConstantsService constantsService,
            ITerminalService terminalService,
            GeneralTerminalInfo terminalInfo,
            IAppCache appCache,
            ILogger logger) : base(terminalService, terminalInfo, appCache, logger) 
        {
            _constantsService = constantsService;
            _terminalService = terminalService;

            // Subscribed in the constructor, so every configuration update for this config type
            // runs SendPosKey.
            _terminalService.SubscribeUpdateConfiguration<YandexPayConfig>(SendPosKey);
        }

        /// <summary>
        /// Наименование файла конфигурации.
        /// </summary>
        protected override string ConfigFileName => "yandex_pay_config.json";

        /// <summary>
        /// Получить конфигурацию плагина.
        /// </summary>
        /// <remarks>
        /// Сначала это попытка получения конфигурации по алиасу,
        /// далее попытка получения из файла, далее конфигурация по умолчанию.
        /// </remarks>
        /// <returns>Конфигурация плагина.</returns>
        public override YandexPayConfig Load()
        {
            // Both steps change the object the base returned, which is also what callers receive.
            // The key is filled before the server check.
            var config = SetApiKey(base.Load());
            ApplyServerUrlForOfficialRelease(config);
            return config;
        }

        /// <summary>
        /// PayLifetimeInSecond comes from ten minutes: 10 × 60 = 600 seconds.
        /// </summary>
        protected override YandexPayConfig GetDefaultConfig()
            => new YandexPayConfig
            {
                Server = "https://api.qr.yandex.net",
                ApiKey = string.Empty,
                UserToken = string.Empty,
                PosKey = string.Empty,
                PayLifetimeInSecond = (int)TimeSpan.FromMinutes(10).TotalSeconds
            };

        /// <summary>
        /// Only an empty or whitespace key is replaced. A release type other than dev, market or
        /// official leaves it empty. Release names are compared ignoring case.
        /// </summary>
        private YandexPayConfig SetApiKey(YandexPayConfig config)
        {
            if (string.IsNullOrWhiteSpace(config.ApiKey))
            {
                if (_constantsService.ReleaseType.Equals("dev", StringComparison.OrdinalIgnoreCase))
                {
                    config.ApiKey = "<DEV_API_KEY>";
                }
                else if (_constantsService.ReleaseType.Equals("market", StringComparison.OrdinalIgnoreCase))
                {
                    config.ApiKey = "<MARKET_API_KEY>";
                }
                else if (_constantsService.ReleaseType.Equals("official", StringComparison.OrdinalIgnoreCase))
                {
                    config.ApiKey = "<OFFICIAL_API_KEY>";
                }
            }
            return config;
        }

        /// <summary>
        /// Переопределение адреса сервера: для релизов official и market
        /// конфиг может содержать старый адрес https://newpayb2b.pro — используем api.qr.yandex.net.
        /// </summary>
        private void ApplyServerUrlForOfficialRelease(YandexPayConfig config)
        {
            // A null config or server leaves everything unchanged.
            if (config?.Server == null)
                return;

            var releaseType = _constantsService.ReleaseType;
            if (!releaseType.Equals("official", StringComparison.OrdinalIgnoreCase) &&
                !releaseType.Equals("market", StringComparison.OrdinalIgnoreCase))
                return;

            // Trailing slashes are trimmed first, so the legacy address matches with or without
            // them. Any other address is kept as is.
            var normalized = config.Server.TrimEnd('/');
            if (normalized.Equals("https://newpayb2b.pro", StringComparison.OrdinalIgnoreCase))
            {
                config.Server = "https://api.qr.yandex.net";
            }
        }

        /// <summary>
        /// Sends a single space when the config or its key is null. Wait blocks the calling thread
        /// until the update finishes. Any failure, including one wrapped by Wait, is only logged.
        /// </summary>
        private void SendPosKey(YandexPayConfig config) 
        {
            try
            {
                var attributes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("YandexPay.PosKey", config?.PosKey ?? " ")
                };

                _terminalService.UpdateAttributesAsync(attributes).Wait();
            }
            catch (Exception exp)
            {
                Logger?.Error("Неудалось отправить атрибут YandexPay.PosKey. Ошибка: " + exp.Message);
            }
        }
    }
}
