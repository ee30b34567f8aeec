/*
 * Holds the state shown in a device banner as bindable properties: two visibility flags, the
 * latest reading, the battery level and the units. Each setter ignores a value equal to the stored
 * one. A change also notifies every computed text property built from that value, so bound views
 * refresh their formatted text even when only the raw reading or the units change. The banner
 * counts as visible only when both flags are true. The reading format and the unit label are
 * chosen by a switch over the units enum, using shared conversion and lookup helpers.
 */
using System;
using DalroNia.Models;
using Prism.Mvvm;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Services
{
    public class DeviceBannerService : BindableBase, IDeviceBannerService
    {
        /// <summary>
        /// Raw banner flag. The public getter combines it with the icon flag, so this field alone
        /// does not decide what is shown.
        /// </summary>
        private bool _isDeviceBannerVisible;
        private bool _isDeviceIconVisible; 
        private float _reading;
        private byte _battery;
        private UNIT_TYPE _units;


        public bool IsDeviceBannerVisible
        {
            get
            {
                // Both flags must be set. For example, banner true with icon false gives false.
                return _isDeviceBannerVisible && _isDeviceIconVisible;
            }
            set
            {
                // Compares against the raw field, not the combined getter, so setting true while
                // the icon is hidden still stores the flag for later.
                if (_isDeviceBannerVisible == value)
                    return;

                _isDeviceBannerVisible = value;
                RaisePropertyChanged(nameof(IsDeviceBannerVisible));
            }
        }

        public bool IsDeviceIconVisible
        {
            get
            {
                return _isDeviceIconVisible;
            }
            set
            {
                if (_isDeviceIconVisible == value) 
                    return;

                _isDeviceIconVisible = value;
                RaisePropertyChanged(nameof(IsDeviceIconVisible));
                // The combined banner value depends on this flag, so it is notified as well.
                // Without this, a bound banner would not hide or reappear when only the icon
                // changes.
                RaisePropertyChanged(nameof(IsDeviceBannerVisible));
            }
        }

        public float Reading
        {
            get
            {
                return _reading;
            }
            set
            {
                // Changes smaller than 0.001 count as no change and notify nothing. For example,
                // 21.4 then 21.4005 keeps the stored 21.4.
                if (Math.Abs(_reading - value) < 0.001)
                    return;

                _reading = value;
                RaisePropertyChanged(nameof(ReadingFormatted));
                RaisePropertyChanged(nameof(ReadingAndUnits));
            }
        }

        public byte Battery
        {
            get
            {
                return _battery;
            }
            set
            {
                if(_battery == value)
                    return;

                _battery = value;
                RaisePropertyChanged(nameof(Battery));
            }
        }

        public UNIT_TYPE Units
        {
            get
            {
                return _units;
            }
            set
            {
                if (_units == value)
                    return;

                _units = value;
                RaisePropertyChanged(nameof(Units));
                RaisePropertyChanged(nameof(UnitsText));
                RaisePropertyChanged(nameof(ReadingFormatted));
                RaisePropertyChanged(nameof(ReadingAndUnits));
            }
        }

        public string ReadingFormatted
        {
            get
            {
                // Each known unit maps to a code string for Conversions.FormatValue. Any other
                // unit is rounded to one decimal, so 3.46 gives "3.5".
                return Units switch
                {
                    UNIT_TYPE.CTD => Conversions.FormatValue(_reading, "degc"),
                    UNIT_TYPE.FTD => Conversions.FormatValue(_reading, "degf"),
                    UNIT_TYPE.GM3 => Conversions.FormatValue(_reading, "mgm3"),
                    UNIT_TYPE.LBMMSCF => Conversions.FormatValue(_reading, "lbmmscf"),
                    UNIT_TYPE.PPMV => Conversions.FormatValue(_reading, "ppmv"),
                    UNIT_TYPE.PPMW => Conversions.FormatValue(_reading, "ppmw"),
                    _ => Math.Round(_reading, 1).ToString("0.0"),
                };
            }
        }

        public string ReadingAndUnits
        {
            get
            {
                // The formatted reading, a space, then the label from UnitsText, so both follow
                // the same Units value.
                return $"{ReadingFormatted} {UnitsText}";
            }
        }

        public string UnitsText
        {
            get
            {
                // Uses the same unit-to-code mapping as ReadingFormatted but looks up a display
                // label instead; any unlisted unit reads "Unknown". Keep both switches in step
                // when adding a unit.
                return Units switch
                {
                    UNIT_TYPE.CTD => Collections.UnitCodeLookup["degc"],
                    UNIT_TYPE.FTD => Collections.UnitCodeLookup["degf"],
                    UNIT_TYPE.GM3 => Collections.UnitCodeLookup["mgm3"],
                    UNIT_TYPE.LBMMSCF => Collections.UnitCodeLookup["lbmmscf"],
                    UNIT_TYPE.PPMV => Collections.UnitCodeLookup["ppmv"],
                    UNIT_TYPE.PPMW => Collections.UnitCodeLookup["ppmw"],
                    _ => "Unknown",
                };
            }
        }
    }
}
