/*
 * Tests the configuration service that reads and writes yandex_pay_config.json: its defaults, the
 * API key by release type, replacement of the legacy server address, and saving. xUnit creates a
 * new instance for each test, so the constructor gives every test its own empty temporary folder,
 * and Dispose deletes that folder with its contents. The first two tests build the service
 * directly on that folder; the last goes through a live TestPlugin.
 */
using System;
using System.IO;
using Clients.NewPay.Models;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Services.Configs;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Services;
using Xunit;

namespace Plugin.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SettingsTests() => Directory.CreateDirectory(_folder);

        /// <summary>
        /// Release types match regardless of case, and an unlisted type gives an empty key. A saved
        /// key replaces the release key unless it is blank, as the single-space case shows.
        /// </summary>
        [Theory]
        [InlineData("dev", null, "<DEV_API_KEY>")]
        [InlineData("Market", null, "<MARKET_API_KEY>")]
        [InlineData("OFFICIAL", " ", "<OFFICIAL_API_KEY>")]
        [InlineData("beta", null, "")]
        [InlineData("dev", "own-key", "own-key")]
        public void The_api_key_is_chosen_by_release_type_unless_one_is_set(string releaseType, string savedApiKey, string expected)
        {
            if (savedApiKey != null)
            {
                File.WriteAllText(Path.Combine(_folder, "yandex_pay_config.json"), JsonConvert.SerializeObject(new YandexPayConfig { ApiKey = savedApiKey }));
            }

            var config = CreateService(releaseType, _folder).Load();

            Assert.Equal(expected, config.ApiKey);
            // With no file at all, every other setting takes its default: the default server, an
            // empty token and cash register key, and a 600-second lifetime.
            if (savedApiKey == null)
            {
                Assert.Equal(("https://api.qr.yandex.net", "", "", 600), (config.Server, config.UserToken, config.PosKey, config.PayLifetimeInSecond));
            }
        }

        /// <summary>
        /// The legacy address, with or without trailing slashes, gives way to the default server
        /// for official and market. Under dev it is kept, and any other address always stays.
        /// </summary>
        [Theory]
        [InlineData("official", "https://newpayb2b.pro", "https://api.qr.yandex.net")]
        [InlineData("market", "https://newpayb2b.pro//", "https://api.qr.yandex.net")]
        [InlineData("dev", "https://newpayb2b.pro", "https://newpayb2b.pro")]
        [InlineData("official", "http://127.0.0.1:8080/", "http://127.0.0.1:8080/")]
        public void The_legacy_server_address_is_replaced_for_official_and_market_only(string releaseType, string server, string expected)
        {
            File.WriteAllText(Path.Combine(_folder, "yandex_pay_config.json"), JsonConvert.SerializeObject(new YandexPayConfig { Server = server }));

            Assert.Equal(expected, CreateService(releaseType, _folder).Load().Server);
        }

        [Fact]
        public void Save_writes_the_file_that_load_reads_back_and_sends_the_pos_key_to_the_terminal()
        {
            using (new TestPlugin())
            {
                var service = TestPlugin.Resolve<RemoteConfigurationService<YandexPayConfig>>();
                var terminal = (LocalTerminalService)TestPlugin.Resolve<ITerminalService>();
                var config = service.Load();
                config.UserToken = "token-2";
                config.PosKey = "pos-2";

                service.Save(config);

                // Saving sends the cash register key to the terminal attribute, updates the config
                // instance the container holds, and writes the file that a fresh service reads
                // back.
                Assert.Equal("pos-2", terminal.Attributes["YandexPay.PosKey"]);
                Assert.Equal("token-2", TestPlugin.Resolve<YandexPayConfig>().UserToken);
                Assert.Equal("token-2", CreateService("dev", Path.GetDirectoryName(TestPlugin.ConfigPath)).Load().UserToken);

                // A null key is stored in the terminal as a single space.
                config.PosKey = null;
                service.Save(config);
                Assert.Equal(" ", terminal.Attributes["YandexPay.PosKey"]);
            }
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The folder passed to GeneralTerminalInfo is where this service looks for the settings
        /// file.
        /// </summary>
        private static YandexPayConfigurationService CreateService(string releaseType, string folder)
            => new YandexPayConfigurationService(new Constants { ReleaseType = releaseType }, new LocalTerminalService(Log.Logger),
                new GeneralTerminalInfo(folder), new CachingService(), Log.Logger);

        private sealed class Constants : IGeneralConstantsService
        {
            public string ReleaseType { get; set; }
            public string IikoUserPin => null;
        }
    }
}
