/*
 * Builds a fixed list of four pass/fail diagnostic items for the plugin's setup. The checks cover
 * whether the payment service returns data, whether a matching payment type exists, whether the
 * plugin user's PIN authenticates, and whether the configured server host responds. Each check
 * builds its own item with a fixed key, a success flag and a description. GetDiagnosticItems runs
 * each check once, in that order, every time it is called. Configuration and the POS client are
 * resolved from the shared plugin container at check time, while the operation and constants
 * services come in through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using NamedParameter = Autofac.NamedParameter;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Plugin.App.Interfaces;
using PluginContext = Plugin.Sdk.Wpf.PluginContext;
using RestSharp;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using TerminalMonitoring.Sdk.Models;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис для диагностики
    /// </summary>
    public class DiagnosticService : IDiagnosticService
    {
        /// <summary>
        /// Supplies payment types, their payment system keys and PIN authentication for the
        /// payment-type and plugin-user checks.
        /// </summary>
        private readonly IOperationService _operationService;
        /// <summary>
        /// Source of the PIN used by the plugin-user check.
        /// </summary>
        private readonly Sdk.Interfaces.IGeneralConstantsService _constantsService;

        public DiagnosticService(IOperationService operationService,
            Sdk.Interfaces.IGeneralConstantsService constantsService)
        {
            _operationService = operationService;
            _constantsService = constantsService;
        }

        public IEnumerable<DiagnosticItem> GetDiagnosticItems()
        {
            // The checks run eagerly in list order, so a slow network call in the first one delays
            // the rest, and an exception escaping any check ends the whole call without returning
            // a list.
            return new List<DiagnosticItem>
            {
                CheckTokenAccess(),
                CheckPaymentType(),
                CheckPluginUser(),
                CheckHostAccess()
            };
        }

        /// <summary>
        /// Проверка доступа по токену
        /// </summary>
        private DiagnosticItem CheckTokenAccess()
        {
            var diagnosticKey = "Доступность токена";

            // Starts as a success item and is replaced only when one of the failure branches below
            // matches.
            var diagnosticItem = new DiagnosticItem
            {
                Description = string.Empty,
                Success = true,
                DiagnosticKey = diagnosticKey
            };

            // The client is resolved with this configuration as its constructor argument named
            // settings, so it talks to whatever server that configuration holds. No exception
            // handling surrounds this, so a failed resolve or request leaves the method by
            // throwing.
            var config = PluginContext.Container.Resolve<YandexPayConfig>();
            var response = PluginContext.Container
                .Resolve<IPosClient>(new NamedParameter("settings", config))
                .GetPos();

            // A status code of 0 means no HTTP response arrived at all, so it is reported as a
            // network problem rather than a service error.
            if (response.StatusCode == 0)
            {
                diagnosticItem = new DiagnosticItem
                {
                    Description = "Неудалось получить доступ к сервису. Проверьте доступ к сети интернет.",
                    Success = false,
                    DiagnosticKey = diagnosticKey
                };
            }
            else if (!response.IsSuccessStatusCode)
            {
                // Any HTTP response outside the success range, for example 401 or 500, lands here.
                diagnosticItem = new DiagnosticItem
                {
                    Description = "Система NewPay ответила ошибкой.",
                    Success = false,
                    DiagnosticKey = diagnosticKey
                };
            }
            else
            {
                // A successful response still fails when its data is null or an empty sequence,
                // for example a 200 that carries no POS entries.
                if (response.Data == null || !response.Data.Any())
                {
                    diagnosticItem = new DiagnosticItem
                    {
                        Description = "Система NewPay не активирована.",
                        Success = false,
                        DiagnosticKey = diagnosticKey
                    };
                }
            }

            return diagnosticItem;
        }

        /// <summary>
        /// Настройка типов оплаты
        /// </summary>
        private DiagnosticItem CheckPaymentType()
        {
            var diagnosticKey = "Настройка типов оплаты";
            // Passes if at least one payment type maps to this exact, case-sensitive key string;
            // an empty payment-type list fails.
            var hasPaymentKey = _operationService.GetPaymentTypes().Any(item =>
                _operationService.GetPaymentSystemKey(item) == "yandex_pay_key");

            return hasPaymentKey
                ? new DiagnosticItem
                {
                    Description = string.Empty,
                    Success = true,
                    DiagnosticKey = diagnosticKey
                }
                : new DiagnosticItem
                {
                    Description = "Тип оплаты не создан.",
                    Success = false,
                    DiagnosticKey = diagnosticKey
                };
        }

        /// <summary>
        /// Проверка доступности хоста
        /// </summary>
        private DiagnosticItem CheckHostAccess()
        {
            var diagnosticKey = "Доступность хоста";
            // Unlike the token check, this item is changed in place on failure rather than
            // replaced.
            var diagnosticItem = new DiagnosticItem
            {
                Description = string.Empty,
                Success = true,
                DiagnosticKey = diagnosticKey
            };

            try
            {
                var config = PluginContext.Container.Resolve<YandexPayConfig>();
                // The server address comes from the same resolved configuration as the token
                // check, and a GET for the root path is sent to it.
                var client = new RestClient(config.Server);
                var request = new RestRequest("/");
                var response = client.Execute(request);

                // Only a missing response counts as failure: any HTTP status, even 404 or 500,
                // shows the host is reachable and keeps Success true.
                if (response.StatusCode == 0)
                {
                    diagnosticItem.Success = false;
                    diagnosticItem.Description = "Хост YandexPay недоступен, проверьте доступ к сети интернет.";
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed resolve or an unusable server address, is
                // reported with its raw message as the description.
                diagnosticItem.Success = false;
                diagnosticItem.Description = e.Message;
            }

            return diagnosticItem;
        }

        /// <summary>
        /// Проверка пользователя по ПИН-коду
        /// </summary>
        private DiagnosticItem CheckPluginUser()
        {
            var diagnosticKey = "Настройка пользователя плагина";
            try
            {
                // Success only requires that AuthenticateByPin returns without throwing; its
                // result is not inspected.
                var pin = _constantsService.IikoUserPin;
                _operationService.AuthenticateByPin(pin);

                return new DiagnosticItem
                {
                    Description = string.Empty,
                    Success = true,
                    DiagnosticKey = diagnosticKey
                };
            }
            catch (Exception)
            {
                // Every exception, whatever its cause, is reported as a missing plugin user.
                return new DiagnosticItem
                {
                    Description = "Не найден пользователь для плагина.",
                    Success = false,
                    DiagnosticKey = diagnosticKey
                };
            }
        }
    }
}
