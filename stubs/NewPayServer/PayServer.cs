// Stand-in for the QR payment service itself, run on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace NewPayServer
{
    /// <summary>
    /// Wire format (JSON, camelCase names, enums as numbers):
    /// GET / (no auth); with headers X-Api-Key and X-User-Token: GET api/pos, POST api/sales,
    /// GET api/sales/{token}, POST api/sales/{token}/cancel, POST api/sales/{token}/return;
    /// guest (no auth): POST pay/{token}, POST pay/{token}/decline; socket: ws /socket.
    /// </summary>
    public sealed class PayServer : IDisposable
    {
        private const string SocketPath = "/socket";
        private const int Success = 1, Error = 0;                       // ResponseCode
        private const int AlreadyCanceled = 1, SaleNotFound = 2;        // ResponseCodeError

        private static readonly JsonSerializerSettings Camel =
            new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        private readonly object _lock = new object();
        private readonly Dictionary<string, Sale> _sales = new Dictionary<string, Sale>();
        private readonly Dictionary<string, List<Waiter>> _waiters = new Dictionary<string, List<Waiter>>();
        private readonly IDictionary<string, IList<CashRegister>> _accounts;
        private readonly int _port;
        private readonly HttpServer _http;
        private readonly Timer _timer;

        public PayServer(int port, IDictionary<string, IList<CashRegister>> accounts)
        {
            _port = port;
            _accounts = accounts;
            _http = new HttpServer(IPAddress.Loopback, port);
            _http.OnGet += (s, e) => Handle(e);
            _http.OnPost += (s, e) => Handle(e);
            _http.AddWebSocketService<Waiter>(SocketPath, w => w.Server = this);
            _http.Start();
            _timer = new Timer(_ => Expire(), null, 1000, 1000);
        }

        public static IDictionary<string, IList<CashRegister>> LoadAccounts(string path)
            => JsonConvert.DeserializeObject<Dictionary<string, IList<CashRegister>>>(File.ReadAllText(path));

        public Sale GetSale(string saleToken)
        {
            lock (_lock)
            {
                return saleToken != null && _sales.TryGetValue(saleToken, out var sale) ? sale : null;
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            _http.Stop();
        }

        private void Handle(HttpRequestEventArgs e)
        {
            int status;
            object body = null;
            try
            {
                status = Route(e.Request, out body);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                status = 500;
            }
            e.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, Camel));
                e.Response.ContentType = "application/json; charset=utf-8";
                e.Response.ContentLength64 = bytes.Length;
                e.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        private int Route(WebSocketSharp.Net.HttpListenerRequest request, out object body)
        {
            body = null;
            var post = request.HttpMethod == "POST";
            var parts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return 200;
            }
            if (parts[0] == "pay" && post && (parts.Length == 2 || parts.Length == 3 && parts[2] == "decline"))
            {
                return GuestAnswer(parts[1], parts.Length == 2);
            }

            var user = request.Headers["X-User-Token"];
            if (string.IsNullOrEmpty(request.Headers["X-Api-Key"]) || user == null || !_accounts.ContainsKey(user))
            {
                return 401;
            }
            if (parts[0] != "api" || parts.Length < 2)
            {
                return 404;
            }
            if (parts[1] == "pos" && parts.Length == 2 && !post)
            {
                body = _accounts[user];
                return 200;
            }
            if (parts[1] != "sales")
            {
                return 404;
            }
            if (parts.Length == 2 && post)
            {
                var create = JsonConvert.DeserializeObject<CreateRequest>(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                return Create(user, create, out body);
            }
            if (parts.Length == 3 && !post)
            {
                body = Describe(FindSale(user, parts[2]));
                return 200;
            }
            if (parts.Length == 4 && post && (parts[3] == "cancel" || parts[3] == "return"))
            {
                body = Close(FindSale(user, parts[2]), parts[3] == "return");
                return 200;
            }
            return 404;
        }

        private int Create(string user, CreateRequest create, out object body)
        {
            body = null;
            if (create == null || create.Cost <= 0 || !_accounts[user].Any(pos => pos.PosKey == create.PosKey))
            {
                return 400;
            }
            var sale = new Sale
            {
                Token = Guid.NewGuid().ToString(),
                PosKey = create.PosKey,
                Cost = create.Cost,
                Items = create.Items ?? new List<SaleItem>(),
                Status = SaleStatus.Waiting,
                UserToken = user,
                ExpiresUtc = DateTime.UtcNow.AddSeconds(create.PayLifetimeInSecond > 0 ? create.PayLifetimeInSecond : 600),
            };
            lock (_lock)
            {
                _sales.Add(sale.Token, sale);
            }
            Console.WriteLine($"sale {sale.Token} at {sale.PosKey}: cost {sale.Cost}");
            foreach (var item in sale.Items)
            {
                Console.WriteLine($"  {item.Title} x {item.Amount} at {item.Price}");
            }
            body = new
            {
                code = Success,
                saleToken = sale.Token,
                qrKey = $"http://127.0.0.1:{_port}/pay/{sale.Token}",
                dataSocket = new { webWocketServer = $"ws://127.0.0.1:{_port}{SocketPath}" },
                status = 0,
            };
            return 200;
        }

        private Sale FindSale(string user, string token)
        {
            var sale = GetSale(token);
            return sale != null && sale.UserToken == user ? sale : null;
        }

        private static object Describe(Sale sale)
        {
            if (sale == null)
            {
                return new { code = Error, codeError = SaleNotFound };
            }
            var closed = sale.Status == SaleStatus.Cancelled || sale.Status == SaleStatus.Returned;
            var result = sale.Status == SaleStatus.Paid ? true : closed ? false : (bool?)null;
            return new { code = Success, saleToken = sale.Token, result, status = closed ? 1 : 0 };
        }

        // Cancel touches only a waiting sale; return also turns a paid one into Returned.
        private object Close(Sale sale, bool isReturn)
        {
            lock (_lock)
            {
                if (sale == null)
                {
                    return new { code = Error, codeError = SaleNotFound };
                }
                if (sale.Status == SaleStatus.Cancelled || sale.Status == SaleStatus.Returned)
                {
                    return new { code = Error, codeError = AlreadyCanceled, saleToken = sale.Token };
                }
                if (sale.Status == SaleStatus.Paid && isReturn)
                {
                    sale.Status = SaleStatus.Returned;
                }
            }
            Settle(sale, SaleStatus.Cancelled);
            return Describe(sale);
        }

        private int GuestAnswer(string token, bool pay)
        {
            var sale = GetSale(token);
            if (sale == null)
            {
                return 404;
            }
            return Settle(sale, pay ? SaleStatus.Paid : SaleStatus.Cancelled) ? 200 : 409;
        }

        private void Expire()
        {
            List<Sale> due;
            lock (_lock)
            {
                due = _sales.Values.Where(s => s.Status == SaleStatus.Waiting && s.ExpiresUtc <= DateTime.UtcNow).ToList();
            }
            due.ForEach(sale => Settle(sale, SaleStatus.Cancelled));
        }

        // Moves a waiting sale to its outcome and tells the socket waiters; false when it was not waiting.
        private bool Settle(Sale sale, SaleStatus outcome)
        {
            List<Waiter> waiters;
            lock (_lock)
            {
                if (sale.Status != SaleStatus.Waiting)
                {
                    return false;
                }
                sale.Status = outcome;
                _waiters.TryGetValue(sale.Token, out waiters);
                _waiters.Remove(sale.Token);
            }
            waiters?.ForEach(w => w.Tell(sale.Token, outcome == SaleStatus.Paid));
            return true;
        }

        private void Wait(string token, Waiter waiter)
        {
            var sale = GetSale(token);
            if (sale == null)
            {
                waiter.CloseSocket();
                return;
            }
            lock (_lock)
            {
                if (sale.Status == SaleStatus.Waiting)
                {
                    if (!_waiters.TryGetValue(token, out var list))
                    {
                        _waiters[token] = list = new List<Waiter>();
                    }
                    list.Add(waiter);
                    return;
                }
            }
            waiter.Tell(token, sale.Status == SaleStatus.Paid);
        }

        private sealed class CreateRequest
        {
            public string PosKey { get; set; }
            public decimal Cost { get; set; }
            public int PayLifetimeInSecond { get; set; }
            public List<SaleItem> Items { get; set; }
        }

        internal sealed class Waiter : WebSocketBehavior
        {
            internal PayServer Server { get; set; }

            internal void Tell(string token, bool result)
            {
                try
                {
                    Send(JsonConvert.SerializeObject(new { saleToken = token, result }, Camel));
                }
                catch (InvalidOperationException)
                {
                    // The guest's socket is already gone.
                }
            }

            internal void CloseSocket() => Context.WebSocket.CloseAsync();

            protected override void OnMessage(MessageEventArgs e) => Server.Wait(e.Data?.Trim(), this);
        }
    }
}
