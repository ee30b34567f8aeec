/*
 * Holds the bindable values behind a demo gauge page: a current value, outer scale bounds, an
 * inner range and a log10 flag. The class has no logic tying these together, so the view decides
 * how they relate. ScaleValue and the four bounds use hand-written setters that compare with ==
 * and raise a change only when the value differs. Log10Scale uses Prism's SetProperty instead.
 */
using System;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Services;
using DalroNia.ViewModels.Base;

namespace DalroNia.ViewModels.Demo
{
    /// <summary>
    /// Demo view model for a gauge whose scale can switch to log10.
    /// </summary>
    public class LogGaugePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at 0.01, which lies between the scale bounds 0.001 and 0.1.
        /// </summary>
        private double _scaleValue = 0.01;
        public double ScaleValue
        {
            get => _scaleValue;
            set
            {
                // Exact double comparison, so a value that differs only by rounding still counts
                // as a change and notifies.
                if(_scaleValue == value)
                    return;
                _scaleValue = value;
                RaisePropertyChanged(nameof(ScaleValue));
            }
        }

        /// <summary>
        /// The defaults nest, with the range 0.005 to 0.09 inside the scale 0.001 to 0.1. No setter
        /// checks that min stays below max or that the range stays inside the scale.
        /// </summary>
        private double _scaleMin = 0.001;
        private double _scaleMax = 0.1;
        private double _rangeMin = 0.005;
        private double _rangeMax = 0.09;
        private bool _log10Scale;

        public double ScaleMin
        {
            get => _scaleMin;
            set
            {
                // The bound setters, like ScaleValue, ignore only an unchanged value.
                if(_scaleMin == value)
                    return;
                _scaleMin = value;
                RaisePropertyChanged(nameof(ScaleMin));
            }
        }

        public double ScaleMax
        {
            get => _scaleMax;
            set
            {
                if(_scaleMax == value)
                    return;
                _scaleMax = value;
                RaisePropertyChanged(nameof(ScaleMax));
            }
        }

        public double RangeMin
        {
            get => _rangeMin;
            set
            {
                if(_rangeMin == value)
                    return;
                _rangeMin = value;
                RaisePropertyChanged(nameof(RangeMin));
            }
        }

        public double RangeMax
        {
            get => _rangeMax;
            set
            {
                if(_rangeMax == value)
                    return;
                _rangeMax = value;
                RaisePropertyChanged(nameof(RangeMax));
            }
        }

        public bool Log10Scale
        {
            get => _log10Scale;
            // SetProperty likewise skips an equal value and otherwise stores it and raises
            // PropertyChanged.
            set => SetProperty(ref _log10Scale, value);
        }

        public LogGaugePageViewModel(
            INavigationService navigationService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        { }

        /// <summary>
        /// Adds nothing to the base navigation handling.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }
    }
}
