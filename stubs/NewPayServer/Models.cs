// Stand-in for the QR payment service itself, run on 127.0.0.1.
using System;
using System.Collections.Generic;

namespace NewPayServer
{
    public enum SaleStatus { Waiting, Paid, Cancelled, Returned }

    public sealed class CashRegister
    {
        public string PosKey { get; set; }
        public string PosName { get; set; }
    }

    public sealed class SaleItem
    {
        public string Title { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }

    public sealed class Sale
    {
        public string Token { get; set; }
        public string PosKey { get; set; }
        public decimal Cost { get; set; }
        public List<SaleItem> Items { get; set; }
        public SaleStatus Status { get; set; }

        internal string UserToken { get; set; }
        internal DateTime ExpiresUtc { get; set; }
    }
}
