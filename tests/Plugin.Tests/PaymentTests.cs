/*
 * Checks the purchase flow against the local QR server: how an order is flattened into sale lines,
 * paying, declining and cancelling, and the error text for each failure cause. Every case builds
 * its order from NewOrder and resolves IPurchaseService from the container of a live TestPlugin.
 */
using System.Linq;
using FrontHost;
using NewPayServer;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Xunit;

namespace Plugin.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// The expected texts: ServiceError when the server answers but rejects the request,
        /// NetworkError when nothing answers.
        /// </summary>
        private const string ServiceError = "Система NewPay ответила ошибкой попробуйте еще раз.";
        private const string NetworkError = "Не удалось получить доступ к сервису.\nПроверьте доступ к сети интернет.";

        /// <summary>
        /// Holds one item of each root kind. The compound item is expected to become one line
        /// priced 550: 300 + 200 for its components plus 20 + 30 for its applied common modifiers.
        /// The available modifiers (10, 5, 7, 3) are not counted. The last product item has no
        /// Product and yields no line.
        /// </summary>
        internal static Order NewOrder() => new Order
        {
            Items =
            {
                new ServiceItem { Price = 100, Service = new Product { Name = "Доставка" } },
                new ProductItem { Amount = 2, Price = 150, Product = new Product { Name = "Кофе" } },
                new CompoundItem
                {
                    Amount = 1,
                    PrimaryComponent = new Component { Price = 300, Product = new Product { Name = "Пицца" } },
                    SecondaryComponent = new Component { Price = 200 },
                    CommonModifiers = new[] { new ModifierItem { ResultSum = 20 }, new ModifierItem { ResultSum = 30 } },
                    AvailableCommonGroupModifiers = new[] { new GroupModifier { Items = new[] { new SimpleModifier { Product = new Product { Price = 10 } } } } },
                    AvailableCommonSimpleModifiers = new[] { new SimpleModifier { Product = new Product { Price = 5 } } },
                    AvailableComponentGroupModifiers = new[] { new GroupModifier { Items = new[] { new SimpleModifier { Product = new Product { Price = 7 } } } } },
                    AvailableComponentSimpleModifiers = new[] { new SimpleModifier { Product = new Product { Price = 3 } } }
                },
                new ProductItem { Amount = 1, Price = 50 }
            }
        };

        [Fact]
        public void The_order_is_sent_flattened_and_the_guest_pays_it()
        {
            using (var plugin = new TestPlugin())
            {
                var purchaseService = TestPlugin.Resolve<IPurchaseService>();

                // 950 = 100 for the service + 2 × 150 for the coffee + 550 for the pizza.
                var data = purchaseService.CreateAndGetPayData(950, NewOrder().Items);

                Assert.True(data.Success, data.ErrorMessage);
                var sale = plugin.Service.GetSale(data.SaleToken);
                Assert.Equal(950, sale.Cost);
                Assert.Equal(new[] { ("Доставка", 1m, 100m), ("Кофе", 2m, 150m), ("Пицца", 1m, 550m) },
                    sale.Items.Select(item => (item.Title, item.Amount, item.Price)));
                // Before the guest acts, the sale is unpaid. Payment then happens on the server,
                // so the status is polled rather than checked once.
                Assert.Equal(PayStatus.NotPaid, purchaseService.IsPaid(data.SaleToken, false));

                TestPlugin.Guest(data.PayLink);

                TestPlugin.WaitFor(() => purchaseService.IsPaid(data.SaleToken, false) == PayStatus.Paid);
            }
        }

        [Fact]
        public void A_declined_sale_is_cancelled_and_cancel_pay_cancels_the_waiting_sale()
        {
            using (var plugin = new TestPlugin())
            {
                var purchaseService = TestPlugin.Resolve<IPurchaseService>();
                var declined = purchaseService.CreateAndGetPayData(100, NewOrder().Items);

                // Declining through the pay link is expected to end as Cancelled.
                TestPlugin.Guest(declined.PayLink, pays: false);

                TestPlugin.WaitFor(() => purchaseService.IsPaid(declined.SaleToken, false) == PayStatus.Cancelled);

                var waiting = purchaseService.CreateAndGetPayData(100, NewOrder().Items);
                // CancelPay takes no token, yet the sale created just before it is expected to be
                // cancelled on the server.
                purchaseService.CancelPay();

                Assert.Equal(SaleStatus.Cancelled, plugin.Service.GetSale(waiting.SaleToken).Status);
                Assert.Equal(PayStatus.Cancelled, purchaseService.IsPaid(waiting.SaleToken, true));
            }
        }

        /// <summary>
        /// The cases are a token the server does not know, a cash register not listed for token-1,
        /// and no server listening.
        /// </summary>
        [Theory]
        [InlineData("unknown-token", "pos-1", true, ServiceError)]
        [InlineData("token-1", "pos-of-another-account", true, ServiceError)]
        [InlineData("token-1", "pos-1", false, NetworkError)]
        public void Creation_fails_with_the_message_for_its_cause(string userToken, string posKey, bool serviceRunning, string message)
        {
            using (new TestPlugin(config => { config.UserToken = userToken; config.PosKey = posKey; }, serviceRunning))
            {
                var data = TestPlugin.Resolve<IPurchaseService>().CreateAndGetPayData(100, NewOrder().Items);

                Assert.False(data.Success);
                Assert.Equal(message, data.ErrorMessage);
            }
        }
    }
}
