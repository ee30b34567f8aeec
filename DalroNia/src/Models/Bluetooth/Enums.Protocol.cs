/*
 * Numeric codes shared with the device: commands, link and calibration states, status and error
 * bit words, and setting choices. They are nested in the partial class Enums. Flag enums use
 * ushort or Byte to match the width of the words they describe. Several enums give extra alias
 * names to the same value, so comparisons must be by value.
 */
using System;

namespace DalroNia.Models.Bluetooth
{
    /// <summary>
    /// These values follow the device protocol, so changing any number or the order of implicitly
    /// numbered members breaks communication.
    /// </summary>
    public partial class Enums
    {
        public enum BOOLEAN : int
        {
            FALSE = 0,
            TRUE = 1,
        }

        /// <summary>
        /// Bits combine; for example, 0x0012 means ERROR_READ | ERROR_CONNECTING.
        /// </summary>
        [Flags]
        public enum BTH_ERRORS : ushort
        {
            ERROR_INIT = 0x1,
            ERROR_READ = 0x2,
            ERROR_PAIRING = 0x4,
            ERROR_AUTHORISING = 0x8,
            ERROR_CONNECTING = 0x10,
            ERROR_DISCONNECT = 0x20,
            ERROR_NO_BUFF_AVAILABLE = 0x40,
            ERROR_RX_BUFF_OVERRUN = 0x80,
            ERROR_TX_BUFF_OVERRUN = 0x100
        }

        public enum BTH_MSG_TYPE : int
        {
            IDLE = 0,
            STATE_CHANGE = 1,
            CONNECTING = 2,
            CONNECTED = 3,
            DISCONNECTED = 4,
            TOAST = 5,
            POLL = 6,
            SETUP_DATA_RECEIVED = 7
        }

        public enum BTH_REQUEST_MSG : int
        {
            NONE = 0,
            QUIT = 1,
            SEND_MESSAGE = 2
        }

        /// <summary>
        /// Receive states of a framed packet, in order: wait for STX, then length, then body, then
        /// ETX (0 to 3). IDLE, GOT_STX and RX are aliases of the first three, so they compare equal
        /// to them.
        /// </summary>
        public enum BTH_RX_STATE : int
        {
            BTH_RX_STATE_WAIT_STX = 0,
            BTH_RX_STATE_WAIT_LENGTH,
            BTH_RX_STATE_WAIT_BODY,
            BTH_RX_STATE_WAIT_ETX,
            IDLE = BTH_RX_STATE_WAIT_STX,
            GOT_STX = BTH_RX_STATE_WAIT_LENGTH,
            RX = BTH_RX_STATE_WAIT_BODY
        }

        public enum BTH_SERVICE_STATE : int
        {
            IDLE = 0,
            CONNECTING = 1,
            CONNECTED = 2
        }

        /// <summary>
        /// Implicit numbering runs from CAL_ERROR_NONE = 0 to CAL_WRITING_DATA = 7.
        /// </summary>
        public enum CAL_ERROR : int
        {
            CAL_ERROR_NONE = 0,
            CAL_ERROR_LOW,
            CAL_ERROR_HIGH,
            CAL_ERROR_ADC_HIGH,
            CAL_ERROR_ADC_ORDER,
            CAL_ERROR_EEPROM,
            CAL_ERROR_SDCARD,
            CAL_WRITING_DATA
        }

        /// <summary>
        /// For example, 0x0005 means FACTORY_AVAILABLE | USER_SELECTED.
        /// </summary>
        [Flags]
        public enum CAL_FLAGS : int
        {
            FACTORY_AVAILABLE = 0x0001,
            USER_AVAILABLE = 0x0002,
            USER_SELECTED = 0x0004
        }

        /// <summary>
        /// Factory = 0, so CERT_CURRENT is 3.
        /// </summary>
        public enum CERT_TYPE : int
        {
            Factory = 0,
            Reps,
            File,
            CERT_CURRENT
        }

        /// <summary>
        /// Numbering starts at 1, and each following member counts up by one, so insert new
        /// commands only at the end.
        /// </summary>
        public enum COMMAND : int
        {
            CMD_QUERY = 1,
            CMD_READ_SETTINGS,
            CMD_SAVE_SETTINGS,
            CMD_READ_AUTOCAL,
            CMD_POLL_READ,
            /// <summary>
            /// CMD_BATTERY, the sixth member, is 6; CMD_RESET_TO_BOOTLOADER, the last, is 40.
            /// </summary>
            CMD_BATTERY,
            CMD_LOG_SYNC,
            CMD_LOG_DATA,
            CMD_LOG_DELETE,
            CMD_LOG_STATUS,
            CMD_LICENSE_KEY,
            CMD_READ_CAL_CERT,
            CMD_WRITE_CAL_CERT,
            CMD_READ_CAL_TABLE,
            CMD_READ_CAL_NOTES,
            CMD_WRITE_CAL_NOTES,
            CMD_LOCATION_ID,
            CMD_DATETIME,
            CMD_ZERO,
            CMD_SERIAL_NUMBER,
            CMD_SHOW_DEBUG,
            CMD_FACTORY_ID,
            CMD_FACTORY_CAL_ENABLE,
            CMD_RESET_CONFIG,
            CMD_FORMAT_FLASH,
            CMD_FILE_SYSTEM,
            CMD_RESET_DEVICE,
            CMD_RESET_MSD,
            CMD_RESET_EXIT,
            CMD_RESET_RECONNECT,
            CMD_RESET_EEPROM,
            CMD_RESET_FACTORY_CERT,
            CMD_READ_CUSTOM_SENSOR,
            CMD_WRITE_CUSTOM_SENSOR,
            CMD_SEND_NEXT_PACKET,
            CMD_AUTO_CALIBRATE,
            CMD_AUTO_CALIBRATE_ABORT,
            CMD_LCD_X_Y_POSITION,
            CMD_WRITE_LOG_FILE,
            CMD_RESET_TO_BOOTLOADER
        }

        /// <summary>
        /// Only the six members up to COMMS_STATUS_SEQUENCE_ERROR (0 to 5) have distinct values.
        /// The rest are aliases: FAILED is 2 and TIMEOUT is 3. ToString on an aliased value may
        /// return any of its names.
        /// </summary>
        public enum COMMS_STATUS : int
        {
            COMMS_STATUS_OK = 0,
            COMMS_STATUS_DEVICE_ERROR,
            COMMS_STATUS_SOCKET_ERROR,
            COMMS_STATUS_TIMEOUT,
            COMMS_STATUS_USB_ERROR,
            COMMS_STATUS_SEQUENCE_ERROR,
            COMMS_OK = COMMS_STATUS_OK,
            COMMS_SUCCESS = COMMS_STATUS_OK,
            SUCCESS = COMMS_STATUS_OK,
            FAILED = COMMS_STATUS_SOCKET_ERROR,
            TIMEOUT = COMMS_STATUS_TIMEOUT,
            COMMS_MALFORMED_PACKET = COMMS_STATUS_DEVICE_ERROR,
            COMMS_BAD_SEQUENCE_ERROR = COMMS_STATUS_SEQUENCE_ERROR
        }

		public enum DATE_FORMAT : int
		{
			DD_MM_YY = 0,
			MM_DD_YY,
		}

		[Flags]
        public enum DEVICE_ERRORS : ushort
        {
            /// <summary>
            /// Each error has its own bit; 0x8000 has no member.
            /// </summary>
            CONFIG_RESTORE = 0x0001,
            FACTORY_RESTORE = 0x0002,
            FILEDATA_RESTORE = 0x0004,
            LICENSE_RESTORE = 0x0008,
            LOCATION_ID_RESTORE = 0x0010,
            E2_CHKSUM_ERROR = 0x0020,
            E2_RD_WR_ERROR = 0x0040,
            ADC_ERROR = 0x0080,
            BATT_RD_WR_ERROR = 0x0100,
            SPI_FLASH_ERROR = 0x0200,
            FS_OPEN_CLOSE_ERROR = 0x0400,
            FS_INIT_ERROR = 0x0800,
            SCARD_ERROR = 0x1000,
            RTC_CLOCK_ERROR = 0x2000,
            CALIBRATION_ERROR = 0x4000
        }

        [Flags]
        public enum DEVICE_STATUS_1 : ushort
        {
            ACTIVATED = 0x0001,
            IS_LOGGER = 0x0002,
            IS_ATEX = 0x0004,
            IS_CALIBRATION = 0x0008,
            /// <summary>
            /// Multi-bit fields: mask, then shift right to read the value. For example, BATTERY is
            /// (status &amp; 0x0700) &gt;&gt; 8.
            /// </summary>
            LANGUAGE = 0x00F0,
            /// <summary>
            /// BATTERY is a 3-bit field read as a value from 0 to 7. LOG_MEM below is read as
            /// (status &amp; 0x3800) &gt;&gt; 11, also 0 to 7.
            /// </summary>
            BATTERY = 0x0700,
            LOG_MEM = 0x3800,
            /// <summary>
            /// The top bit is a single flag; 0x4000 has no member.
            /// </summary>
            SDCARD_PRESENT = 0x8000
        }

        [Flags]
        public enum DEVICE_STATUS_2 : ushort
        {
            /// <summary>
            /// UNITS_MAIN and UNITS_SEC are 3-bit fields; ATMOS_MAIN (0x80) sits below ATMOS_SEC
            /// (0x100).
            /// </summary>
            UNITS_MAIN = 0x07,
            GAS_TYPE = 0x08,
            /// <summary>
            /// Read UNITS_SEC as (status &amp; 0x70) &gt;&gt; 4.
            /// </summary>
            UNITS_SEC = 0x70,
            ATMOS_MAIN = 0x80,
            ATMOS_SEC = 0x100,
            /// <summary>
            /// SENSOR_TYPE is read as (status &amp; 0xE00) &gt;&gt; 9, which gives 0 to 7.
            /// </summary>
            SENSOR_TYPE = 0xE00,
            DATE_SET = 0x1000,
            TIME_SET = 0x2000
        }

        /// <summary>
        /// Same low bits as DEVICE_STATUS_1, so these flags can be tested on that word.
        /// </summary>
        [Flags]
        public enum FEATURES : int
        {
            ACTIVATED = 0x0001,
            IS_LOGGER = 0x0002,
            IS_ATEX = 0x0004,
            /// <summary>
            /// The name differs from DEVICE_STATUS_1.IS_CALIBRATION, but the value 0x0008 is the
            /// same.
            /// </summary>
            IS_CALIBRATE = 0x0008
        }

        public enum GAS_MOL_WEIGHT_TYPE : int
        {
            AIR = 0,
            CARBON_DIOXIDE = 1,
            ETHYLENE = 2,
            HYDROGEN = 3,
            METHANE = 4,
            NITROGEN = 5,
            OXYGEN = 6,
            SULFUR_HEXAFLOURIDE = 7,
            /// <summary>
            /// USER_VALUE is a choice, not a gas, and is 8.
            /// </summary>
            USER_VALUE = 8,
            /// <summary>
            /// A count of the members above it, not a gas.
            /// </summary>
            MAX_GAS_WEIGHT_TYPE = 9
        }

        public enum GAS_TYPE : int
        {
            NATURAL_GAS = 0,
            IDEAL_GAS,
        }

        public enum INTENT_REQUEST : int
        {
            REQUEST_CONNECT_DEVICE = 1,
            /// <summary>
            /// Implicitly 2.
            /// </summary>
            REQUEST_ENABLE_BT
        }

        public enum LANGUAGE : int
        {
            /// <summary>
            /// Values run from 0 to 9.
            /// </summary>
            ENGLISH = 0,
            ITALIAN,
            GERMAN,
            FRENCH,
            SPANISH,
            PORTUGUESE,
            RUSSIAN,
            CHINESE,
            JAPANESE,
            KOREAN
        }

        /// <summary>
        /// The order sets the code sent to the device; the enum value does not give a number of
        /// seconds.
        /// </summary>
        public enum LOG_INTERVAL : int
        {
			INTERVAL_5S = 0,
			INTERVAL_10S,
			INTERVAL_20S,
			INTERVAL_30S,
			INTERVAL_45S,
			/// <summary>
			/// INTERVAL_1M is 5 and INTERVAL_1H is 11.
			/// </summary>
			INTERVAL_1M,
			INTERVAL_5M,
			INTERVAL_10M,
			INTERVAL_20M,
			INTERVAL_30M,
			INTERVAL_45M,
			INTERVAL_1H
        }	

        public enum LOG_TYPE : int
        {
            /// <summary>
            /// Values run from 0 to 2.
            /// </summary>
            LOG_TYPE_DATA = 0,
            LOG_TYPE_QUICKLOG,
            LOG_TYPE_SNAPSHOT
        }

        public enum OUTLOOK_BUTT_IDX : int
        {
            INFORMATION = 0,
            SETTINGS = 1,
            LOGGING = 2,
            SADPMINI_LOGS = 3,
            LOCATION_ID = 4,
            FIRMWARE_UPGRADE = 5,
            FACTORY = 6,
            LICENSE = 7
        }

        public enum POP_TYPE : int
        {
            PRESSURE = 0,
            MOL_WEIGHT = 1
        }

		public enum PRESSURE_UNITS : int
		{
			BARG = 0,
			PSIG,
			KPA,
			KGCM2,
			/// <summary>
			/// MAX_PRESS_UNITS is 4, the count of the units above it, not a unit.
			/// </summary>
			MAX_PRESS_UNITS,
		}

		public enum SADPMINI_EVENT : int
        {
            /// <summary>
            /// Implicit numbering starts at None = 0.
            /// </summary>
            None,
			Exit,
			DeviceDetailsReport,
			DeviceDataReport,
        }

		/// <summary>
		/// The bits match the entries of Constants.SensorFaultTableText.
		/// </summary>
		[Flags]
        public enum SENSOR_STATUS : Byte
        {
            /// <summary>
            /// Bits can be set together; for example, 0x0C means AUTOCAL_REQ | ZERO_REQ.
            /// </summary>
            AUTOCAL_OC = 0x01,
            AUTOCAL_SC = 0x02,
            AUTOCAL_REQ = 0x04,
            ZERO_REQ = 0x08
        }

        public enum SENSOR_TYPE : int
        {
            PURPLE = 0,
            GREY,
            RED,
            BLUE,
            SILVER,
			CUSTOM,
            /// <summary>
            /// A count of the sensor types, not a type.
            /// </summary>
            MAX_TYPE
        }

        public enum SETTINGS_BUTT_IDX : int
        {
            /// <summary>
            /// Values run from 0 to 3.
            /// </summary>
            DISPLAY_1 = 0,
            DISPLAY_2,
            GAS,
            INTERNATIONAL
        }

        public enum UNIT_TYPE : int
        {
            CTD = 0,
            FTD,
            PPMV,
            PPMW,
            GM3,
            LBMMSCF,
            /// <summary>
            /// MAX_UNITS is 6, the count of the units above it, not a unit.
            /// </summary>
            MAX_UNITS,
        }
    }
}
