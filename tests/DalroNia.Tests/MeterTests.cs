/*
 * Runs the phone app against simulated meters described by JSON files given with --meter, and
 * checks the printed screens and PNG captures. Variants are made by copying meter-ppmv.json into
 * the test's data directory and editing its text before the run. ToTheMeter is the shared script
 * that grants the permissions, waits for the scan and connects to the meter listed as 0117.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace DalroNia.Tests
{
    public class MeterTests
    {
        private const string ToTheMeter = "tap Skip\ntap Instrument\ntap Connect\ntap Yes\ntap Allow\nwait 2\ntap 0117\ntap Connect\n";

        private static string Meter(string name) => Path.Combine(AppContext.BaseDirectory, name);

        [Fact]
        public void PairingConnectsThePairedMeterThoughAnotherIsPickedMeanwhileShowsLiveReadingsGaugeAndDiagnosticsTheBannerLeadsBackAndDisconnectLeavesConnect()
        {
            var data = PhoneScript.NewDataDir();
            var gauge = Path.Combine(data, "gauge.png");
            var bare = Path.Combine(data, "bare.json");
            // Renaming the meter without its number and changing its address makes a third,
            // distinct device, which the list shows as Unknown device name.
            File.WriteAllText(bare, File.ReadAllText(Meter("meter-ppmv.json")).Replace("DalroNia-0117", "DalroNia").Replace("44:66", "44:77"));
            // The shared script now picks 0042 and starts connecting; tapping 0117 meanwhile must
            // not stop 0042 from being the meter that connects.
            var output = PhoneScript.Run(data,
                ToTheMeter.Replace("0117", "0042") + $"tap 0117\nwait 12\npng {gauge}\ntap Menu\ntap Settings\ntap device_toolbar_icon.png\ntap °C\nwait 2.5\ntap Disconnect\nwait 3",
                "--meter", Meter("meter-dewpoint.json"), "--meter", Meter("meter-ppmv.json"), "--meter", bare);

            // The trailing newline keeps this from matching "wait 2.5" later in the script.
            var listed = PhoneScript.After(output, "wait 2\n");
            Assert.Contains("[Item] Unknown device name |", listed);
            Assert.Contains("[Item] 0042 |", listed);
            var reading = PhoneScript.After(output, "wait 12\n");
            Assert.Contains("[Page] 0042", reading);
            // The live page must show a reading in the -40s °C at ambient pressure followed by a
            // ppm(V) value with two decimals, each label on its own indented line.
            Assert.Matches(@"\[Label\] -4\d\.\d\n  \[Label\] °C\n  \[Label\] at ambient pressure\n  \[Label\] \d+\.\d\d ppm\(V\)", reading);
            Assert.Contains("SADPminiDevice::ReadCalibrationCert() : Got 3rd Packet / SADPminiDevice::PollingRead() #1", reading);
            using (var bitmap = SKBitmap.Decode(gauge))
            {
                Assert.Contains(SKColors.Red, bitmap.Pixels);
            }
            Assert.Contains("[Label] Battery (86%)", PhoneScript.After(output, "tap device_toolbar_icon.png"));
            Assert.Contains("[Page] 0042", PhoneScript.After(output, "wait 2.5"));
            var disconnected = PhoneScript.After(output, "wait 3");
            Assert.Contains("[Button] Connect", disconnected);
            Assert.DoesNotContain("[Button] Disconnect", disconnected);
        }

        [Fact]
        public void AMeterReportingPpmWShowsItsOwnValue()
        {
            var data = PhoneScript.NewDataDir();
            var ppmw = Path.Combine(data, "ppmw.json");
            // Changing the units code from 2 to 3 makes the same meter report in ppm(W).
            File.WriteAllText(ppmw, File.ReadAllText(Meter("meter-ppmv.json")).Replace("\"units\": 2,", "\"units\": 3,"));

            var output = PhoneScript.Run(data, ToTheMeter + "wait 4", "--meter", ppmw);

            Assert.Matches(@"\[Label\] (98|99|100|101|102)\.\d\d\n  \[Label\] ppm\(W\)", PhoneScript.After(output, "wait 4"));
        }

        [Fact]
        public void TheGraphOfAMeterInMilligramsPerCubicMetreEndsAtTheLatestReadingOnTheRightEdge()
        {
            var data = PhoneScript.NewDataDir();
            var meter = Path.Combine(data, "mgm3.json");
            var readings = "\"readings\": [" + string.Join(", ", Enumerable.Range(1, 40)) + "]";
            // Only the first readings array is replaced, by the rising values 1 to 40, and units
            // code 4 selects mg/m³.
            File.WriteAllText(meter, new Regex(@"""readings"": \[[^\]]*\]").Replace(File.ReadAllText(Meter("meter-ppmv.json")), readings, 1).Replace("\"units\": 2", "\"units\": 4"));
            var graph = Path.Combine(data, "graph.png");

            var output = PhoneScript.Run(data, ToTheMeter + $"wait 2\ntap Graph display\nwait 4\npng {graph}", "--meter", meter);

            Assert.Contains("[Label] mg/m³", PhoneScript.After(output, "wait 2"));
            Assert.Contains("[Page] SAPD device data graph", PhoneScript.After(output, "wait 4"));
            using (var bitmap = SKBitmap.Decode(graph))
            {
                // Scans a column 4 pixels from the right edge top down for the first strongly red
                // pixel; First throws if there is none. Since 40 is both the latest and the
                // largest reading, it must lie within the top twentieth of the image.
                var top = Enumerable.Range(0, bitmap.Height).First(y => bitmap.GetPixel(bitmap.Width - 4, y) is var p && p.Red > 200 && p.Green < 100);
                Assert.InRange(top, 0, bitmap.Height / 20);
            }
        }

        [Fact]
        public void AMeterThatStopsAnsweringLeavesTheAppRunningAndOffersConnect()
        {
            var data = PhoneScript.NewDataDir();
            var silent = Path.Combine(data, "silent.json");
            // Drops the file's opening brace and puts a new one before the extra field, so the
            // meter stops answering after its first poll.
            File.WriteAllText(silent, "{\"stopAnsweringAfterPolls\": 1," + File.ReadAllText(Meter("meter-ppmv.json")).TrimStart().Substring(1));

            var output = PhoneScript.Run(data, ToTheMeter + "wait 8", "--meter", silent);

            // The app must not report having stopped anywhere in the whole output.
            Assert.DoesNotContain("has stopped", output);
            Assert.Contains("[Button] Connect", PhoneScript.After(output, "wait 8"));
        }
    }
}
