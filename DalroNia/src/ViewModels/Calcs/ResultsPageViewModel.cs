/*
 * Shows a list of result strings received through the "results" navigation parameter.
 */
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;

namespace DalroNia.ViewModels.Calcs
{
    public class ResultsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Observable, so entries added after binding appear in the view.
        /// </summary>
        public ObservableCollection<string> Results { get; } = new ObservableCollection<string>();

        public ResultsPageViewModel(
            INavigationService navigationService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService) : base(
                navigationService,
                deviceBannerService,
                eventAggregator,
                orientationService)
        {
            Title = AppResources.ResultsLabel;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // A navigation without "results" leaves the list unchanged.
            if (!parameters.ContainsKey("results"))
                return;

            // The parameter must be a List<string> or the cast throws. Entries are appended, so
            // each navigation that carries results adds to any shown before.
            foreach (var result in (System.Collections.Generic.List<string>)parameters["results"])
                Results.Add(result);
        }
    }
}
