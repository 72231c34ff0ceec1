/*
 * Wires the payment integration into Autofac and the POS front API. Configuration registers a
 * shared cache, the remote payment config, one WebSocket client for the container, the payment,
 * POS and staff clients, the SDK module, and a YPayConfiguration built from the remote config. Run
 * starts the payment service, then registers the payment processor and a plugins-menu button that
 * opens the settings dialog. Both registrations go into the given subscription, so disposing it
 * undoes them. Stop does nothing.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;
using Clients.NewPay.Models;
using Clients.NewPay.Payment;
using Clients.NewPay.Pos;
using Clients.NewPay.StaffClient;
using Clients.NewPay.WebSocket;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using YandexPay.Sdk.DependencyInjection.Autofac;
using YandexPay.Sdk.Interfaces;
using YandexPay.Sdk.Models;

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            return new Dictionary<string, string>();
        }

        public void Configuration(ContainerBuilder builder)
        {
            builder.Register(context => new CachingService())
                .As<IAppCache>()
                .SingleInstance();

            // No lifetime is set, so Autofac calls Get on every resolve of the config.
            builder.Register(context => context.Resolve<RemoteConfigurationService<YandexPayConfig>>().Get())
                .AsSelf();

            builder.RegisterType<YandexPayWebSocketClient>()
                .As<IYandexPayWebSocketClient>()
                .SingleInstance();

            // Without SingleInstance, each resolve creates a new client, unlike the WebSocket
            // client above.
            builder.RegisterType<PaymentClient>()
                .As<IPaymentClient>();

            builder.RegisterType<PosClient>()
                .As<IPosClient>();

            builder.RegisterType<StaffClient>()
                .As<IStaffClient>();

            builder.RegisterModule<YandexPayModules>();

            builder.Register(context =>
                {
                    var yandexPayConfig = context.Resolve<RemoteConfigurationService<YandexPayConfig>>()
                        .Get();
                    // Falls back to the static PluginContext.Operations if the container yields
                    // null.
                    var operationsService = context.Resolve<IOperationService>()
                                              ?? PluginContext.Operations;

                    return new YPayConfiguration()
                    {
                        Server = "https://pay.yandex.ru",
                        AuthorizationToken = yandexPayConfig.YandexQuickPayAuthorizationToken,
                        BranchId = yandexPayConfig.YandexQuickPayBranchId ?? operationsService.GetHostRestaurant()
                            .Name,
                        OrderPrefix = yandexPayConfig.YandexQuickPayOrderPrefix
                    };
                })
                .As<YPayConfiguration>();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            // The service is started before the payment system is registered with the front.
            container.Resolve<IYPayService>()
                .Start();

            var operationService = container.Resolve<IOperationService>();
            // Each registration returns a disposable; adding it to the subscription ties its
            // removal to the plugin's subscription lifetime.
            subscription.Add(operationService.RegisterPaymentSystem(container.Resolve<YandexPayPaymentProcessor>()));
            subscription.Add(operationService.AddButtonToPluginsMenu("Настройка Яндекс Пэй",
                viewManager => container.Resolve<IViewService>().ShowYandexPayConfiguratorDialog(viewManager)));
        }

        public void Stop(IContainer container)
        {
        }
    }
}
