/*
 * Prism pub/sub event whose subscribers receive a string payload.
 */
using Prism.Events;

namespace DalroNia.Events
{
    public class SelectMenuEvent : PubSubEvent<string>
    {
    }
}
