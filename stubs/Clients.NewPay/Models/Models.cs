// Stand-in for the maker's client library of the QR payment service (not served by any registry).
using System.Collections.Generic;
using Clients.NewPay.Enums;

namespace Clients.NewPay.Models
{
    public class YandexPayConfig
    {
        public string Server { get; set; }
        public string ApiKey { get; set; }
        public string UserToken { get; set; }
        public string PosKey { get; set; }
        public int PayLifetimeInSecond { get; set; }
        public string YandexQuickPayAuthorizationToken { get; set; }
        public string YandexQuickPayBranchId { get; set; }
        public string YandexQuickPayOrderPrefix { get; set; }
    }

    public class OrderItem
    {
        public string Title { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }

    public class Staff
    {
        public string Name { get; set; }
    }

    public class OnPayCallbackResponce
    {
        public string SaleToken { get; set; }
        public bool? Result { get; set; }
    }

    public class PosInfo
    {
        public string PosKey { get; set; }
        public string PosName { get; set; }
    }

    public class DataSocket
    {
        public string WebWocketServer { get; set; }
    }

    public class PaymentResponse
    {
        public ResponseCode Code { get; set; }
        public ResponseCodeError CodeError { get; set; }
        public string SaleToken { get; set; }
        public string QrKey { get; set; }
        public DataSocket DataSocket { get; set; }
        public bool? Result { get; set; }
        public int Status { get; set; }
    }
}
