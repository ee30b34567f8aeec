using Prism.Events;
using DalroNia.Events;

namespace DalroNia.Services
{
    public class DiagnosticsService : IDiagnosticsService
    {
        private readonly IEventAggregator _eventAggregator;


        /// <summary>
        /// The event aggregator is stored but WriteLine does not use it.
        /// </summary>
        public DiagnosticsService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void WriteLine(string message)
        {
        }
    }
}
