/*
 * A demo that feeds a graph with generated points. Changing DataCount or DataAmplitude clears and
 * refills GraphData. Navigating to the page forces landscape, and navigating away restores
 * portrait and publishes CloseMasterEvent with true. The constructor doesn't call LoadData, so
 * GraphData stays empty until one of the two properties changes.
 */
using System;
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Events;
using DalroNia.Services;
using DalroNia.ViewModels.Base;

namespace DalroNia.ViewModels.Demo
{
    public class LiveGraphPageViewModel : BaseViewModel
    {
        public int DataCount
        {
            get => _dataCount;
            set
            {
                // Setting the same value skips both the notification and the reload.
                if(_dataCount == value)
                    return;
                _dataCount = value;
                RaisePropertyChanged(nameof(DataCount));
                // Rebuilds the points after notifying, so the new count is used in LoadData.
                LoadData();
            }
        }
        private int _dataCount = 50;
        public int DataAmplitude
        {
            get => _dataAmplitude;
            set
            {
                // A change here also triggers a full reload.
                if(_dataAmplitude == value)
                    return;
                _dataAmplitude = value;
                RaisePropertyChanged(nameof(DataAmplitude));
                LoadData();
            }
        }
        private int _dataAmplitude = 500;

        public ObservableCollection<System.Collections.Generic.KeyValuePair<DateTime, double>> GraphData { get; } = new ObservableCollection<System.Collections.Generic.KeyValuePair<DateTime, double>>();

        public LiveGraphPageViewModel(
            INavigationService navigationService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        { }


        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The orientation service comes from BaseViewModel; the page is shown in landscape
            // only while it is current.
            _orientationService.Landscape();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            _orientationService.Portrait();
            _eventAggregator.GetEvent<CloseMasterEvent>().Publish(true);
        }

        private void LoadData()
        {
            // Clear, then one Add per point, so the bound graph sees a reset followed by each new
            // point.
            GraphData.Clear();

            // Timestamps start one second after now and step by one second; with DataCount 3 the
            // points are at +1 s, +2 s and +3 s.
            var dateTime = DateTime.Now;

            for (var i = 0; i < DataCount; i++)
            {
                // Values alternate by index: even indexes give 10 and odd give 20, so three points
                // read 10, 20, 10.
                int value = i % 2 == 0 ? 10 : 20;
                dateTime = dateTime.AddSeconds(1);
                GraphData.Add(new System.Collections.Generic.KeyValuePair<DateTime, double>(dateTime, value));
            }
        }
    }
}
