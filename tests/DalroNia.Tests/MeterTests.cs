using System;
using System.IO;
using Xunit;

namespace DalroNia.Tests
{
    public class MeterTests
    {
        private const string ToTheMeter = "tap Skip\ntap Instrument\ntap Connect\ntap Yes\ntap Allow\ntap 0117\ntap Connect\n";

        private static string Meter(string name) => Path.Combine(AppContext.BaseDirectory, name);

        [Fact]
        public void ConnectShowsLiveReadingsTheBannerLeadsBackToThemAndDisconnectLeavesConnect()
        {
            var output = PhoneScript.Run(PhoneScript.NewDataDir(),
                ToTheMeter + "wait 2\ntap Menu\ntap Settings\ntap device_toolbar_icon.png\ntap ppm(V)\nwait 2.5\ntap Disconnect\nwait 3",
                "--meter", Meter("meter-ppmv.json"), "--meter", Meter("meter-dewpoint.json"));

            var reading = PhoneScript.After(output, "wait 2\n");
            Assert.Contains("[Page] 0117", reading);
            Assert.Contains("[Label] ppm(V)", reading);
            Assert.Contains("[Label] -24.1 °C", reading);
            Assert.Contains("[Label] Battery (64%)", PhoneScript.After(output, "tap device_toolbar_icon.png"));
            var back = PhoneScript.After(output, "wait 2.5");
            Assert.Contains("[Page] 0117", back);
            Assert.Contains("[Label] -24.1 °C", back);
            var disconnected = PhoneScript.After(output, "wait 3");
            Assert.Contains("[Button] Connect", disconnected);
            Assert.DoesNotContain("[Button] Disconnect", disconnected);
        }

        [Fact]
        public void AMeterThatStopsAnsweringLeavesTheAppRunningAndOffersConnect()
        {
            var data = PhoneScript.NewDataDir();
            var silent = Path.Combine(data, "silent.json");
            File.WriteAllText(silent, "{\"stopAnsweringAfterPolls\": 1," + File.ReadAllText(Meter("meter-ppmv.json")).TrimStart().Substring(1));

            var output = PhoneScript.Run(data, ToTheMeter + "wait 8", "--meter", silent);

            Assert.DoesNotContain("has stopped", output);
            Assert.Contains("[Button] Connect", PhoneScript.After(output, "wait 8"));
        }
    }
}
