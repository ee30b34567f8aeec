/*
 * Drives one SADPmini instrument over a report-based link. Each public operation builds a command
 * in a shared 65-byte output buffer and sends it through SADPminiComms. Most operations then read
 * one reply into a shared input buffer and unpack it with BinaryUtils into the data-holder objects
 * (DeviceDetails, ConfigSettings, AutoCalSettings, CurrentCalCert, StatusRegs, Readings).
 * ReadOnConnectInformation runs the query and settings reads in order and resets the poll counter,
 * after which PollDevice can be called again and again, each matched reply advancing the counter.
 * Calibration certificates take three request/reply rounds, and Exit sends a command without
 * reading a reply. All operations share the buffers and the counter, so calls that overlap would
 * overwrite each other's requests and replies.
 */
using System;
using System.Threading.Tasks;

using DalroNia.Models.Bluetooth.Utils;

namespace DalroNia.Models.Bluetooth
{

    #region "Class : Sadpmini Common Class"

    /// <summary>
    /// Holds the last values read from the instrument and the command methods that refresh them.
    /// The data holders are created once in the constructor and their fields are set in place by
    /// each read, so a caller holding a reference to one of them sees later updates.
    /// </summary>
    public class SADPminiDevice
    {
        /// <summary>
        /// Receives a trace line at the start of each operation and on failures; the same instance
        /// is handed to SADPminiComms.
        /// </summary>
        private readonly DalroNia.Services.IDiagnosticsService _diagnosticsService;

        #region "Primary Variables"

        /// <summary>
        /// Poll counter sent in byte 2 of each poll request and expected back in the reply. It
        /// starts at 1 and is reset to 1 after a successful ReadOnConnectInformation. It advances
        /// only when a poll reply echoes it, and wraps from 255 to 0.
        /// </summary>
        private byte _sequenceNumber;

        public byte LastError { get; set; }

        public DeviceInfo DeviceDetails { get; set; }
        public Settings ConfigSettings { get; set; }
        public AutoCal AutoCalSettings { get; set; }
        public CalCert CurrentCalCert { get; set; }
        public StatusRegisters StatusRegs { get; set; }
        public PollData Readings { get; set; }

        /// <summary>
        /// Set to true after settings are read or written successfully; nothing in this class sets
        /// either flag back to false.
        /// </summary>
        public bool UpdateUnits1 { get; set; }
        public bool UpdateUnits2 { get; set; }
        #endregion

        #region "Classes"

        /// <summary>
        /// Transport for every request; the constructor creates it from the given streams, and the
        /// public setter lets it be replaced.
        /// </summary>
        public SADPminiComms DeviceComms { get; set; }

        #endregion

        #region "Buffers"

        /// <summary>
        /// Request buffer shared by every command. Byte 0 is left at 0, and each command starts by
        /// clearing bytes 1–64 and putting its command code in byte 1, so bytes from an earlier
        /// request are not sent again.
        /// </summary>
        private byte[] _outputBuffer = new byte[65];
        /// <summary>
        /// Reply buffer, overwritten by each read and decoded straight afterwards, so its contents
        /// only hold until the next request.
        /// </summary>
        private byte[] _inputBuffer = new byte[65];

        #endregion

        #region "Constructor\\Destructors"

        /// <summary>
        /// Builds the comms layer on the given streams and creates every data holder up front, so
        /// none of the public properties is null before the first read.
        /// </summary>
        public SADPminiDevice(DalroNia.Services.IDiagnosticsService diagnosticsService, ISocketStreams streams)
        {
            _diagnosticsService = diagnosticsService;

            _diagnosticsService.WriteLine("SADPminiDevice::Constructor()");

            DeviceComms = new SADPminiComms(diagnosticsService, streams);
            DeviceDetails = new DeviceInfo();
            ConfigSettings = new Settings();
            StatusRegs = new StatusRegisters();
            AutoCalSettings = new AutoCal();
            CurrentCalCert = new CalCert();
            Readings = new PollData();

            // Need for the AES128 encryption block to work
            _outputBuffer[0] = 0;
            // The first poll after construction sends sequence 1.
            _sequenceNumber = 1;
        }

        #endregion

        #region "High Level Access Functions"

        /// <summary>
        /// Runs the query and then the settings read, returning the first non-success status, so a
        /// failed query skips the settings read. Only when both succeed is the poll counter reset,
        /// so the next PollDevice sends 1.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> ReadOnConnectInformation()
        {
            Enums.COMMS_STATUS returnValue;

			returnValue = await QueryDevice();
			if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
			{
				return returnValue;
			}

			returnValue = await ReadSettings();
			if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
			{
				return returnValue;
			}

			// Resetting after both reads means every successful connect sequence restarts polling
			// at 1, whatever count an earlier session reached.
			_sequenceNumber = 1;
            return returnValue;
        }

        #region "Query"

        /// <summary>
        /// Sends CMD_QUERY and decodes the stQuery reply into DeviceDetails. On any failure
        /// DeviceDetails keeps its previous values, and the write or read status is returned.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> QueryDevice()
        {
            Enums.COMMS_STATUS returnValue;

            _diagnosticsService.WriteLine("SADPminiDevice::QueryDevice()");

            // Home Page
            Array.Clear(_outputBuffer, 1, 64);
            _outputBuffer[1] = (byte)Enums.COMMAND.CMD_QUERY;

            // A reply is read only if the write succeeded; the check below then logs either kind
            // of failure once.
            returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
            if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                {

                    _diagnosticsService.WriteLine("SADPminiDevice::QueryDevice() : Got Reply");

                    // The whole reply buffer is reinterpreted as stQuery. Its fixed-length
                    // character arrays become strings with trailing '\0' characters removed, so
                    // "ABC\0\0" turns into "ABC".
                    Structs.stQuery QueryAnswer = (Structs.stQuery)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stQuery));
                    DeviceDetails.Version = ((new string(QueryAnswer.Version)).TrimEnd('\0'));
                    DeviceDetails.SerialNumber = QueryAnswer.SerialNumber;
                    DeviceDetails.FactoryID = QueryAnswer.FactoryID;
                    DeviceDetails.MACAddress = ((new string(QueryAnswer.MACAddress)).TrimEnd('\0'));
                    // A zero first character is stored as an empty string, even if later
                    // characters in the array are nonzero, instead of building a string from the
                    // array.
                    if (QueryAnswer.BTMACAddress[0] == 0)
                    {
                        DeviceDetails.BTMACAddress = string.Empty;
                    }
                    else
                    {
                        DeviceDetails.BTMACAddress = ((new string(QueryAnswer.BTMACAddress)).TrimEnd('\0'));
                    }
                    DeviceDetails.FlashSize = QueryAnswer.FlashSize;
                    // Flag words are cast straight to their enums, so bits with no named member
                    // are kept as they are.
                    DeviceDetails.FeatureFlags = (Enums.FEATURES)(QueryAnswer.FeatureFlags);
                    DeviceDetails.CalibrationFlags = (Enums.CAL_FLAGS)(QueryAnswer.CalCertFlags);
                    // Convert.ToBoolean treats any nonzero value as true, so 2 reads the same as
                    // 1.
                    DeviceDetails.IsAdcDebug = Convert.ToBoolean(QueryAnswer.IsADCDebug);
                    DeviceDetails.LCDOffsetX = Convert.ToInt32(QueryAnswer.LCDOffsetX);
                    DeviceDetails.LCDOffsetY = Convert.ToInt32(QueryAnswer.LCDOffsetY);
                    DeviceDetails.IsECOMode = Convert.ToBoolean(QueryAnswer.IsECOMode);
                }
            }

            // Log failure
            if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                _diagnosticsService.WriteLine("SADPminiDevice::QueryDevice() : failed!");
            }

            return returnValue;
        }

        #endregion

        #region "Read\\Write Settings"

        /// <summary>
        /// Sends CMD_READ_SETTINGS and copies the stSettings reply into ConfigSettings;
        /// WriteSettings sends the same fields back in this layout.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> ReadSettings()
        {
            Enums.COMMS_STATUS returnValue;

            _diagnosticsService.WriteLine("SADPminiDevice::ReadSettings()");

            // Settings Home Page
            Array.Clear(_outputBuffer, 1, 64);
            _outputBuffer[1] = (byte)Enums.COMMAND.CMD_READ_SETTINGS;

            returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
            if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                {
                    _diagnosticsService.WriteLine("SADPminiDevice::ReadSettings() : Got Reply");

                    Structs.stSettings Settings = (Structs.stSettings)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stSettings));

                    // Channel 1
                    ConfigSettings.Units1 = (Enums.UNIT_TYPE)Settings.Units;
                    // The plain fields feed channel 1 and the Sub-prefixed fields below feed
                    // channel 2.
                    ConfigSettings.SetAtmosPressure1 = (Enums.BOOLEAN)Settings.SetAtmosPressure;
                    ConfigSettings.SetPressureUnits1 = (Enums.PRESSURE_UNITS)Settings.SetPressureUnits;
                    // Pressures arrive as float bit patterns held in uint fields, so they are
                    // reinterpreted rather than numerically converted.
                    ConfigSettings.Pressure_BARG1 = UintToFloat(Settings.Pressure_BARG);
                    ConfigSettings.Pressure_PSIG1 = UintToFloat(Settings.Pressure_PSIG);
                    ConfigSettings.Pressure_KPA1 = UintToFloat(Settings.Pressure_KPA);
                    ConfigSettings.Pressure_KGCM2_1 = UintToFloat(Settings.Pressure_KGCM2);

                    // Channel 2
                    ConfigSettings.Units2 = (Enums.UNIT_TYPE)Settings.SubUnits;
                    ConfigSettings.SetAtmosPressure2 = (Enums.BOOLEAN)Settings.SubSetAtmosPressure;
                    ConfigSettings.SetPressureUnits2 = (Enums.PRESSURE_UNITS)Settings.SubSetPressureUnits;
                    ConfigSettings.Pressure_BARG2 = UintToFloat(Settings.SubPressure_BARG);
                    ConfigSettings.Pressure_PSIG2 = UintToFloat(Settings.SubPressure_PSIG);
                    ConfigSettings.Pressure_KPA2 = UintToFloat(Settings.SubPressure_KPA);
                    ConfigSettings.Pressure_KGCM2_2 = UintToFloat(Settings.SubPressure_KGCM2);

                    // Gas weight is carried in hundredths: a raw 2897 becomes 28.97m.
                    ConfigSettings.GasWeight = Convert.ToDecimal(Settings.GasWeight) / 100;
                    ConfigSettings.GasType = (Enums.GAS_TYPE)Settings.GasType;
                    ConfigSettings.GasMolWeightType = (Enums.GAS_MOL_WEIGHT_TYPE)(Settings.GasMolWeightType);
                    // The delimiter byte becomes a one-character string; a raw 44 gives ",".
                    ConfigSettings.NumberDelimiter = (Convert.ToChar(Settings.NumberDelimiter)).ToString();
                    ConfigSettings.Language = (Enums.LANGUAGE)Settings.Language;
                    ConfigSettings.DateFormat = (Enums.DATE_FORMAT)Settings.DateFormat;
                    ConfigSettings.SPCMeasuredDPC = UintToFloat(Settings.SPCMeasuredDP);
                    ConfigSettings.SPCRequiredDPC = UintToFloat(Settings.SPCRequiredDP);
                    // SPCEnabled is kept as the BOOLEAN enum rather than bool, so any raw value is
                    // carried over as it is.
                    ConfigSettings.SPCEnabled = (Enums.BOOLEAN)Settings.SPCEnabled;

                    // Both channels are flagged because one reply refreshes the units of both.
                    UpdateUnits1 = true;
                    UpdateUnits2 = true;
                }
            }

            // Log failure
            if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                _diagnosticsService.WriteLine("SADPminiDevice::ReadSettings() : failed!");
            }

            return returnValue;
        }

        /// <summary>
        /// Copies the 32 bits unchanged: 0x3F800000 gives 1.0f. Both directions use the machine's
        /// byte order, so FloatToUint turns the result back into the same uint.
        /// </summary>
        private static float UintToFloat(uint input)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(input), 0);
        }

        /// <summary>
        /// Inverse of UintToFloat: 1.0f gives 0x3F800000.
        /// </summary>
        private static uint FloatToUint(float input)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(input), 0);
        }

        /// <summary>
        /// Packs the whole of ConfigSettings into one stSettings request with CMD_SAVE_SETTINGS and
        /// sends it. It succeeds only if the stStatus reply reports LastError 0.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> WriteSettings()
        {
            Enums.COMMS_STATUS returnValue;

            _diagnosticsService.WriteLine("SADPminiDevice::WriteSettings()");

            // Settings Home Page
            Array.Clear(_outputBuffer, 1, 64);
            Structs.stSettings Settings = new Structs.stSettings();
            // The command code goes into the struct's Command field, not straight into byte 1,
            // because the request buffer is rebuilt from the struct below.
            Settings.Command = (byte)Enums.COMMAND.CMD_SAVE_SETTINGS;

            // The held settings are written back in the layout ReadSettings reads them from.
            Settings.Units = (byte)ConfigSettings.Units1;
            Settings.SetAtmosPressure = (byte)ConfigSettings.SetAtmosPressure1;
            Settings.SetPressureUnits = (UInt16)ConfigSettings.SetPressureUnits1;
            Settings.Pressure_BARG = FloatToUint(ConfigSettings.Pressure_BARG1);
            Settings.Pressure_PSIG = FloatToUint(ConfigSettings.Pressure_PSIG1);
            Settings.Pressure_KPA = FloatToUint(ConfigSettings.Pressure_KPA1);
            Settings.Pressure_KGCM2 = FloatToUint(ConfigSettings.Pressure_KGCM2_1);
            Settings.SubUnits = (byte)ConfigSettings.Units2;
            Settings.SubSetAtmosPressure = (byte)ConfigSettings.SetAtmosPressure2;
            Settings.SubSetPressureUnits = (UInt16)ConfigSettings.SetPressureUnits2;
            Settings.SubPressure_BARG = FloatToUint(ConfigSettings.Pressure_BARG2);
            Settings.SubPressure_PSIG = FloatToUint(ConfigSettings.Pressure_PSIG2);
            Settings.SubPressure_KPA = FloatToUint(ConfigSettings.Pressure_KPA2);
            Settings.SubPressure_KGCM2 = FloatToUint(ConfigSettings.Pressure_KGCM2_2);
            // Hundredths again: 28.97 becomes 2897. Convert.ToUInt16 rounds any leftover fraction
            // to the nearest integer, with halves going to even. It throws OverflowException
            // outside 0–65535, for example for a weight of 655.36 or more.
            Settings.GasWeight = Convert.ToUInt16(ConfigSettings.GasWeight * 100);
            Settings.GasType = (byte)ConfigSettings.GasType;
            Settings.GasMolWeightType = (byte)ConfigSettings.GasMolWeightType;
            // Only the first character is sent. An empty string throws IndexOutOfRangeException,
            // and a character above 255 throws OverflowException from Convert.ToByte.
            Settings.NumberDelimiter = Convert.ToByte(ConfigSettings.NumberDelimiter[0]);
            Settings.Language = (byte)ConfigSettings.Language;
            Settings.DateFormat = (byte)ConfigSettings.DateFormat;
            Settings.SPCMeasuredDP = FloatToUint(ConfigSettings.SPCMeasuredDPC);
            Settings.SPCRequiredDP = FloatToUint(ConfigSettings.SPCRequiredDPC);
            Settings.SPCEnabled = (byte)ConfigSettings.SPCEnabled;

            // Points the shared output buffer at the serialised struct instead of copying into it,
            // so from here on this array, sized by the stSettings layout, is the one later
            // commands clear and fill.
            _outputBuffer = BinaryUtils.GetBytesFromObject(Settings);

            returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
            if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                // The settings are only sent once; the reply read here decides the result.
                returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                {
                    Structs.stStatus status = (Structs.stStatus)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stStatus));
                    // Starts out as a failure, so a reply that arrives but carries a nonzero
                    // LastError comes back as COMMS_MALFORMED_PACKET rather than as a comms error.
                    returnValue = Enums.COMMS_STATUS.COMMS_MALFORMED_PACKET;

                    if (status.LastError == 0)
                    {
                        // The units flags are raised only after the device accepts the settings; a
                        // rejected write leaves them as they were.
                        UpdateUnits1 = true;
                        UpdateUnits2 = true;

                        returnValue = Enums.COMMS_STATUS.COMMS_SUCCESS;
                    }
                }
            }

            // Log failure
            if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                _diagnosticsService.WriteLine("SADPminiDevice::WriteSettings() : failed!");
            }

            return returnValue;
        }

        #endregion

        #region "Read\\Write AutoCal"

        /// <summary>
        /// Sends CMD_READ_AUTOCAL and copies the stAutoCal reply into AutoCalSettings; on failure
        /// the previous values stay.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> ReadAutoCal()
        {
            Enums.COMMS_STATUS returnValue;

            _diagnosticsService.WriteLine("SADPminiDevice::ReadAutoCal()");

            // AutoCal Page
            Array.Clear(_outputBuffer, 1, 64);
            _outputBuffer[1] = (byte)Enums.COMMAND.CMD_READ_AUTOCAL;

            returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
            if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                {
                    Structs.stAutoCal AutoCalAnswer = (Structs.stAutoCal)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stAutoCal));
                    AutoCalSettings.DacHigh = AutoCalAnswer.DacHigh;
                    AutoCalSettings.AdcHigh = AutoCalAnswer.AdcHigh;
                    AutoCalSettings.AdcLow = AutoCalAnswer.AdcLow;
                    // Device timestamps count seconds from the epoch built here, so 86400 lands
                    // exactly one day later. The resulting DateTime has Kind Unspecified.
                    AutoCalSettings.AutoCalDate = (new DateTime(1970, 1, 1)).AddSeconds(AutoCalAnswer.AutoCalDate);
                    AutoCalSettings.AutoCalVal = AutoCalAnswer.AutoCalVal;
                }
            }

            // Log failure
            if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                _diagnosticsService.WriteLine("SADPminiDevice::ReadAutoCal() : failed!");
            }

            return returnValue;
        }

        #endregion

        #region "Read Calibration Cert"

        /// <summary>
        /// Fills CurrentCalCert by default; any other type is passed through unchanged to
        /// ReadCalibrationCert.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> ReadCurrentCalCert(Enums.CERT_TYPE type = Enums.CERT_TYPE.CERT_CURRENT)
        {
            return await ReadCalibrationCert(type, CurrentCalCert);
        }

        /// <summary>
        /// Reads one certificate in three rounds into the given cert. The first request names the
        /// certificate, and two follow-up requests fetch the rest. Each round runs only if the one
        /// before it succeeded.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> ReadCalibrationCert(Enums.CERT_TYPE type, CalCert cert)
        {
            Enums.COMMS_STATUS returnValue;

            // Any exception in the three rounds, for example DewpointReadings holding fewer than
            // twelve entries, is logged and returned as COMMS_MALFORMED_PACKET. Values already
            // copied into cert stay there.
            try
            {
                _diagnosticsService.WriteLine("SADPminiDevice::ReadCalibrationCert()");

                // Calibration Page
                Array.Clear(_outputBuffer, 1, 64);
                _outputBuffer[1] = (byte)Enums.COMMAND.CMD_READ_CAL_CERT;
                _outputBuffer[2] = 0; //channel number, zero for now
                // Byte 3 selects the certificate: 0 for CERT_CURRENT and 1 for every other type.
                if (type == Enums.CERT_TYPE.CERT_CURRENT)
                {
                    _outputBuffer[3] = 0;
                }
                else
                {
                    _outputBuffer[3] = 1;
                }
                returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                {
                    returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                    if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                    {
                        _diagnosticsService.WriteLine("SADPminiDevice::ReadCalibrationCert() : Got 1st Packet");

                        Structs.stCalCert1 CalCert1 = (Structs.stCalCert1)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stCalCert1));
                        cert.SensorType = (Enums.SENSOR_TYPE)CalCert1.SensorType;
                        // Same epoch conversion as the auto-calibration date: seconds after the
                        // epoch built here.
                        cert.CalDate = (new DateTime(1970, 1, 1)).AddSeconds(CalCert1.Date);

                        // A first character of 0 or 255 is treated as no instrument number and
                        // gives an empty string; otherwise trailing '\0' characters are trimmed.
                        if (CalCert1.InstrumentNumber[0] == 255 || CalCert1.InstrumentNumber[0] == 0)
                        {
                            cert.InstrumentNumber = string.Empty;
                        }
                        else
                        {
                            cert.InstrumentNumber = new string(CalCert1.InstrumentNumber).TrimEnd('\0');
                        }

                        cert.SensorNumber = CalCert1.SensorNumber;
                        // NumberOfPoints is copied as reported; the code below fills all twelve
                        // reading slots regardless of its value.
                        cert.NumberOfPoints = CalCert1.numberOfreadings;

                        cert.SensorLimitHigh = CalCert1.SensorLimitHigh;
                        cert.SensorLimitLow = CalCert1.SensorLimitLow;

                        // The first packet carries readings 0 and 1. OriginalDewpoint is set to 0
                        // for every slot filled in all three packets.
                        cert.DewpointReadings[0].Dewpoint = CalCert1.Dewpoint1;
                        cert.DewpointReadings[0].OriginalDewpoint = 0;
                        cert.DewpointReadings[0].ADCValue = CalCert1.ADCValue1;
                        cert.DewpointReadings[0].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert1.TimeDate1);
                        cert.DewpointReadings[1].Dewpoint = CalCert1.Dewpoint2;
                        cert.DewpointReadings[1].OriginalDewpoint = 0;
                        cert.DewpointReadings[1].ADCValue = CalCert1.ADCValue2;
                        cert.DewpointReadings[1].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert1.TimeDate2);

                        // Request part two
                        _outputBuffer[1] = (byte)Enums.COMMAND.CMD_SEND_NEXT_PACKET;
                        // Follow-up request: byte 1 asks for the next packet and byte 2 names the
                        // command being continued. Bytes 3 onward are not cleared, so the
                        // certificate selector from the first request is sent again.
                        _outputBuffer[2] = (byte)Enums.COMMAND.CMD_READ_CAL_CERT;
                        returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
                        if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                        {
                            returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                            if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                            {
                                _diagnosticsService.WriteLine("SADPminiDevice::ReadCalibrationCert() : Got 2nd Packet");

                                // The second reply is decoded as stCalCert2 and carries readings 2
                                // to 6.
                                Structs.stCalCert2 CalCert2 = (Structs.stCalCert2)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stCalCert2));
                                cert.DewpointReadings[2].Dewpoint = CalCert2.Dewpoint3;
                                cert.DewpointReadings[2].OriginalDewpoint = 0;
                                cert.DewpointReadings[2].ADCValue = CalCert2.ADCValue3;
                                cert.DewpointReadings[2].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert2.TimeDate3);
                                cert.DewpointReadings[3].Dewpoint = CalCert2.Dewpoint4;
                                cert.DewpointReadings[3].OriginalDewpoint = 0;
                                cert.DewpointReadings[3].ADCValue = CalCert2.ADCValue4;
                                cert.DewpointReadings[3].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert2.TimeDate4);
                                cert.DewpointReadings[4].Dewpoint = CalCert2.Dewpoint5;
                                cert.DewpointReadings[4].OriginalDewpoint = 0;
                                cert.DewpointReadings[4].ADCValue = CalCert2.ADCValue5;
                                cert.DewpointReadings[4].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert2.TimeDate5);
                                cert.DewpointReadings[5].Dewpoint = CalCert2.Dewpoint6;
                                cert.DewpointReadings[5].OriginalDewpoint = 0;
                                cert.DewpointReadings[5].ADCValue = CalCert2.ADCValue6;
                                cert.DewpointReadings[5].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert2.TimeDate6);
                                cert.DewpointReadings[6].Dewpoint = CalCert2.Dewpoint7;
                                cert.DewpointReadings[6].OriginalDewpoint = 0;
                                cert.DewpointReadings[6].ADCValue = CalCert2.ADCValue7;
                                cert.DewpointReadings[6].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert2.TimeDate7);

                                // Request Part Three
                                _outputBuffer[1] = (byte)Enums.COMMAND.CMD_SEND_NEXT_PACKET;
                                // Same bytes as the second request; this reply is decoded as
                                // stCalCert3 only because it is the third one read.
                                _outputBuffer[2] = (byte)Enums.COMMAND.CMD_READ_CAL_CERT;
                                returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
                                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                                {
                                    returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                                    if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                                    {
                                        _diagnosticsService.WriteLine("SADPminiDevice::ReadCalibrationCert() : Got 3rd Packet");

                                        Structs.stCalCert3 CalCert3 = (Structs.stCalCert3)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stCalCert3));
                                        // Readings 7 to 11 complete the twelve slots.
                                        cert.DewpointReadings[7].Dewpoint = CalCert3.Dewpoint8;
                                        cert.DewpointReadings[7].OriginalDewpoint = 0;
                                        cert.DewpointReadings[7].ADCValue = CalCert3.ADCValue8;
                                        cert.DewpointReadings[7].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert3.TimeDate8);
                                        cert.DewpointReadings[8].Dewpoint = CalCert3.Dewpoint9;
                                        cert.DewpointReadings[8].OriginalDewpoint = 0;
                                        cert.DewpointReadings[8].ADCValue = CalCert3.ADCValue9;
                                        cert.DewpointReadings[8].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert3.TimeDate9);
                                        cert.DewpointReadings[9].Dewpoint = CalCert3.Dewpoint10;
                                        cert.DewpointReadings[9].OriginalDewpoint = 0;
                                        cert.DewpointReadings[9].ADCValue = CalCert3.ADCValue10;
                                        cert.DewpointReadings[9].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert3.TimeDate10);
                                        cert.DewpointReadings[10].Dewpoint = CalCert3.Dewpoint11;
                                        cert.DewpointReadings[10].OriginalDewpoint = 0;
                                        cert.DewpointReadings[10].ADCValue = CalCert3.ADCValue11;
                                        cert.DewpointReadings[10].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert3.TimeDate11);
                                        cert.DewpointReadings[11].Dewpoint = CalCert3.Dewpoint12;
                                        cert.DewpointReadings[11].OriginalDewpoint = 0;
                                        cert.DewpointReadings[11].ADCValue = CalCert3.ADCValue12;
                                        cert.DewpointReadings[11].Time = (new DateTime(1970, 1, 1)).AddSeconds(CalCert3.TimeDate12);

                                        // Success
                                    }
                                }
                            }
                            else
                            {
                                // Only the second-packet steps log their own failure here; a
                                // failure in the third round just returns its status.
                                _diagnosticsService.WriteLine("SADPminiDevice::ReadCalibrationCert() : Failed to read 2nd Packet");
                            }
                        }
                        else
                        {
                            _diagnosticsService.WriteLine("SADPminiDevice::ReadCalibrationCert() : Failed to request 2nd Packet");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _diagnosticsService.WriteLine(ex.ToString());
                // Returned in place of the status of whatever step was running when the exception
                // was thrown.
                returnValue = Enums.COMMS_STATUS.COMMS_MALFORMED_PACKET;
            }

            return returnValue;
        }

        #endregion

        #region "Polling"

        /// <summary>
        /// Sends CMD_POLL_READ with the current sequence number. When the reply echoes that number,
        /// it copies the status registers and readings into StatusRegs and Readings and advances
        /// the counter.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> PollDevice()
        {
            Enums.COMMS_STATUS returnValue;

            _diagnosticsService.WriteLine("SADPminiDevice::PollingRead() #" + _sequenceNumber.ToString());
            Array.Clear(_outputBuffer, 1, 64);
            _outputBuffer[1] = (byte)Enums.COMMAND.CMD_POLL_READ;
            // The counter goes in byte 2 so the reply can be matched to this request.
            _outputBuffer[2] = _sequenceNumber;

            returnValue = DeviceComms.WriteReportToDevice(ref _outputBuffer);
            if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                returnValue = await DeviceComms.ReadReportFromDevice(_inputBuffer);
                if (returnValue == Enums.COMMS_STATUS.COMMS_SUCCESS)
                {
                    // A reply whose SequenceNumber differs from the one sent is returned as
                    // COMMS_BAD_SEQUENCE_ERROR. No fields are updated and the counter stays, so
                    // the next poll repeats the same number.
                    Structs.stPollRead PollAnswer = (Structs.stPollRead)BinaryUtils.GetObjectFromBytes(ref _inputBuffer, typeof(Structs.stPollRead));

                    // Check the Sequence Number
                    if (PollAnswer.SequenceNumber == _sequenceNumber)
                    {
                        // Copy the poll data back into the device
                        StatusRegs.SensorStatus = (Enums.SENSOR_STATUS)PollAnswer.SensorStatus;
                        // Status and error words are cast straight to their enums, keeping any
                        // bits that have no named member.
                        StatusRegs.DeviceStatus1 = (Enums.DEVICE_STATUS_1)PollAnswer.DeviceStatus_1;
                        StatusRegs.DeviceStatus2 = (Enums.DEVICE_STATUS_2)PollAnswer.DeviceStatus_2;
                        StatusRegs.DeviceErrors = (Enums.DEVICE_ERRORS)PollAnswer.DeviceErrorFlags;
                        StatusRegs.BluetoothErrors = (Enums.BTH_ERRORS)PollAnswer.BluetoothErrorFlags;
                        Readings.Sensor = PollAnswer.Sensor;
                        Readings.ADCvalue = PollAnswer.ADCvalue;
                        Readings.SensorDPC = PollAnswer.SensorDPC;
                        Readings.SensorSub = PollAnswer.SensorSub;
                        Readings.SensorMain = PollAnswer.SensorMain;
                        Readings.VirtualPressure = PollAnswer.VirtualPressure;
                        Readings.BatteryStatus = PollAnswer.BatteryStatus;
                        Readings.TimeDate = PollAnswer.DateTime;
                        Readings.MemoryPercentage = PollAnswer.MemoryPercentage;
                        Readings.DiskSpace = PollAnswer.DiskSpace;

                        // The raw voltage is divided by 1000: 3700 gives 3.7.
                        Readings.BatteryVoltage = PollAnswer.BatteryVoltage / 1000f;
                        // The raw current is scaled by 3.125/100, which is 0.03125 per count: 32
                        // gives 1.0.
                        Readings.BatteryCurrent = ((Convert.ToSingle(PollAnswer.BatteryCurrent) * 3.125f) / 100);
                        Readings.UpTime = PollAnswer.UpTime;

                        // 1 Tick has happened
                        if (_sequenceNumber == 255)
                        {
                            // The explicit branch wraps 255 to 0, not to 1, so the request after
                            // 255 sends 0 and expects 0 back.
                            _sequenceNumber = 0;
                        }
                        else
                        {
                            _sequenceNumber += 1;
                        }
                    }
                    else
                    {
                        returnValue = Enums.COMMS_STATUS.COMMS_BAD_SEQUENCE_ERROR;
                        _diagnosticsService.WriteLine("SADPminiDevice::PollingRead() : Sequence Error");
                    }
                }
            }

            // Log failure
            if (returnValue != Enums.COMMS_STATUS.COMMS_SUCCESS)
            {
                _diagnosticsService.WriteLine("SADPminiDevice::PollingRead() : failed!");
            }

            return returnValue;
        }

        #endregion

        #region "Utility Functions"

        /// <summary>
        /// Sends CMD_RESET_EXIT and returns the write status straight away; no reply is read, so
        /// any response the device sends is left unread.
        /// </summary>
        public Enums.COMMS_STATUS Exit()
        {
            _diagnosticsService.WriteLine("SADPminiDevice::Exit()");
            Array.Clear(_outputBuffer, 1, 64);
            _outputBuffer[1] = (byte)Enums.COMMAND.CMD_RESET_EXIT;

            return DeviceComms.WriteReportToDevice(ref _outputBuffer);
        }

        #endregion
        #endregion
    }

    #endregion
}
