// Stand-in for the maker's client library of the QR payment service (not served by any registry).
using System;
using System.IO;
using System.Net.WebSockets;
using System.Reactive.Subjects;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Clients.NewPay.Models;

namespace Clients.NewPay.WebSocket
{
    public interface IYandexPayWebSocketClient
    {
        void PaymentWaiting(string server, string saleToken, Action<OnPayCallbackResponce> callback);
        void CloseConnection();
    }

    public static class RxWebSocketEvent
    {
        private static readonly Subject<bool> Disconnected = new Subject<bool>();

        // false when connected; true when the connection fails or drops while waiting.
        public static IObservable<bool> IsDisconnectedEvent => Disconnected;

        internal static void Publish(bool isDisconnected) => Disconnected.OnNext(isDisconnected);
    }

    // Sends the sale token as text and gets {"saleToken": ..., "result": true|false} once the outcome is known.
    public class YandexPayWebSocketClient : IYandexPayWebSocketClient
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private readonly object _lock = new object();
        private ClientWebSocket _socket;
        private CancellationTokenSource _cancel;

        public void PaymentWaiting(string server, string saleToken, Action<OnPayCallbackResponce> callback)
        {
            CloseConnection();
            var socket = new ClientWebSocket();
            var cancel = new CancellationTokenSource();
            lock (_lock)
            {
                _socket = socket;
                _cancel = cancel;
            }
            Task.Run(() => WaitAsync(socket, cancel.Token, server, saleToken, callback));
        }

        public void CloseConnection()
        {
            lock (_lock)
            {
                _cancel?.Cancel();
                _socket?.Abort();
                _socket = null;
                _cancel = null;
            }
        }

        private static async Task WaitAsync(ClientWebSocket socket, CancellationToken cancel, string server,
            string saleToken, Action<OnPayCallbackResponce> callback)
        {
            OnPayCallbackResponce outcome = null;
            try
            {
                await socket.ConnectAsync(new Uri(server), cancel);
                RxWebSocketEvent.Publish(false);
                var token = Encoding.UTF8.GetBytes(saleToken ?? string.Empty);
                await socket.SendAsync(new ArraySegment<byte>(token), WebSocketMessageType.Text, true, cancel);
                var text = await ReceiveAsync(socket, cancel);
                outcome = text == null ? null : JsonSerializer.Deserialize<OnPayCallbackResponce>(text, Json);
                if (outcome != null)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancel);
                }
            }
            catch (Exception)
            {
                // A failed connection is published below unless the wait was closed on purpose.
            }
            finally
            {
                socket.Dispose();
            }

            if (cancel.IsCancellationRequested)
            {
                return;
            }
            if (outcome == null)
            {
                RxWebSocketEvent.Publish(true);
                return;
            }
            callback(outcome);
        }

        // One text message, or null when the other side closes first.
        private static async Task<string> ReceiveAsync(ClientWebSocket socket, CancellationToken cancel)
        {
            var buffer = new byte[4096];
            using (var message = new MemoryStream())
            {
                while (true)
                {
                    var part = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel);
                    if (part.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancel);
                        return null;
                    }
                    message.Write(buffer, 0, part.Count);
                    if (part.EndOfMessage)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }
    }
}
