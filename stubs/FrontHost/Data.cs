// Stand-in for the POS front host program: the host data and the simple orders that tests and
// tries fill.
using System.Collections.Generic;
using Resto.Front.Api.Data;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace FrontHost
{
    public class Restaurant : IRestaurant
    {
        public string Name { get; set; }
    }

    public class User : IUser
    {
        public string Name { get; set; }
        public string Pin { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        public string PaymentSystemKey { get; set; }
    }

    /// <summary>What a payment system keeps with one payment.</summary>
    public class PaymentDataContext : IPaymentDataContext
    {
        private object _data;

        public T GetCustomData<T>() => (T)_data;

        public void SetCustomData<T>(T data) => _data = data;
    }

    public class Order : IOrder
    {
        public List<IOrderRootItem> Items { get; } = new List<IOrderRootItem>();

        IReadOnlyCollection<IOrderRootItem> IOrder.Items => Items;
    }

    public class Product : IProduct, IService
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class ServiceItem : IOrderServiceItem
    {
        public decimal Price { get; set; }
        public IService Service { get; set; }
    }

    public class ProductItem : IOrderProductItem
    {
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public IProduct Product { get; set; }
    }

    public class Component : IOrderCompoundItemComponent
    {
        public decimal Price { get; set; }
        public IProduct Product { get; set; }
    }

    public class ModifierItem : IOrderModifierItem
    {
        public decimal ResultSum { get; set; }
    }

    public class SimpleModifier : ISimpleModifier
    {
        public IProduct Product { get; set; }
    }

    public class GroupModifier : IGroupModifier
    {
        public IReadOnlyList<ISimpleModifier> Items { get; set; }
    }

    public class CompoundItem : IOrderCompoundItem
    {
        public decimal Amount { get; set; }
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; }
        public IReadOnlyList<IGroupModifier> AvailableCommonGroupModifiers { get; set; }
        public IReadOnlyList<ISimpleModifier> AvailableCommonSimpleModifiers { get; set; }
        public IReadOnlyList<IGroupModifier> AvailableComponentGroupModifiers { get; set; }
        public IReadOnlyList<ISimpleModifier> AvailableComponentSimpleModifiers { get; set; }
    }
}
