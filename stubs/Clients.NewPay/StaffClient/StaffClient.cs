// Stand-in for the maker's client library of the QR payment service (not served by any registry).
using Clients.NewPay.Models;

namespace Clients.NewPay.StaffClient
{
    public interface IStaffClient
    {
    }

    public class StaffClient : IStaffClient
    {
        public StaffClient(YandexPayConfig settings)
        {
        }
    }
}
