/*
 * Forwards each diagnostic message to subscribers by publishing it as a DiagnosticsEvent through
 * the shared Prism event aggregator, storing nothing itself.
 */
using Prism.Events;
using DalroNia.Events;

namespace DalroNia.Services
{
    public class DiagnosticsService : IDiagnosticsService
    {
        private readonly IEventAggregator _eventAggregator;


        public DiagnosticsService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void WriteLine(string message)
        {
            // The message reaches only handlers subscribed at publish time.
            _eventAggregator.GetEvent<DiagnosticsEvent>().Publish(message);
        }
    }
}
