/*
 * Creates payments through the payment client from the order's items, then tracks each payment's
 * outcome in one shared cache key per sale token, "PayCallback {saleToken}". Where IsLegacyOsVersion
 * returns false, a WebSocket wait starts after creation, and OnPay writes the pushed status into
 * that key for IsPaid to read. Where it returns true, no socket is opened and IsPaid polls
 * ForcePaidCheck instead. CancelPay without a token stops the socket wait and cancels. With a
 * token, it requests a return and treats an already-cancelled or unknown sale as done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Models;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using Serilog;
using Clients.NewPay.Models;
using Clients.NewPay.WebSocket;
using Clients.NewPay.Payment;

namespace Plugin.App.Services
{
    public class PurchaseService : IPurchaseService
    {
        private readonly IPaymentClient _paymentClient;
        private readonly IYandexPayWebSocketClient _webSocketClient;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;
        private readonly object _payStatusLock = new object();


        public PurchaseService(
            IPaymentClient paymentClient,
            IAppCache appCache,
            ILogger logger,
            IYandexPayWebSocketClient webSocketClient) 
        {
            _paymentClient = paymentClient;
            _webSocketClient = webSocketClient;
            _appCache = appCache;
            _logger = logger;
        }


        /// <summary>
        /// Returns a failure with the general service message unless every check passes. A success
        /// carries the sale token and the QR key as PayLink. staff defaults to null and is still
        /// wrapped in a one-element list.
        /// </summary>
        public YandexPayPaymentData CreateAndGetPayData(decimal cost, IReadOnlyCollection<IOrderRootItem> items, Staff staff = null)
        {
            var response = _paymentClient.Create(cost, GetItemsFromOrder(items), new List<Staff> { staff} );
            
            YandexPayPaymentData responseResult = new YandexPayPaymentData
            {
                Success = false,
                ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
            };

            // A default status code means no HTTP response came back at all, so the message is
            // replaced with a network-access one. A non-success HTTP status keeps the general
            // message.
            if (response.StatusCode == default)
            {
                responseResult.ErrorMessage = "Не удалось получить доступ к сервису.\nПроверьте доступ к сети интернет.";
                return responseResult;
            }

            if (!response.IsSuccessStatusCode)
            {
                return responseResult;
            }

            // A success code without a QR key still counts as a failure, because success needs a
            // non-empty QrKey to return as PayLink.
            if (response.Data?.Code != Clients.NewPay.Enums.ResponseCode.Success ||
                string.IsNullOrEmpty(response.Data?.QrKey))
            {
                return responseResult;
            }

            // The socket wait starts only here, before returning. Its callback OnPay fills the
            // cache entry that IsPaid reads. Where IsLegacyOsVersion is true, nothing listens and
            // IsPaid polls instead.
            if (!EnvironmentExtension.IsLegacyOsVersion(_logger))
            {
                _webSocketClient.PaymentWaiting(response.Data.DataSocket.WebWocketServer, response.Data.SaleToken, OnPay);
            }

            return new YandexPayPaymentData
            {
                SaleToken = response.Data.SaleToken,
                PayLink = response.Data.QrKey,
                Success = true,
                ErrorMessage = null
            };
        }

        /// <summary>
        /// Stops the socket wait and then calls the client's Cancel. No sale token is passed. The
        /// wait dialog's cancel action uses this overload.
        /// </summary>
        public void CancelPay()
        {
            _webSocketClient.CloseConnection();
            _paymentClient.Cancel();
        }

        /// <summary>
        /// Requests a return for the sale and maps the response to a result. HTTP and network
        /// failures give the same messages as creation.
        /// </summary>
        public YandexPayPaymentData CancelPay(string saleToken)
        {
            var response = _paymentClient.Return(saleToken);

            if (response.StatusCode == default)
            {
                return new YandexPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Не удалось получить доступ к сервису.\nПроверьте доступ к сети интернет."
                };
            }

            if (!response.IsSuccessStatusCode)
            {
                return new YandexPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };
            }

            // Уже был отменен ранее
            if (response.Data?.CodeError == Clients.NewPay.Enums.ResponseCodeError.PaymentAlreadyCanceled)
            {
                _logger.Information("Операция уже в статусе возврата.");
            }

            // Не найден
            else if (response.Data?.CodeError == Clients.NewPay.Enums.ResponseCodeError.SaleNotFound)
            {
                _logger.Information("Операция не найдена.");
            }
            // Ошибка сервиса
            else if (response.Data == null || response.Data.CodeError != default)
            {
                return new YandexPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };
            }
            // Ошибка общая
            else if (response.Data?.Code != Clients.NewPay.Enums.ResponseCode.Success)
            {
                return new YandexPayPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система NewPay ответила ошибкой попробуйте еще раз."
                };
            }

            _logger.Information("{SaleToken} {Tag}", saleToken, "Cancel");
            return new YandexPayPaymentData
            {
                Success = true
            };
        }


        /// <summary>
        /// force skips the cache and queries the service directly, as the wait dialog's status
        /// check does. Otherwise a cached value wins when present, whether it was written by OnPay
        /// or came from a recent poll.
        /// </summary>
        public PayStatus IsPaid(string saleToken, bool force) 
        {
            if (force)
            {
                return ForcePaidCheck(saleToken);
            }

            // The factory runs only when the key is missing or expired. Example in polling mode: a
            // call at t=0 queries the service, and calls before t=5 s reuse that answer. In socket
            // mode NotPaid is cached for just 100 ms, so a missing callback is re-checked almost
            // every call.
            // The lock keeps OnPay from writing between GetOrAdd's lookup and its entry, which
            // would replace the pushed status with NotPaid.
            lock (_payStatusLock)
            {
                return _appCache.GetOrAdd($"PayCallback {saleToken}", (options) =>
                {
                    if (EnvironmentExtension.IsLegacyOsVersion(_logger))
                    {
                        options.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(5);
                        return ForcePaidCheck(saleToken);
                    }
                    else
                    {
                        options.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(100);
                        return PayStatus.NotPaid;
                    }
                });
            }
        }

        /// <summary>
        /// Every failure collapses to NoConnection, so callers cannot tell them apart. This covers
        /// no response, an HTTP error, a body error code and a non-success code.
        /// </summary>
        private PayStatus ForcePaidCheck(string saleToken)
        {
            var response = _paymentClient.CheckPayment(saleToken);


            if (response.StatusCode == default)
            {
                return PayStatus.NoConnection;
            }

            if (!response.IsSuccessStatusCode)
            {
                return PayStatus.NoConnection;
            }

            if (response.Data == null || response.Data.CodeError != default)
            {
                return PayStatus.NoConnection;
            }

            if (response.Data?.Code != Clients.NewPay.Enums.ResponseCode.Success)
            {
                return PayStatus.NoConnection;
            }

            // Only Result false with Status 1 gives Cancelled. Result false with any other status,
            // or a Result that is not true, falls through to NotPaid.
            if (response.Data?.Result == false) 
            {
                if (response.Data?.Status == 1)
                {
                    return PayStatus.Cancelled;
                }
            }

            if (response.Data?.Result != true)
            {
                return PayStatus.NotPaid;
            }

            return PayStatus.Paid;
        }

        /// <summary>
        /// Writes the pushed status under the same key IsPaid reads, replacing any cached NotPaid
        /// or poll result. A Result that is neither true nor false is stored as NotPaid.
        /// </summary>
        private void OnPay(OnPayCallbackResponce responce)
        {
            PayStatus payStatus;

            if (responce.Result == false)
            {
                payStatus = PayStatus.Cancelled;
            }
            else if (responce.Result == true)
            {
                payStatus = PayStatus.Paid;
            }
            else
            {
                payStatus = PayStatus.NotPaid;
            }

            lock (_payStatusLock)
            {
                _appCache.Add($"PayCallback {responce.SaleToken}", payStatus);
            }
        }

        /// <summary>
        /// Service items count as one unit at their price. Product items keep their amount and
        /// price. Compound items get a summed price. Items of any other type, or with no name, get
        /// an empty title and are filtered out.
        /// </summary>
        private List<OrderItem> GetItemsFromOrder(IReadOnlyCollection<IOrderRootItem> items)
        {

            try 
            {
                return items.Select(item =>
                {
                    if (item is IOrderServiceItem serviceItem)
                    {
                        return new OrderItem
                        {
                            Amount = 1,
                            Price = serviceItem.Price,
                            Title = serviceItem.Service?.Name ?? string.Empty
                        };
                    }
                    else if (item is IOrderProductItem productItem)
                    {
                        return new OrderItem
                        {
                            Amount = productItem.Amount,
                            Price = productItem.Price,
                            Title = productItem.Product?.Name ?? string.Empty
                        };
                    }
                    else if (item is IOrderCompoundItem compoundItem)
                    {
                        // Example: primary 300, secondary 200 and common modifiers totalling 50
                        // give 550; modifiers the menu only offers are not counted. Null
                        // collections add 0.
                        var price = compoundItem.PrimaryComponent?.Price ?? 0;

                        price += compoundItem.SecondaryComponent?.Price ?? 0;

                        price += compoundItem.CommonModifiers?.Sum(modifier => modifier.ResultSum) ?? 0;

                        return new OrderItem
                        {
                            Amount = compoundItem.Amount,
                            Price = price,
                            Title = compoundItem.PrimaryComponent?.Product?.Name ?? string.Empty
                        };
                    }

                    return new OrderItem { Title = string.Empty };
                }).Where(item => item.Title != string.Empty).ToList();
            }
            catch (Exception exp) 
            {
                // An exception from any item discards the whole list, so the payment is then
                // created with no items. It is logged through the static Serilog logger, not
                // _logger.
                Log.Information(exp, exp.Message);
                return new List<OrderItem>();
            }
        }
    }
}
