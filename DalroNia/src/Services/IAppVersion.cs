/*
 * Reports the app's version string and integer build number from the platform.
 */
namespace DalroNia.Services
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
