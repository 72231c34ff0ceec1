// Stand-in for the maker's client library of the QR payment service (not served by any registry).
using System;
using System.Collections.Generic;
using Clients.NewPay.Models;
using RestSharp;

namespace Clients.NewPay.Payment
{
    public interface IPaymentClient
    {
        RestResponse<PaymentResponse> Create(decimal cost, List<OrderItem> items, List<Staff> staff);
        RestResponse<PaymentResponse> CheckPayment(string saleToken);
        RestResponse<PaymentResponse> Return(string saleToken);
        RestResponse<PaymentResponse> Cancel();
    }

    public class PaymentClient : IPaymentClient
    {
        private readonly YandexPayConfig _settings;
        private readonly RestClient _client;
        private string _lastSaleToken;

        public PaymentClient(YandexPayConfig settings)
        {
            _settings = settings;
            _client = Api.Create(settings);
        }

        public RestResponse<PaymentResponse> Create(decimal cost, List<OrderItem> items, List<Staff> staff)
        {
            var request = new RestRequest("api/sales", Method.Post).AddJsonBody(new
            {
                posKey = _settings.PosKey,
                payLifetimeInSecond = _settings.PayLifetimeInSecond,
                cost,
                items,
                staff,
            });
            var response = _client.Execute<PaymentResponse>(request);
            if (response.IsSuccessStatusCode && !string.IsNullOrEmpty(response.Data?.SaleToken))
            {
                _lastSaleToken = response.Data.SaleToken;
            }
            return response;
        }

        public RestResponse<PaymentResponse> CheckPayment(string saleToken)
            => _client.Execute<PaymentResponse>(new RestRequest(SalePath(saleToken)));

        public RestResponse<PaymentResponse> Return(string saleToken)
            => _client.Execute<PaymentResponse>(new RestRequest(SalePath(saleToken) + "/return", Method.Post));

        // Cancels the sale this instance created last; null when there is none.
        public RestResponse<PaymentResponse> Cancel()
        {
            var saleToken = _lastSaleToken;
            _lastSaleToken = null;
            return saleToken == null
                ? null
                : _client.Execute<PaymentResponse>(new RestRequest(SalePath(saleToken) + "/cancel", Method.Post));
        }

        private static string SalePath(string saleToken) => "api/sales/" + Uri.EscapeDataString(saleToken ?? string.Empty);
    }
}
