/*
 * Ends the app at once by killing its own process, without finishing any activities.
 */
using Android.OS;
using DalroNia.Services;

namespace DalroNia.Droid.Services
{
    public class AppService : IAppService
    {
        public void CloseApp()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
