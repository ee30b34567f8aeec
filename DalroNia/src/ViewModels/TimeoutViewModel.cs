/*
 * Pairs a timeout length in seconds with a localized label chosen from that value.
 */
using DalroNia.Resources;

namespace DalroNia.ViewModels
{
    public class TimeoutViewModel
    {
        public int Seconds { get; set; }

        public string Name
        {
            get
            {
                // -1 is the value that gets the "never" label.
                if (Seconds == -1)
                {
                    return AppResources.NeverLabel;
                }

                if (Seconds == 1)
                {
                    return AppResources.OneSecondLabel;
                }

                if (Seconds > 1 && Seconds < 120)
                {
                    return string.Format(AppResources.SecondsLabel, Seconds);
                }

                // Reached for 120 and above, and for 0 or values below -1. Integer division
                // truncates, so 150 gives 2 and 0 gives 0.
                return string.Format(AppResources.MinutesLabel, Seconds / 60);
            }
        }

        public TimeoutViewModel()
        {
        }

        public TimeoutViewModel(int seconds)
        {
            Seconds = seconds;
        }
    }
}
