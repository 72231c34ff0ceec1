// Stand-in for the maker's client library of the QR payment service (not served by any registry).
using Clients.NewPay.Models;
using RestSharp;

namespace Clients.NewPay
{
    // Every request goes to settings.Server with the headers X-Api-Key and X-User-Token.
    internal static class Api
    {
        internal static RestClient Create(YandexPayConfig settings)
        {
            var client = new RestClient(settings.Server);
            client.AddDefaultHeader("X-Api-Key", settings.ApiKey ?? string.Empty);
            client.AddDefaultHeader("X-User-Token", settings.UserToken ?? string.Empty);
            return client;
        }
    }
}
