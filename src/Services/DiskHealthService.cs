using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Messages;
using IXDEFEN.RocketApp;

namespace MainApp.Services
{
    /// <summary>
    /// Subscribes to health messages but keeps nothing; TryGet always returns null.
    /// </summary>
    [Singleton]
    internal class DiskHealthService : IHandle<DiskHealthMessage>
    {
        private readonly IEventAggregator _eventAggregator;

        public DiskHealthService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.SubscribeOnPublishedThread(this);
        }

        /// <summary>
        /// Always null whatever the ID, so callers must handle a missing value.
        /// </summary>
        public int? TryGet(string deviceID) => null;

        public Task HandleAsync(DiskHealthMessage message, CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
