// Stand-in for the POS front host's plug-in API (Resto.Front.Api): the members that the plug-in,
// its SDK stand-in and the host example call, nothing more.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>What the host gives its plug-ins; set by the host before it creates a plug-in.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
    }

    /// <summary>The host's plug-in contract: the host creates the class and disposes it on unload.</summary>
    public interface IFrontPluginEntry : IDisposable
    {
    }

    public interface IOperationService
    {
        IRestaurant GetHostRestaurant();
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);

        /// <summary>The user with that PIN; throws when no user has it.</summary>
        IUser AuthenticateByPin(string pin);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);
    }

    /// <summary>A payment system: the host pays and returns through it.</summary>
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void Pay(decimal sum, IOrder order, IPaymentDataContext context);
        void ReturnPayment(decimal sum, IOrder order, IPaymentDataContext context);
    }

    /// <summary>A failed payment action; the host shows its message to the cashier.</summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data
{
    public interface IRestaurant
    {
        string Name { get; }
    }

    public interface IUser
    {
        string Name { get; }
        bool IsAdmin { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        string Name { get; }
    }

    /// <summary>Per payment: where the payment system keeps its own data for the return.</summary>
    public interface IPaymentDataContext
    {
        T GetCustomData<T>();
        void SetCustomData<T>(T data);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Asks the person at the till for a PIN; null when the prompt is cancelled.</summary>
        string ShowPinPrompt(string title);
    }
}
