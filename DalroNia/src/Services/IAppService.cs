/*
 * Platform hook for closing the running application from shared code.
 */
namespace DalroNia.Services
{
    public interface IAppService
    {
        void CloseApp();
    }
}
