/*
 * Runs the plug-in end to end through the host example and a local QR server that TestPlugin
 * starts. The tests cover loading and unloading, the setup view models, returns and diagnostics.
 * Each test works inside a using block, so the host unloads the plug-in and the settings file is
 * deleted before the next test starts. Tests reach plug-in services through the static container
 * that loading sets, so they must not overlap.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Autofac;
using FrontHost;
using NewPayServer;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels.Configs;
using ReactiveUI;
using Resto.Front.Api;
using Xunit;
using YandexPay.Sdk.Models;

namespace Plugin.Tests
{
    public class HostTests
    {
        [Fact]
        public void The_host_example_refuses_to_start_the_plugin_without_a_licence()
        {
            // Clears the static container an earlier test may have left set, so the null check
            // below passes only if Main built no container itself.
            Sdk.Wpf.PluginContext.Container = null;

            // Main gets the plug-in assembly's path and is expected to return 1 without building
            // the container.
            Assert.Equal(1, Program.Main(new[] { typeof(EntryPoint).Assembly.Location }));
            Assert.Null(Sdk.Wpf.PluginContext.Container);
        }

        /// <summary>
        /// With no branch id configured, the expected branch is the restaurant name TestPlugin
        /// gives the host; a set id is kept as it is.
        /// </summary>
        [Theory]
        [InlineData(null, "Тестовый ресторан")]
        [InlineData("branch-7", "branch-7")]
        public void Loading_registers_the_payment_system_and_menu_button_and_unloading_removes_them(string branchId, string expectedBranch)
        {
            var plugin = new TestPlugin(config => config.YandexQuickPayBranchId = branchId);
            using (plugin)
            {
                Assert.Equal("Яндекс Пэй", plugin.Host.PaymentSystems["yandex_pay_key"].PaymentSystemName);
                Assert.Single(plugin.Host.MenuButtons);
                Assert.Equal(expectedBranch, TestPlugin.Resolve<YPayConfiguration>().BranchId);
            }

            // Disposing TestPlugin disposes the host, which must drop the payment system and the
            // menu button the plug-in registered.
            Assert.Empty(plugin.Host.PaymentSystems);
            Assert.Empty(plugin.Host.MenuButtons);
        }

        [Fact]
        public void The_setup_loads_the_token_and_enables_save_for_a_token_and_a_chosen_cash_register()
        {
            using (new TestPlugin())
            {
                // The view models take an IScreen; the Screen class below supplies one, and the
                // view manager is passed as null by parameter name.
                var screen = new TypedParameter(typeof(IScreen), new Screen());
                var configurator = Sdk.Wpf.PluginContext.Container.Resolve<YandexPayConfiguratorViewModel>(
                    screen, new NamedParameter("viewManager", null));
                var canSave = false;
                // CanExecute is an observable; this subscription keeps canSave at its latest
                // value, so the asserts below can read it straight after each change.
                configurator.SaveConfigCommand.CanExecute.Subscribe(value => canSave = value);

                configurator.LoadConfigCommand.Execute().Subscribe();

                // token-1 comes from the settings file TestPlugin wrote before loading.
                Assert.Equal("token-1", configurator.UserToken);
                configurator.UserToken = string.Empty;
                Assert.False(canSave);
                configurator.UserToken = "token-2";
                Assert.True(canSave);

                var selection = Sdk.Wpf.PluginContext.Container.Resolve<CashRegisterSelectionViewModel>(screen);
                selection.Items.Add(new PosItem { Name = "Касса 1", Key = "pos-1" });
                selection.Items.Add(new PosItem { Name = "Касса 2", Key = "pos-2" });
                // Ticking the second item is expected to make it the selection's Item.
                selection.Items[1].Selected = true;

                Assert.Equal("pos-2", selection.Item.Key);
            }
        }

        [Fact]
        public void A_paid_sale_is_returned_through_the_host_and_a_returned_or_unknown_one_counts_as_done()
        {
            using (var plugin = new TestPlugin())
            {
                var purchaseService = TestPlugin.Resolve<IPurchaseService>();
                var order = PaymentTests.NewOrder();
                // A real sale is paid first so the return has something to refund; the context
                // then gets the same custom data the return reads back.
                var data = purchaseService.CreateAndGetPayData(975, order.Items);
                TestPlugin.Guest(data.PayLink);
                TestPlugin.WaitFor(() => purchaseService.IsPaid(data.SaleToken, false) == PayStatus.Paid);
                var context = new PaymentDataContext();
                context.SetCustomData(new YandexPayCustomData { SaleToken = data.SaleToken, PayLink = data.PayLink, PayType = PayType.YandexPay });

                plugin.Host.Return("yandex_pay_key", 975, order, context);

                Assert.Equal(SaleStatus.Returned, plugin.Service.GetSale(data.SaleToken).Status);
                // No asserts follow: the test passes if returning the already returned sale, and
                // then an unknown sale, throws nothing.
                plugin.Host.Return("yandex_pay_key", 975, order, context);
                context.SetCustomData(new YandexPayCustomData { SaleToken = "unknown-sale" });
                plugin.Host.Return("yandex_pay_key", 975, order, context);
            }
        }

        [Fact]
        public void A_return_with_no_service_fails_with_the_network_message()
        {
            using (var plugin = new TestPlugin(serviceRunning: false))
            {
                var context = new PaymentDataContext();
                context.SetCustomData(new YandexPayCustomData { SaleToken = "any-sale" });

                // With serviceRunning false nothing listens on the configured port, so the return
                // must surface as PaymentActionFailedException with the network text.
                var error = Assert.Throws<PaymentActionFailedException>(() => plugin.Host.Return("yandex_pay_key", 975, new Order(), context));

                Assert.Equal("Не удалось получить доступ к сервису.\nПроверьте доступ к сети интернет.", error.Message);
            }
        }

        [Fact]
        public void Diagnostics_pass_on_a_good_setup()
        {
            using (new TestPlugin())
            {
                var items = TestPlugin.Resolve<IDiagnosticService>().GetDiagnosticItems().ToList();

                // The assert message names the failing diagnostic's key and its description.
                Assert.Equal(4, items.Count);
                Assert.All(items, item => Assert.True(item.Success, item.DiagnosticKey + ": " + item.Description));
            }
        }

        [Fact]
        public void Each_diagnostic_fails_with_its_own_description_when_its_cause_is_there()
        {
            // This setup causes all four failures at once: no server, no payment type and no
            // plug-in user.
            using (var plugin = new TestPlugin(serviceRunning: false))
            {
                plugin.Host.PaymentTypes.Clear();
                plugin.Host.Users.Clear();

                Assert.Equal(new Dictionary<string, string>
                {
                    ["Доступность токена"] = "Неудалось получить доступ к сервису. Проверьте доступ к сети интернет.",
                    ["Настройка типов оплаты"] = "Тип оплаты не создан.",
                    ["Настройка пользователя плагина"] = "Не найден пользователь для плагина.",
                    ["Доступность хоста"] = "Хост YandexPay недоступен, проверьте доступ к сети интернет."
                }, Diagnostics());
            }

            // token-empty is known to the server but owns no cash registers.
            using (new TestPlugin(config => config.UserToken = "token-empty"))
            {
                Assert.Equal("Система NewPay не активирована.", Diagnostics()["Доступность токена"]);
            }

            // unknown-token is not among the server's tokens.
            using (new TestPlugin(config => config.UserToken = "unknown-token"))
            {
                Assert.Equal("Система NewPay ответила ошибкой.", Diagnostics()["Доступность токена"]);
            }
        }

        /// <summary>
        /// The smallest IScreen the view models accept, with a router of its own.
        /// </summary>
        private sealed class Screen : IScreen
        {
            public RoutingState Router { get; } = new RoutingState();
        }

        /// <summary>
        /// Maps each failing diagnostic's key to its description; ToDictionary throws if two
        /// failures share a key.
        /// </summary>
        private static Dictionary<string, string> Diagnostics()
            => TestPlugin.Resolve<IDiagnosticService>().GetDiagnosticItems()
                .Where(item => !item.Success).ToDictionary(item => item.DiagnosticKey, item => item.Description);
    }
}
