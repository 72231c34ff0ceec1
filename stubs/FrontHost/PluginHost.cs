// Stand-in for the POS front host program: its part behind the licence, for tests and tries. It
// holds the host data it is given, serves the plug-in API on it, creates the plug-in, keeps what the
// plug-in registers, pays and returns through a registered payment system, presses menu buttons and
// unloads the plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public class PluginHost : IOperationService, IDisposable
    {
        private readonly Dictionary<string, IPaymentProcessor> _paymentSystems = new Dictionary<string, IPaymentProcessor>();
        private readonly Dictionary<string, Action<IViewManager>> _menuButtons = new Dictionary<string, Action<IViewManager>>();
        private readonly Restaurant _restaurant;
        private IDisposable _plugin;

        public PluginHost(string restaurantName) => _restaurant = new Restaurant { Name = restaurantName };

        public List<User> Users { get; } = new List<User>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public IReadOnlyDictionary<string, IPaymentProcessor> PaymentSystems => _paymentSystems;
        public IReadOnlyDictionary<string, Action<IViewManager>> MenuButtons => _menuButtons;

        /// <summary>Creates the plug-in, as the host does once the licence is granted.</summary>
        public void Load(Type entryType)
        {
            PluginContext.Operations = this;
            _plugin = (IDisposable)Activator.CreateInstance(entryType);
        }

        /// <summary>Pays through the payment system; the payment's data, for its return, comes back.</summary>
        public PaymentDataContext Pay(string paymentSystemKey, decimal sum, IOrder order)
        {
            var context = new PaymentDataContext();
            _paymentSystems[paymentSystemKey].Pay(sum, order, context);
            return context;
        }

        public void Return(string paymentSystemKey, decimal sum, IOrder order, PaymentDataContext context)
            => _paymentSystems[paymentSystemKey].ReturnPayment(sum, order, context);

        public void PressMenuButton(string caption, IViewManager viewManager) => _menuButtons[caption](viewManager);

        public void Dispose()
        {
            _plugin?.Dispose();
            _plugin = null;
        }

        public IRestaurant GetHostRestaurant() => _restaurant;

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey;

        public IUser AuthenticateByPin(string pin)
            => Users.FirstOrDefault(user => user.Pin == pin) ?? throw new InvalidOperationException("No user has this PIN.");

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            _paymentSystems.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
            return new Registration(() => _paymentSystems.Remove(paymentProcessor.PaymentSystemKey));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
        {
            _menuButtons.Add(caption, callback);
            return new Registration(() => _menuButtons.Remove(caption));
        }

        private sealed class Registration : IDisposable
        {
            private readonly Action _undo;

            public Registration(Action undo) => _undo = undo;

            public void Dispose() => _undo();
        }
    }
}
