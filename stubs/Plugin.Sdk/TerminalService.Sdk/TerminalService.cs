// Stand-in for the maker's terminal service and its SDK: an in-process one that keeps the terminal's
// settings per type and its attributes, and reports each settings update to the subscribers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        /// <summary>The terminal's copy of the settings, or null.</summary>
        T GetConfiguration<T>() where T : class;

        void UpdateConfiguration<T>(T config) where T : class;

        void SubscribeUpdateConfiguration<T>(Action<T> onUpdate) where T : class;

        Task UpdateAttributesAsync(IEnumerable<KeyValuePair<string, string>> attributes);
    }
}

namespace TerminalService.Sdk.Services
{
    public class LocalTerminalService : ITerminalService
    {
        private readonly ConcurrentDictionary<Type, string> _configurations = new ConcurrentDictionary<Type, string>();
        private readonly ConcurrentDictionary<Type, List<Delegate>> _subscribers = new ConcurrentDictionary<Type, List<Delegate>>();
        private readonly ILogger _logger;

        public LocalTerminalService(ILogger logger) => _logger = logger;

        public ConcurrentDictionary<string, string> Attributes { get; } = new ConcurrentDictionary<string, string>();

        public T GetConfiguration<T>() where T : class
            => _configurations.TryGetValue(typeof(T), out var json) ? JsonConvert.DeserializeObject<T>(json) : null;

        public void UpdateConfiguration<T>(T config) where T : class
        {
            _configurations[typeof(T)] = JsonConvert.SerializeObject(config);
            if (_subscribers.TryGetValue(typeof(T), out var subscribers))
            {
                foreach (Action<T> onUpdate in subscribers.ToArray())
                {
                    onUpdate(config);
                }
            }
        }

        public void SubscribeUpdateConfiguration<T>(Action<T> onUpdate) where T : class
            => _subscribers.GetOrAdd(typeof(T), _ => new List<Delegate>()).Add(onUpdate);

        public Task UpdateAttributesAsync(IEnumerable<KeyValuePair<string, string>> attributes)
        {
            foreach (var attribute in attributes)
            {
                Attributes[attribute.Key] = attribute.Value;
                _logger.Information("Terminal attribute {Key} = {Value}", attribute.Key, attribute.Value);
            }

            return Task.CompletedTask;
        }
    }
}
