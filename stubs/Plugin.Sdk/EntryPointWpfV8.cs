// Stand-in for the maker's SDK: the plug-in's entry base class. It builds the logger and the Autofac
// container, hands the container to the plug-in and undoes all of it when the host unloads the plug-in.
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Autofac.Features.ResolveAnything;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Logging;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Services;

namespace Plugin.Sdk
{
    public abstract class EntryPointWpfV8<TPlugin, TConstants> : IFrontPluginEntry
        where TPlugin : IFrontPlugin, new()
        where TConstants : class, IGeneralConstantsService, new()
    {
        private readonly TPlugin _plugin = new TPlugin();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly IContainer _container;

        protected EntryPointWpfV8()
        {
            var logger = PluginLogger.Create(GetLoggerConfiguration());
            Log.Logger = logger;

            var assembly = typeof(TPlugin).Assembly;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new TConstants()).As<IGeneralConstantsService>();
            builder.RegisterInstance(logger).As<ILogger>();
            builder.RegisterInstance(Resto.Front.Api.PluginContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.RegisterType<LocalTerminalService>().As<ITerminalService>().SingleInstance();
            builder.RegisterInstance(new GeneralTerminalInfo(Path.GetDirectoryName(assembly.Location)));
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            RegisterServices(builder, assembly);
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());

            _plugin.Configuration(builder);
            _container = builder.Build();
            Wpf.PluginContext.Container = _container;
            _plugin.Run(_container, _subscriptions);
        }

        protected abstract LoggerConfiguration GetLoggerConfiguration();

        public void Dispose()
        {
            _plugin.Stop(_container);
            _subscriptions.Dispose();
            _container.Dispose();
        }

        /// <summary>
        /// The plug-in's classes named *Service, as themselves and their interfaces; a settings
        /// service also as its RemoteConfigurationService base, single. The theme service goes to
        /// Splat, created on first use. Types that can't load here (WPF views under Mono) are skipped.
        /// </summary>
        private static void RegisterServices(ContainerBuilder builder, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(type => type != null).ToArray();
            }

            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("Service")))
            {
                if (type.BaseType == typeof(ResourceService))
                {
                    ResourceService.Register(type);
                    continue;
                }

                var registration = builder.RegisterType(type).AsSelf().AsImplementedInterfaces();
                var configBase = type.BaseType;
                if (configBase != null && configBase.IsGenericType &&
                    configBase.GetGenericTypeDefinition() == typeof(RemoteConfigurationService<>))
                {
                    registration.As(configBase).SingleInstance();
                }
            }
        }
    }
}
