/*
 * Holds one listed Bluetooth device for binding: its address, type, display name, pairing state
 * and signal strength. Signal strength is turned into a percentage and a four-level step. Only
 * Paired and Rssi raise change notifications, so a new Name, Address or Type reaches the view only
 * when something else refreshes the binding.
 */
using Prism.Mvvm;
using DalroNia.Resources;
using System;

namespace DalroNia.ViewModels.Device
{
    public class DeviceViewModel : BindableBase
    {
        public string Address { get; set; }

        public string Type { get; set; }

        public string Name
        {
            // An empty, whitespace or never-set name shows the localized unknown-device text
            // instead.
            get => !string.IsNullOrWhiteSpace(_name) ? _name : AppResources.UnknownDeviceName;
            set
            {
                // A null assignment is ignored, so the previous name is kept.
                if (value == null)
                {
                    return;
                }

                // Strips a leading "dalronia" (any case) and its separator so only the suffix
                // shows, e.g. "DalroNia-0042" becomes "0042"; a bare "DalroNia" leaves no name.
                if (value.StartsWith("dalronia", StringComparison.InvariantCultureIgnoreCase))
                {
                    _name = value[Math.Min(9, value.Length)..];
                    return;
                }

                _name = value;
            }
        }

        public bool Paired
        {
            get => _paired;
            set
            {
                if (_paired == value)
                {
                    return;
                }

                _paired = value;
                RaisePropertyChanged(nameof(Paired));
            }
        }

        public short Rssi
        {
            get => _rssi;
            set
            {
                if (_rssi == value)
                {
                    return;
                }

                _rssi = value;
                // QualityPercent and QualityStep are computed from Rssi, so they are announced
                // with it.
                RaisePropertyChanged(nameof(Rssi));
                RaisePropertyChanged(nameof(QualityPercent));
                RaisePropertyChanged(nameof(QualityStep));
            }
        }

        /// <summary>
        /// Maps Rssi linearly, e.g. -100 gives 0, -70 gives 60 and -50 gives 100. Nothing clamps
        /// the result, so -40 gives 120 and -110 gives -20.
        /// </summary>
        public int QualityPercent => (Rssi + 100) * 2;

        public int QualityStep
        {
            get
            {
                var percent = QualityPercent;

                // Quarter bands: 60 percent gives step 3, and anything from 75 upward, including
                // values over 100, gives step 4.
                if (percent < 25)
                {
                    return 1;
                }

                if (percent < 50)
                {
                    return 2;
                }

                if (percent < 75)
                {
                    return 3;
                }

                return 4;
            }
        }

        /// <summary>
        /// Starting at -100 makes a new device show 0 percent and step 1 until a reading arrives.
        /// </summary>
        private short _rssi = -100;
        private bool _paired = false;
        private string _name;
    }
}
