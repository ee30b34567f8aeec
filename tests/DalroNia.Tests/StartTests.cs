/*
 * Checks start-up routing across two runs on the same data directory: the first run shows the
 * registration form and Skip leads to the menu page. The second run must not show the form again
 * and can go straight to a calculation page from the flyout menu.
 */
using Xunit;

namespace DalroNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunOpensRegisterThenSkipOpensMenuAndTheNextStartGoesStraightToTheMenu()
        {
            var data = PhoneScript.NewDataDir();

            var first = PhoneScript.Run(data, "tap Skip");
            Assert.Contains("[Entry First Name]", first);
            Assert.Contains("[Label] Version 1.0", PhoneScript.After(first, "tap Skip"));

            var second = PhoneScript.Run(data, "tap Calculations\ntap Pressure-Dependent");
            Assert.DoesNotContain("[Entry First Name]", second);
            var page = PhoneScript.After(second, "tap Pressure-Dependent");
            Assert.Contains("[Page] Pressure-Dependent Dew/Frost point", page);
            Assert.Contains("[Flyout] Menu", page);
        }
    }
}
