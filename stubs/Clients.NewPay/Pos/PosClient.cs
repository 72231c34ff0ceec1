// Stand-in for the maker's client library of the QR payment service (not served by any registry).
using System.Collections.Generic;
using Clients.NewPay.Models;
using RestSharp;

namespace Clients.NewPay.Pos
{
    public interface IPosClient
    {
        RestResponse<List<PosInfo>> GetPos();
        List<PosInfo> GetPosList();
    }

    public class PosClient : IPosClient
    {
        private readonly RestClient _client;

        public PosClient(YandexPayConfig settings)
        {
            _client = Api.Create(settings);
        }

        public RestResponse<List<PosInfo>> GetPos() => _client.Execute<List<PosInfo>>(new RestRequest("api/pos"));

        public List<PosInfo> GetPosList()
        {
            var response = GetPos();
            return response.IsSuccessStatusCode ? response.Data : null;
        }
    }
}
