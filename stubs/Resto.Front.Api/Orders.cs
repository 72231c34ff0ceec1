// Stand-in for the POS front host's order types (Resto.Front.Api.Data.Orders): the members that
// the plug-in reads of an order's items.
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        IReadOnlyCollection<IOrderRootItem> Items { get; }
    }

    public interface IOrderRootItem
    {
    }

    public interface IService
    {
        string Name { get; }
    }

    public interface IProduct
    {
        string Name { get; }
        decimal Price { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        decimal Price { get; }
        IService Service { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        decimal Amount { get; }
        decimal Price { get; }
        IProduct Product { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        decimal Price { get; }
        IProduct Product { get; }
    }

    public interface IOrderModifierItem
    {
        decimal ResultSum { get; }
    }

    public interface ISimpleModifier
    {
        IProduct Product { get; }
    }

    public interface IGroupModifier
    {
        IReadOnlyList<ISimpleModifier> Items { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableCommonGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableCommonSimpleModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableComponentGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableComponentSimpleModifiers { get; }
    }
}
