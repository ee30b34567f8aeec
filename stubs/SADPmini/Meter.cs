// Stand-in for the SADPmini dewpoint meter: the meter's state (loaded from JSON) and its answers to each command.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SADPmini
{
    /// <summary>
    /// A simulated SADPmini. Its state comes from a JSON file (see meter-dewpoint.json); <see cref="Connect"/>
    /// opens a session whose stream carries the framed request/reply protocol.
    /// </summary>
    public class Meter
    {
        // Commands the app sends (payload byte 0).
        public const byte CMD_QUERY = 1;
        public const byte CMD_READ_SETTINGS = 2;
        public const byte CMD_SAVE_SETTINGS = 3;
        public const byte CMD_READ_AUTOCAL = 4;
        public const byte CMD_POLL_READ = 5;
        public const byte CMD_READ_CAL_CERT = 12;
        public const byte CMD_RESET_EXIT = 29;
        public const byte CMD_SEND_NEXT_PACKET = 35;
        public const byte CMD_STATUS = 0; // command byte of the status reply sent for commands this meter lacks

        // ---- identity (Bluetooth) ----
        public string Name { get; set; }
        public string Address { get; set; }
        /// <summary>Already bonded with the phone.</summary>
        public bool Paired { get; set; }

        // ---- query ----
        public string FirmwareVersion { get; set; } = "";
        public int SerialNumber { get; set; }
        public int FactoryId { get; set; }
        /// <summary>Unique id (the query's 24-char MACAddress field, shown as "UID").</summary>
        public string Uid { get; set; } = "";
        public long FlashSize { get; set; } = 1048576;
        /// <summary>FEATURES bits: 1 activated, 2 logger, 4 ATEX, 8 calibrate.</summary>
        public int FeatureFlags { get; set; }
        /// <summary>CAL_FLAGS bits: 1 factory cert available, 2 user cert available, 4 user cert selected.</summary>
        public int CalCertFlags { get; set; } = 1;
        public bool EcoMode { get; set; }

        // ---- settings ----
        /// <summary>0 °C, 1 °F, 2 ppmV, 3 ppmW, 4 g/m³, 5 lb/MMSCF.</summary>
        public int Units { get; set; }
        public bool Atmospheric { get; set; } = true;
        /// <summary>0 barg, 1 psig, 2 kPa, 3 kg/cm².</summary>
        public int PressureUnit { get; set; }
        /// <summary>Line pressure in <see cref="PressureUnit"/> (gauge); the four unit values are derived from it.</summary>
        public double Pressure { get; set; }
        public int SubUnits { get; set; } = 1;
        /// <summary>Defaults to <see cref="Atmospheric"/>.</summary>
        public bool? SubAtmospheric { get; set; }
        /// <summary>Defaults to <see cref="PressureUnit"/>.</summary>
        public int? SubPressureUnit { get; set; }
        /// <summary>Defaults to <see cref="Pressure"/> (in <see cref="SubPressureUnit"/>).</summary>
        public double? SubPressure { get; set; }
        /// <summary>Molecular weight in hundredths (2897 = 28.97, air).</summary>
        public int GasWeight { get; set; } = 2897;
        /// <summary>0 natural gas, otherwise ideal gas.</summary>
        public int GasType { get; set; } = 1;
        public int GasMolWeightType { get; set; }
        public string NumberDelimiter { get; set; } = ".";
        public int Language { get; set; }
        public int DateFormat { get; set; }
        public double SpcMeasuredDewpoint { get; set; }
        public double SpcRequiredDewpoint { get; set; }
        public bool SpcEnabled { get; set; }

        // ---- poll ----
        public int BatteryPercent { get; set; } = 100;
        public int BatteryVoltageMv { get; set; } = 4000;
        /// <summary>Raw battery current register (× 3.125 / 100 mA; positive = charging).</summary>
        public int BatteryCurrent { get; set; }
        public int MemoryPercent { get; set; }
        public long DiskSpace { get; set; }
        public long AdcValue { get; set; }
        /// <summary>Main readings (SensorMain, in <see cref="Units"/>), one per poll, repeated from the start.</summary>
        public List<double> Readings { get; set; } = new List<double>();
        /// <summary>Sub readings (SensorSub, in <see cref="SubUnits"/>), stepped with the main ones; if empty, <see cref="SubReading"/>.</summary>
        public List<double> SubReadings { get; set; } = new List<double>();
        public double SubReading { get; set; }
        /// <summary>Seconds the meter had been running when loaded; it keeps counting.</summary>
        public long UpTime { get; set; }
        public int BluetoothErrorFlags { get; set; }
        public int DeviceStatus1 { get; set; }
        public int DeviceStatus2 { get; set; }
        public int DeviceErrorFlags { get; set; }
        public int SensorStatus { get; set; }
        /// <summary>After this many answered polls in a session the meter goes silent (end of stream).</summary>
        public int? StopAnsweringAfterPolls { get; set; }

        // ---- calibration ----
        public CalCertificate CalCert { get; set; } = new CalCertificate();
        public AutoCalValues AutoCal { get; set; } = new AutoCalValues();

        public class CalCertificate
        {
            /// <summary>SENSOR_TYPE 0..5.</summary>
            public int SensorType { get; set; }
            public double LimitHigh { get; set; }
            public double LimitLow { get; set; }
            public string InstrumentNumber { get; set; } = "";
            public long SensorNumber { get; set; }
            public DateTime Date { get; set; }
            /// <summary>Up to 12 points.</summary>
            public List<CalPoint> Readings { get; set; } = new List<CalPoint>();
        }

        public class CalPoint
        {
            public double Dewpoint { get; set; }
            public long Adc { get; set; }
            public DateTime Time { get; set; }
        }

        public class AutoCalValues
        {
            public int DacHigh { get; set; }
            public long AdcHigh { get; set; }
            public long AdcLow { get; set; }
            public DateTime Date { get; set; }
            public double Value { get; set; }
        }

        private readonly object _lock = new object();
        private readonly DateTime _startedUtc = DateTime.UtcNow;
        private int _readingIndex;

        /// <summary>Reads a meter's state from a JSON file.</summary>
        public static Meter Load(string jsonPath)
        {
            var meter = JsonConvert.DeserializeObject<Meter>(File.ReadAllText(jsonPath),
                new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
            if (meter == null) throw new InvalidDataException(jsonPath + ": empty meter file");
            meter.Validate(jsonPath);
            return meter;
        }

        private void Validate(string source)
        {
            if (string.IsNullOrWhiteSpace(Name)) throw new InvalidDataException(source + ": name is required");
            if (string.IsNullOrWhiteSpace(Address)) throw new InvalidDataException(source + ": address is required");
            if (Readings == null || Readings.Count == 0) throw new InvalidDataException(source + ": readings must hold at least one value");
            if (Units < 0 || Units > 5 || SubUnits < 0 || SubUnits > 5) throw new InvalidDataException(source + ": units must be 0..5");
            if (PressureUnit < 0 || PressureUnit > 3 || (SubPressureUnit ?? 0) < 0 || (SubPressureUnit ?? 0) > 3)
                throw new InvalidDataException(source + ": pressure units must be 0..3");
            if (CalCert == null) CalCert = new CalCertificate();
            if (AutoCal == null) AutoCal = new AutoCalValues();
            if (CalCert.Readings == null) CalCert.Readings = new List<CalPoint>();
            if (CalCert.Readings.Count > 12) throw new InvalidDataException(source + ": a cal cert holds at most 12 readings");
            if (CalCert.SensorType < 0 || CalCert.SensorType > 5) throw new InvalidDataException(source + ": sensorType must be 0..5");
            if (SubReadings == null) SubReadings = new List<double>();
        }

        /// <summary>Opens a Bluetooth session: write request frames, read reply frames.</summary>
        public Stream Connect()
        {
            return new MeterStream(this);
        }

        public override string ToString() => Name + " (" + Address + ")";

        /// <summary>Per-connection state the meter keeps while a session is open.</summary>
        internal sealed class Session
        {
            public int CalCertPacket; // last cal cert packet sent (0 = none)
            public int Polls;
            public bool Ended;
        }

        /// <summary>Answers one request payload; null when the meter sends nothing back.</summary>
        internal byte[] Handle(byte[] request, Session session)
        {
            lock (_lock)
            {
                byte command = request[0];
                switch (command)
                {
                    case CMD_QUERY: return QueryReply();
                    case CMD_READ_SETTINGS: return SettingsReply();
                    case CMD_SAVE_SETTINGS:
                        SaveSettings(request);
                        return new PayloadWriter(command).Bytes; // status reply, LastError 0
                    case CMD_READ_AUTOCAL: return AutoCalReply();
                    case CMD_POLL_READ:
                        {
                            var reply = PollReply(request[1]);
                            session.Polls++;
                            if (StopAnsweringAfterPolls.HasValue && session.Polls >= StopAnsweringAfterPolls.Value)
                                session.Ended = true; // this reply still goes out; after it, silence
                            return reply;
                        }
                    case CMD_READ_CAL_CERT:
                        session.CalCertPacket = 1;
                        return CalCertPacket(1, command);
                    case CMD_SEND_NEXT_PACKET:
                        // Packets follow 1 → 2 → 3; asking past the last one repeats it.
                        session.CalCertPacket = Math.Min(3, Math.Max(1, session.CalCertPacket + 1));
                        return CalCertPacket(session.CalCertPacket, command);
                    case CMD_RESET_EXIT:
                        session.Ended = true;
                        return null;
                    default:
                        // A command this meter does not implement: status reply with an error code.
                        return new PayloadWriter(command).U8(1, 1).U8(2, 0).I32(3, 0).Bytes;
                }
            }
        }

        private byte[] QueryReply()
        {
            return new PayloadWriter(CMD_QUERY)
                .Chars(1, 6, FirmwareVersion)
                .U16(7, SerialNumber)
                .U16(9, FactoryId)
                .Chars(11, 24, Uid)
                .Chars(35, 18, Address)
                .U32(53, FlashSize)
                .U8(57, FeatureFlags)
                .U8(58, CalCertFlags)
                .U8(59, 0)          // ADC debug off
                .U8(60, 0)          // LCD offsets
                .U8(61, 0)
                .U8(62, EcoMode ? 1 : 0)
                .Bytes;
        }

        private byte[] SettingsReply()
        {
            var w = new PayloadWriter(CMD_READ_SETTINGS)
                .U8(1, Units)
                .U8(2, Atmospheric ? 1 : 0)
                .U16(3, PressureUnit);
            WritePressures(w, 5, PressureUnit, Pressure);
            int subUnit = SubPressureUnit ?? PressureUnit;
            w.U8(21, SubUnits)
             .U8(22, (SubAtmospheric ?? Atmospheric) ? 1 : 0)
             .U16(23, subUnit);
            WritePressures(w, 25, subUnit, SubPressure ?? Pressure);
            char delimiter = string.IsNullOrEmpty(NumberDelimiter) ? '.' : NumberDelimiter[0];
            return w.U16(41, GasWeight)
                .U8(43, GasType)
                .U8(44, GasMolWeightType)
                .U8(45, delimiter)
                .U8(46, Language)
                .U8(47, DateFormat)
                .F32(48, SpcMeasuredDewpoint)
                .F32(52, SpcRequiredDewpoint)
                .U8(56, SpcEnabled ? 1 : 0)
                .Bytes;
        }

        /// <summary>Keeps the settings the app writes, laid out as <see cref="SettingsReply"/> sends them.</summary>
        private void SaveSettings(byte[] p)
        {
            Units = p[1];
            Atmospheric = p[2] != 0;
            PressureUnit = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(3));
            Pressure = BinaryPrimitives.ReadSingleLittleEndian(p.AsSpan(5 + 4 * PressureUnit));
            SubUnits = p[21];
            SubAtmospheric = p[22] != 0;
            SubPressureUnit = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(23));
            SubPressure = BinaryPrimitives.ReadSingleLittleEndian(p.AsSpan(25 + 4 * SubPressureUnit.Value));
            GasWeight = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(41));
            GasType = p[43];
            GasMolWeightType = p[44];
            NumberDelimiter = ((char)p[45]).ToString();
            Language = p[46];
            DateFormat = p[47];
            SpcMeasuredDewpoint = BinaryPrimitives.ReadSingleLittleEndian(p.AsSpan(48));
            SpcRequiredDewpoint = BinaryPrimitives.ReadSingleLittleEndian(p.AsSpan(52));
            SpcEnabled = p[56] != 0;
        }

        // bar per one of each unit: barg, psig, kPa, kg/cm²
        private static readonly double[] BarPerUnit = { 1.0, 1.0 / 14.503773773, 0.01, 0.980665 };

        /// <summary>The meter keeps the pressure in all four units: BARG, PSIG, KPA, KGCM2 at offset, +4, +8, +12.</summary>
        private static void WritePressures(PayloadWriter w, int offset, int unit, double value)
        {
            double bar = value * BarPerUnit[unit];
            for (int i = 0; i < 4; i++)
            {
                w.F32(offset + 4 * i, i == unit ? value : bar / BarPerUnit[i]);
            }
        }

        private byte[] AutoCalReply()
        {
            return new PayloadWriter(CMD_READ_AUTOCAL)
                .U16(1, AutoCal.DacHigh)
                .U32(3, AutoCal.AdcHigh)
                .U32(7, AutoCal.AdcLow)
                .I32(11, UnixSeconds(AutoCal.Date))
                .F32(15, AutoCal.Value)
                .Bytes;
        }

        private byte[] PollReply(byte sequence)
        {
            int i = _readingIndex++;
            if (_readingIndex >= Readings.Count * Math.Max(1, SubReadings.Count)) _readingIndex = 0;
            double main = Readings[i % Readings.Count];
            double sub = SubReadings.Count > 0 ? SubReadings[i % SubReadings.Count] : SubReading;
            long upTime = UpTime + (long)(DateTime.UtcNow - _startedUtc).TotalSeconds;
            double virtualPressureBar = Atmospheric ? 0.0 : Pressure * BarPerUnit[PressureUnit];

            return new PayloadWriter(CMD_POLL_READ)
                .U8(1, sequence)
                .U8(2, BatteryPercent)
                .I32(3, UnixSeconds(DateTime.UtcNow))
                .U32(7, AdcValue)
                .U32(11, AdcValue)
                .F32(15, main)                  // SensorDPC
                .F32(19, main)                  // SensorMain
                .F32(23, sub)                   // SensorSub
                .F32(27, virtualPressureBar)
                .U16(31, BluetoothErrorFlags)
                .U16(33, DeviceStatus1)
                .U16(35, DeviceStatus2)
                .U16(37, DeviceErrorFlags)
                .U8(39, SensorStatus)
                .U8(40, MemoryPercent)
                .U32(41, DiskSpace)
                .U16(45, BatteryVoltageMv)
                .I16(47, BatteryCurrent)
                .U16(49, 0)                     // BatteryStatusReg
                .U32(51, upTime)
                .Bytes;
        }

        private byte[] CalCertPacket(int packet, byte command)
        {
            var w = new PayloadWriter(command).U8(1, packet);
            var points = CalCert.Readings;
            if (packet == 1)
            {
                w.U8(2, CalCert.SensorType)
                 .U8(3, points.Count)
                 .I32(4, UnixSeconds(CalCert.Date))
                 .Chars(8, 8, CalCert.InstrumentNumber)
                 .U32(16, CalCert.SensorNumber)
                 .F32(20, CalCert.LimitHigh)
                 .F32(24, CalCert.LimitLow);
                WritePoints(w, 28, 0, 2);
            }
            else
            {
                WritePoints(w, 2, packet == 2 ? 2 : 7, 5);
            }
            return w.Bytes;
        }

        /// <summary>Cal points {Dewpoint f32, ADC u32, Time i32}, 12 bytes each; missing points stay zero.</summary>
        private void WritePoints(PayloadWriter w, int offset, int first, int count)
        {
            for (int k = 0; k < count && first + k < CalCert.Readings.Count; k++)
            {
                var p = CalCert.Readings[first + k];
                int o = offset + 12 * k;
                w.F32(o, p.Dewpoint).U32(o + 4, p.Adc).I32(o + 8, UnixSeconds(p.Time));
            }
        }

        private static long UnixSeconds(DateTime time)
        {
            if (time == default) return 0;
            var utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
            return new DateTimeOffset(utc).ToUnixTimeSeconds();
        }
    }
}
