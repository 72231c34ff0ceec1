/*
 * Builds one plug-in setup per test. It picks a free port, starts the local QR server unless
 * serviceRunning is false, writes a settings file beside the plug-in assembly, gives the host one
 * user and one payment type, then loads the plug-in. Dispose undoes these steps. The container and
 * the settings file path are shared statics, so the assembly attribute turns off parallel tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autofac;
using Clients.NewPay.Models;
using FrontHost;
using NewPayServer;
using Newtonsoft.Json;
using Plugin.App.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>
    /// The plug-in loaded through the host example's class behind the licence, its settings file
    /// pointing at the QR service stand-in on a free loopback port.
    /// </summary>
    internal sealed class TestPlugin : IDisposable
    {
        public static readonly string ConfigPath =
            Path.Combine(Path.GetDirectoryName(typeof(EntryPoint).Assembly.Location), "yandex_pay_config.json");

        public TestPlugin(Action<YandexPayConfig> configure = null, bool serviceRunning = true)
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Url goes into the settings even when no server runs, so the plug-in's requests then
            // fail to connect.
            Url = $"http://127.0.0.1:{port}";
            if (serviceRunning)
            {
                // token-1 owns only pos-1 and token-empty owns none; any other token is unknown to
                // the server.
                Service = new PayServer(port, new Dictionary<string, IList<CashRegister>>
                {
                    ["token-1"] = new List<CashRegister> { new CashRegister { PosKey = "pos-1", PosName = "Касса 1" } },
                    ["token-empty"] = new List<CashRegister>()
                });
            }

            var config = new YandexPayConfig { Server = Url, UserToken = "token-1", PosKey = "pos-1", PayLifetimeInSecond = 600 };
            // Overrides are applied before the file is written, so the plug-in reads them when it
            // loads.
            configure?.Invoke(config);
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config));

            Host = new PluginHost("Тестовый ресторан");
            // The PIN comes from GeneralConstantsService so it matches the plug-in's constants;
            // clearing Users makes the plug-in user diagnostic fail.
            Host.Users.Add(new User { Name = "Плагин", Pin = new GeneralConstantsService().IikoUserPin });
            // This is the key the tests pass to Host.Return and look up in PaymentSystems.
            Host.PaymentTypes.Add(new PaymentType { Name = "Яндекс Пэй", PaymentSystemKey = "yandex_pay_key" });
            // Loading comes last, after the settings file and the host's lists are ready.
            Host.Load(typeof(EntryPoint));
        }

        public string Url { get; }
        public PayServer Service { get; }
        public PluginHost Host { get; }

        public static T Resolve<T>() => Sdk.Wpf.PluginContext.Container.Resolve<T>();

        /// <summary>The guest's side: pays the sale, or declines it.</summary>
        public static void Guest(string payLink, bool pays = true)
        {
            using (var client = new WebClient())
            {
                // UploadString posts an empty body, to the pay link itself or to the link with
                // /decline appended.
                client.UploadString(pays ? payLink : payLink + "/decline", string.Empty);
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms for up to 150 tries, about 15 seconds; the final assert checks
            // once more, so success on the last poll still passes.
            for (var tries = 0; tries < 150 && !condition(); tries++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        public void Dispose()
        {
            // The host is disposed first, so the plug-in unloads before its server stops; Service
            // is null when no server was started.
            Host.Dispose();
            Service?.Dispose();
            File.Delete(ConfigPath);
        }
    }
}
