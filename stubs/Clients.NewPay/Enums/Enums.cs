// Stand-in for the maker's client library of the QR payment service (not served by any registry).
namespace Clients.NewPay.Enums
{
    public enum ResponseCode { Error, Success }

    public enum ResponseCodeError { None, PaymentAlreadyCanceled, SaleNotFound }
}
