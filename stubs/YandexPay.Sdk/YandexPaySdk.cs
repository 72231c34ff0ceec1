// Plain stand-in for the second payment service's SDK: its service only logs what it was started
// for and calls no server.
using Autofac;
using Serilog;
using YandexPay.Sdk.Interfaces;
using YandexPay.Sdk.Models;

namespace YandexPay.Sdk.Models
{
    public class YPayConfiguration
    {
        public string Server { get; set; }
        public string AuthorizationToken { get; set; }
        public string BranchId { get; set; }
        public string OrderPrefix { get; set; }
    }
}

namespace YandexPay.Sdk.Interfaces
{
    public interface IYPayService
    {
        void Start();
    }
}

namespace YandexPay.Sdk.DependencyInjection.Autofac
{
    public class YandexPayModules : Module
    {
        protected override void Load(ContainerBuilder builder)
            => builder.RegisterType<YPayService>().As<IYPayService>().SingleInstance();
    }

    internal class YPayService : IYPayService
    {
        private readonly YPayConfiguration _configuration;
        private readonly ILogger _logger;

        public YPayService(YPayConfiguration configuration, ILogger logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        public void Start()
            => _logger.Information("YPay started: branch {BranchId}, order prefix {OrderPrefix}, server {Server}, token set: {HasToken}",
                _configuration.BranchId, _configuration.OrderPrefix, _configuration.Server,
                !string.IsNullOrEmpty(_configuration.AuthorizationToken));
    }
}
