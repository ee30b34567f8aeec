/*
 * Tests the calculator page view models in-process by filling each popup view model, executing its
 * Accept command and handing the GoBackAsync parameters it produced to the page's OnNavigatedTo. A
 * recording navigation service catches those parameters, and a drawing double keeps the last
 * ppm(V) and dew point the page computed. The constructor points the static PhoneSystem paths at a
 * fresh data directory before any view model is built. One test instead runs the whole phone
 * process through PhoneScript and reads the printed screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using DalroNia.Drawing;
using DalroNia.Services;
using DalroNia.ViewModels.Calcs;
using DalroNia.ViewModels.Popups;
using Prism.Events;
using Prism.Navigation;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xunit;

namespace DalroNia.Tests
{
    // The calculator pages as they join their popups: a popup's GoBackAsync parameters go to the page's
    // OnNavigatedTo. Expected values from published humidity tables (frost point -40 °C: 12.84 Pa,
    // 127 ppm(V) at 1 atm; -20 °C: 103.3 Pa, 1019 ppm(V)); 1 bar is 100000 Pa, a gauge reading adds 101325 Pa.
    public class CalculatorsTests
    {
        /// <summary>
        /// Shared by every popup and page in a test; it holds only the parameters of the latest
        /// GoBackAsync, which is why Accept clears it before each command.
        /// </summary>
        private readonly Navigation _navigation = new Navigation();
        private readonly PreferencesService _preferences = new PreferencesService();
        private readonly Drawing _drawing = new Drawing();

        /// <summary>
        /// PhoneSystem's paths are static, so each test's constructor replaces the directory set
        /// for the test before it.
        /// </summary>
        public CalculatorsTests()
        {
            PhoneSystem.DataDir = PhoneScript.NewDataDir();
            PhoneSystem.ManifestPath = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
        }

        /// <summary>
        /// Both cases use a -40 frost point at 7 barg; only the expected ppm(V) depends on the
        /// natural-gas preference.
        /// </summary>
        [Theory]
        [InlineData(false, 16.05)]
        [InlineData(true, 16.5)]
        public void PressureDewpointOfMinus40At7BargIsAboutMinus57Atmospheric(bool naturalGas, double ppmV)
        {
            _preferences.NaturalGas = naturalGas;
            var page = new PdaSchemaPageViewModel(_navigation, _preferences, new DeviceBannerService(), new EventAggregator(), new Upright()) { Drawing = _drawing };

            // The drawing is read after the second call, so the assertions check the result
            // computed once both the temperature and the pressure are known.
            page.OnNavigatedTo(Temperature("-40", DewpointType.Line));
            page.OnNavigatedTo(Pressure("7"));

            // 7 barg is 7 × 100000 + 101325 = 801325 Pa absolute, so 127 ppm(V) at one atmosphere
            // scales to 127 × 101325 / 801325 ≈ 16.06.
            Assert.InRange(_drawing.Dewpoint, -58.0, -56.0);
            Assert.InRange(_drawing.PpmV, ppmV - 0.1, ppmV + 0.1);
        }

        [Fact]
        public void AtmosphericDewpointOfMinus20At10BargIsAbout9AtPressureAnd1019PpmV()
        {
            var page = new AdpSchemaPageViewModel(_navigation, _preferences, new DeviceBannerService(), new EventAggregator(), new Upright()) { Drawing = _drawing };

            // At 10 barg (1101325 Pa absolute) the 103.3 Pa vapour pressure scales to about 1123
            // Pa, while the water-to-gas ratio stays near 1019 ppm(V).
            page.OnNavigatedTo(Temperature("-20", DewpointType.Atmospheric));
            page.OnNavigatedTo(Pressure("10"));

            Assert.InRange(_drawing.Dewpoint, 8.3, 9.5);
            Assert.InRange(_drawing.PpmV, 1000, 1040);
        }

        [Fact]
        public void MoistureEquivalentsOfAMinus40DewpointWithTheRhAtAnAmbientOf20()
        {
            // The script drives the real app: tap -/+ and typing 40 give the -40 frost point, and
            // after the swipe an ambient of 20 °C is entered for % RH.
            var output = PhoneScript.Run(PhoneScript.NewDataDir(),
                "tap Skip\ntap Calculations\ntap Moisture\ntouch 540 70\ntap -/+\ntype TemperatureText 40\ntap Calculate\n" +
                "swipe left\ntap % RH\ntype Text 20\ntap Calculate");

            // After takes the last tap Calculate, so this is the screen after the RH entry, which
            // must still list the earlier equivalents.
            var list = PhoneScript.After(output, "tap Calculate");
            Assert.Contains("[Item] 126.8 ppm (V)", list);
            Assert.Contains("[Item] 12.85 Pa Standard Vapour Pressure", list);
            // 12.85 Pa over a saturation pressure of about 2339 Pa at 20 °C is 0.55 %, shown as
            // 0.6.
            Assert.Contains("[Item] 0.6 % RH @ 20.0 °C", list);
        }

        [Fact]
        public void AnAmbientInFahrenheitIsReadAsFahrenheitAndKeepsTheGasChosenBefore()
        {
            // With the Fahrenheit preference, the ambient of 77 typed below is read as 77 °F (25
            // °C), not as 77 °C.
            _preferences.TemperatureUnit = "degf";
            var page = new McuSchemaPageViewModel(_navigation, _preferences, new DeviceBannerService(), new EventAggregator(), new Upright());
            // The page is painted once on an off-screen 1080 × 960 surface before any popup result
            // reaches it.
            var info = new SKImageInfo(1080, 960);
            using (var surface = SKSurface.Create(info))
                page.PaintCommand.Execute(new SKPaintSurfaceEventArgs(surface, info));

            var mcu = new McuPopupViewModel(_navigation);
            // The key and units parameters tell the page which result the accepted value fills,
            // and the assertions find each result by its UnitCode.
            mcu.OnNavigatedTo(new NavigationParameters { { "key", "ppmv" }, { "units", "ppmv" } });
            mcu.TemperatureText = "1000";
            page.OnNavigatedTo(Accept(mcu.AcceptCommand));
            var gas = new PpmWPopupViewModel(_navigation, _preferences);
            gas.OnNavigatedTo(new NavigationParameters { { "key", "ppmw" }, { "units", "ppmw" } });
            gas.SelectedGas = gas.Gases.First(g => g.Id == "hydrogen");
            // ppm(W) is 1000 ppm(V) × 18.02 / 2.016 ≈ 8936 for hydrogen, which the page shows as
            // 9000.
            page.OnNavigatedTo(Accept(gas.AcceptCommand));
            var ambient = new PercentRhPopupViewModel(_navigation, _preferences);
            ambient.OnNavigatedTo(new NavigationParameters { { "key", "%rh" }, { "units", "%rh" } });
            ambient.Text = "77";
            page.OnNavigatedTo(Accept(ambient.AcceptCommand));

            // 1000 ppm(V) is about 101 Pa; over roughly 3169 Pa saturation at 25 °C that gives 3.2
            // %. Hydrogen must still be the gas after the ambient is accepted.
            Assert.Equal("3.2 % RH @ 77.0 °F", page.Results.Single(r => r.UnitCode == "%rh").Text);
            Assert.Equal("9000 ppm (W) in Hydrogen", page.Results.Single(r => r.UnitCode == "ppmw").Text);
        }

        [Fact]
        public void TheGasPopupOffersTheFirstGasWhenTheSavedGasIsNotListed()
        {
            _preferences.Gas = "methane";
            var gas = new PpmWPopupViewModel(_navigation, _preferences);
            gas.OnNavigatedTo(new NavigationParameters { { "key", "ppmw" }, { "units", "ppmw" } });

            // The saved methane is not offered, so Accept returns the first listed gas, air.
            Assert.Equal("air", Accept(gas.AcceptCommand)["gas"]);
        }

        private INavigationParameters Temperature(string text, DewpointType type)
        {
            var popup = new TemperaturePopupViewModel(_navigation);
            // A null temp means no previous value; dewpointType tells the page which kind of dew
            // point the entered temperature is.
            popup.OnNavigatedTo(new NavigationParameters { { "key", "dpButton" }, { "temp", null }, { "scale", "degc" }, { "dewpointType", type } });
            popup.TemperatureText = text;
            return Accept(popup.AcceptCommand);
        }

        private INavigationParameters Pressure(string text)
        {
            var popup = new PressurePopupViewModel(_navigation);
            popup.OnNavigatedTo(new NavigationParameters { { "key", "pressureButton" }, { "pressure", null }, { "scale", "barg" } });
            popup.PressureText = text;
            return Accept(popup.AcceptCommand);
        }

        /// <summary>
        /// Clearing Back first makes a command that does not go back with parameters throw, instead
        /// of returning the previous popup's parameters.
        /// </summary>
        private INavigationParameters Accept(System.Windows.Input.ICommand accept)
        {
            _navigation.Back = null;
            accept.Execute(null);
            return _navigation.Back ?? throw new InvalidOperationException("the popup did not go back");
        }

        /// <summary>
        /// Every call succeeds at once; only GoBackAsync with parameters records anything.
        /// </summary>
        private sealed class Navigation : INavigationService
        {
            public INavigationParameters Back;
            public Task<INavigationResult> NavigateAsync(string name) => Done();
            public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => Done();
            public Task<INavigationResult> GoBackAsync() => Done();
            public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) { Back = parameters; return Done(); }
            private static Task<INavigationResult> Done() => Task.FromResult<INavigationResult>(new NavigationResult { Success = true });
        }

        private sealed class Upright : IOrientationService
        {
            public void Landscape() { }
            public void Portrait() { }
        }

        /// <summary>Keeps the result the page hands its drawing.</summary>
        private sealed class Drawing : IPressureDewpointDrawing, IAtmosphericDewpointDrawing
        {
            /// <summary>
            /// Both Set methods below write these same two fields, so one instance serves both page
            /// kinds and keeps only the latest result.
            /// </summary>
            public double PpmV, Dewpoint;
            public string DefaultPressureUnit { get; set; }
            public string DefaultTemperatureUnit { get; set; }
            public SKCanvasView CanvasView { get; set; }
            /// <summary>
            /// Handlers are dropped, so the event is never raised.
            /// </summary>
            public event EventHandler<RequestValueArgs> RequestValue { add { } remove { } }
            public void SetDewpoint(string scale, double value) { }
            public void SetPressure(string scale, double value) { }
            public void SetPressureDewpoint(double ppmVolume, double dewpoint, string scale) => (PpmV, Dewpoint) = (ppmVolume, dewpoint);
            public void SetAtmosphericDewpoint(double ppmVolume, double dewpoint, string scale) => (PpmV, Dewpoint) = (ppmVolume, dewpoint);
            public void OnValue(ValueResult result) { }
            public void OnTouch(SKTouchEventArgs args) { }
            public void OnPaint(SKPaintSurfaceEventArgs args) { }
            public void Reset() { }
            public void ResetDrawing() { }
        }
    }
}
