/*
 * Prism pub/sub event whose subscribers receive a bool payload.
 */
using Prism.Events;

namespace DalroNia.Events
{
    public class CloseMasterEvent : PubSubEvent<bool>
    {
    }
}
