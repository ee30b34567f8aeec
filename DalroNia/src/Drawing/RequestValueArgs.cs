/*
 * Event data naming the drawable requesting a value and its units.
 */
namespace DalroNia.Drawing
{
    public class RequestValueArgs
    {
        public string Id { get; set; }
        public string Units { get; set; }

        public RequestType RequestType { get; set; }
    }
}
