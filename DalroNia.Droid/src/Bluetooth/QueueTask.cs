/*
 * Bundles a queue message, a queue command and a last-item flag.
 */
namespace DalroNia.Droid.Bluetooth
{
    public class QueueTask
    {
        public QueueMessage QueueMessage { get; set; }

        public QueueCommand QueueCommand { get; set; }

        public bool LastMessage { get; set; }
    }
}
