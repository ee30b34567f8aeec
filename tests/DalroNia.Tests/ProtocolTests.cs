/*
 * Checks the meter protocol in-process: the frame checksum, a settings write and a read timeout.
 * Connect joins SADPminiDevice to a simulated Meter loaded from JSON, using the meter's single
 * link as both the input and the output stream.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DalroNia.Droid.Bluetooth;
using DalroNia.Models.Bluetooth;
using DalroNia.Models.Bluetooth.Utils;
using DalroNia.Services;
using Prism.Events;
using SADPmini;
using Xunit;

namespace DalroNia.Tests
{
    public class ProtocolTests
    {
        // Every frame to and from the meter carries this checksum: CRC-16/XMODEM, whose published check value is 0x31C3.
        [Fact]
        public void TheFrameChecksumIsCrc16Xmodem()
        {
            var data = Encoding.ASCII.GetBytes("123456789");

            // The nine ASCII bytes "123456789" must give 0x31C3.
            Assert.Equal(0x31C3, Checksum.CalcChecksum(ref data, 0, 9));
        }

        [Fact]
        public void WriteSettingsSendsTheSettingsHeldWithTheChangedGasWeight()
        {
            var meter = Meter.Load(Path.Combine(AppContext.BaseDirectory, "meter-ppmv.json"));
            var device = Connect(meter);
            // Settings are read first so that ConfigSettings holds the meter's values before one
            // is changed.
            Assert.Equal(Enums.COMMS_STATUS.COMMS_SUCCESS, device.ReadSettings().Result);
            device.ConfigSettings.GasWeight = 44.01m;

            Assert.Equal(Enums.COMMS_STATUS.COMMS_SUCCESS, device.WriteSettings().Result);
            // The other settings come back unchanged, and the gas weight of 44.01 is held by the
            // meter as 4401, hundredths.
            Assert.Equal((2, false, 7.0, 4401), (meter.Units, meter.Atmospheric, meter.Pressure, meter.GasWeight));
        }

        // A meter that sends nothing back: the read gives up after its second instead of waiting for ever.
        [Fact]
        public void AReadThatGetsNoReplyTimesOut()
        {
            var comms = Connect(Meter.Load(Path.Combine(AppContext.BaseDirectory, "meter-ppmv.json"))).DeviceComms;

            // Runs on another task so a read that never returns fails the five-second wait instead
            // of hanging the test.
            var read = Task.Run(() => comms.ReadReportFromDevice(new byte[65]));

            Assert.True(read.Wait(5000), "the read is still waiting");
            Assert.Equal(Enums.COMMS_STATUS.TIMEOUT, read.Result);
        }

        private static SADPminiDevice Connect(Meter meter)
        {
            var link = meter.Connect();
            return new SADPminiDevice(new DiagnosticsService(new EventAggregator()), new SocketStreams { mmInStream = link, mmOutStream = link });
        }
    }
}
