/*
 * Runs the phone app in its own process on command scripts and checks the screens printed after
 * chosen commands: menu navigation, the exit prompt, saved units and input checking. Each run gets
 * a new data directory, except where a test reuses one to see preferences kept between starts.
 */
using Xunit;

namespace DalroNia.Tests
{
    public class MenusTests
    {
        [Fact]
        public void BothMenusReachThePagesTheSideMenuClosesAndBackReturnsToTheMenu()
        {
            // Tapping back.png with the side menu open closes the menu and stays on Contact.
            var output = PhoneScript.Run(PhoneScript.NewDataDir(),
                "tap Skip\ntap Contact\ntap Menu\ntap back.png\ntap Menu\ntap Settings\nback\n" +
                "tap Instrument\ntap Instrument data\ntap Menu\ntap Calculations\ntap Atmospheric");

            Assert.Contains("[Pin] Place pin", PhoneScript.After(output, "tap Contact"));
            Assert.Contains("[Page] Contact", PhoneScript.After(output, "tap back.png"));
            Assert.Contains("[Page] Settings", PhoneScript.After(output, "tap Settings"));
            // The search is for "> back", so the earlier "> tap back.png" does not match.
            var back = PhoneScript.After(output, "back");
            Assert.Contains("[Button] Exit", back);
            Assert.DoesNotContain("[Flyout]", back);
            Assert.Contains("[Page] Reports", PhoneScript.After(output, "tap Instrument data"));
            Assert.Contains("[Page] Atmospheric Pressure Dew/Frost Point", PhoneScript.After(output, "tap Atmospheric"));
        }

        [Fact]
        public void ExitAnsweredNoStaysAndYesClosesTheApp()
        {
            // The first Exit is refused, so the menu still shows its Exit button; the second is
            // accepted after returning from Contact.
            var output = PhoneScript.Run(PhoneScript.NewDataDir(), "tap Skip\ntap Exit\ntap No\ntap Contact\ntap Menu\ntap Exit\ntap Yes");

            Assert.Contains("[Button] Exit", PhoneScript.After(output, "tap No"));
            Assert.Contains("(the app has closed)", PhoneScript.After(output, "tap Yes"));
        }

        [Fact]
        public void SavedUnitsAreKeptAcrossStartsAndUsedByTheCalculatorWhileCancelDropsAChange()
        {
            // Both runs share this directory, so units saved in the first are read by the second,
            // whose script starts at the menu with no tap Skip.
            var data = PhoneScript.NewDataDir();
            var first = PhoneScript.Run(data,
                "tap Skip\ntap Settings\ntap Calculations\npick SelectedPressureUnit psig\npick SelectedTemperatureUnit °F\ntap OK\n" +
                "pick SelectedGas Argon\ntap Cancel");
            // Cancel discards the Argon pick, leaving Air shown.
            Assert.Contains("[Picker] Air", PhoneScript.After(first, "tap Cancel"));

            var second = PhoneScript.Run(data,
                "tap Calculations\ntap Pressure-Dependent\ntouch 300 180\ntap Cancel\ntap Menu\ntap Settings\ntap Calculations");
            // The popup opened by this touch already offers the saved psig unit.
            Assert.Contains("[Picker] psig", PhoneScript.After(second, "touch 300 180"));
            var settings = PhoneScript.After(second, "tap Calculations");
            Assert.Contains("[Picker] psig", settings);
            Assert.Contains("[Picker] °F", settings);
        }

        [Fact]
        public void AnAmbientTemperatureThatIsNotANumberIsMarkedOutOfRange()
        {
            var output = PhoneScript.Run(PhoneScript.NewDataDir(), "tap Skip\ntap Settings\ntap Calculations\ntype AmbientText abc");

            // A value that is not a number is flagged as out of range rather than rejected.
            Assert.Contains("OUT OF RANGE", PhoneScript.After(output, "type AmbientText"));
        }
    }
}
