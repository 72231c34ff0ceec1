using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <summary>
    /// Константы плагина
    /// </summary>
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// Лицензия плагина
        /// </summary>
        public const int PluginLicense = 21016318;

        /// <summary>
        /// Версия продукта
        /// </summary>
        public const string Version = "1.3.2";

        /// <summary>
        /// Лицензинный код модуля плагин
        /// </summary>
        public int PluginLicenseModuleId => PluginLicense;

        /// <summary>
        /// Получить ключ пользователя, по которому будем производить авторизацию из плагина.
        /// </summary>
        public string IikoUserPin => "<PLUGIN_USER_PIN>";

        /// <summary>
        /// Версия продукта
        /// </summary>
        public string ReleaseVersion => Version;

        public string SentryDsn => "https://<SENTRY_KEY>@sentry.vendor.example/64";
        public string ElkUrl => "https://elk.vendor.example";
        public string ProjectName => "iiko-yandex-pay-v8";
        public string ReleaseType => "dev";
        public string ComponentKey => "iiko-yandex-pay-v8";
        public string ComponentToken => "<COMPONENT_TOKEN>";
        public bool MqConnection => true;
        public int ConectionInterval => 100;
    }
}
