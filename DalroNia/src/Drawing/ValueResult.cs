/*
 * Holds a decimal value returned for an id, with its units.
 */
namespace DalroNia.Drawing
{
    public class ValueResult
    {
        public string Id { get; set; }
        public decimal Value { get; set; }
        public string Units { get; set; }
    }
}
