/*
 * Switches the screen between landscape and portrait orientation on demand.
 */
namespace DalroNia.Services
{
    public interface IOrientationService
    {
        void Landscape();
        void Portrait();
    }
}
