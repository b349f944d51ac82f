using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Messages;
using IXDEFEN.RocketApp;

namespace MainApp.Services
{
    /// <summary>
    /// Keeps the last health reported for each device ID.
    /// </summary>
    [Singleton]
    internal class DiskHealthService : IHandle<DiskHealthMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Dictionary<string, int> _health = new Dictionary<string, int>();

        public DiskHealthService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.SubscribeOnPublishedThread(this);
        }

        /// <summary>
        /// The last health reported for the ID, or null for an ID never reported.
        /// </summary>
        public int? TryGet(string deviceID) => _health.TryGetValue(deviceID, out var health) ? health : (int?)null;

        public Task HandleAsync(DiskHealthMessage message, CancellationToken cancellationToken)
        {
            _health[message.DeviceID] = message.Health;
            return Task.CompletedTask;
        }
    }
}
