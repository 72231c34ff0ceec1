// Stand-in for the QR payment service itself, run on 127.0.0.1.
using System;
using System.Threading;

namespace NewPayServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: NewPayServer.exe <port> <accounts.json>");
                return 2;
            }

            using (new PayServer(port, PayServer.LoadAccounts(args[1])))
            {
                Console.WriteLine($"NewPay stand-in listens on http://127.0.0.1:{port}/ (Enter stops it)");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
