using DalroNia.Models;
using Xunit;

namespace DalroNia.Tests
{
    // Expected values from published humidity tables (saturation over ice, 1 atm), not from the code.
    public class CalculationsTests
    {
        [Fact]
        public void PressureDewpointOfMinus40At7BargIsAboutMinus57Atmospheric()
        {
            var result = Calculations.GetAtmosphericDewPointFromLinePressure(-40, false, 801325);

            Assert.InRange(result.DewPointAtAtmospheric, -58.0, -56.0);
        }

        [Fact]
        public void AtmosphericDewpointOfMinus40IsAbout127PpmV()
        {
            var result = Calculations.GetPressureDewPointFromAtmosphericValue(-40, false);

            Assert.InRange(result.VapourPressure, 12.6, 13.1);
            Assert.InRange(result.PpmVolume, 125, 129);
        }
    }
}
