/*
 * Lays out a SkiaSharp diagram of a process line with a pressure gauge branch above, a dewpoint
 * instrument and a regulator branch below, and shows entered and computed readings in its buttons
 * and labels. OnPaint derives a twelve-cell grid from the smaller canvas side and stores layout
 * metrics; CreateDrawables then builds every control from those metrics and sets _initialised.
 * Taps on the pressure or dewpoint button raise value requests tagged with the button Id, and
 * SetPressure, SetDewpoint and SetPressureDewpoint rewrite texts and reveal the concentration
 * panels. Reset puts the placeholders back, and the Set methods need the controls already built.
 */
using System;
using DalroNia.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

using static DalroNia.Models.Collections;
using static DalroNia.Models.Conversions;

namespace DalroNia.Drawing
{
    public class PressureDewpointDrawing : DrawingBase, IPressureDewpointDrawing
    {
        private readonly IPreferencesService _preferencesService;

        /// <summary>
        /// Unit codes used for the placeholder labels and by Reset; each must be a key of
        /// UnitCodeLookup and is also passed to GetAtmosphericPressure.
        /// </summary>
        public string DefaultPressureUnit { get; set; } = "barg";
        public string DefaultTemperatureUnit { get; set; } = "degc";

        /// <summary>
        /// Set at the end of CreateDrawables; Reset checks it because the control fields stay null
        /// until then.
        /// </summary>
        private bool _initialised = false;

        private RoundedButton _pressureButton;

        private RoundedButton _dpButton;

        /// <summary>
        /// The two concentration labels always receive the same text: one sits beside the dewpoint
        /// button, the other under the dewpoint-at-pressure label.
        /// </summary>
        private RoundedLabel _atmosphericLabel;
        private RoundedLabel _dpLabel;
        private RoundedLabel _concentrationLabel1;
        private RoundedLabel _concentrationLabel2;

        /// <summary>
        /// Tinted panels behind the concentration labels, hidden until SetPressureDewpoint reveals
        /// them together with the labels.
        /// </summary>
        private SolidRectangle _concentrationBg1;
        private SolidRectangle _concentrationBg2;

        private SKImageInfo _info;


        /// <summary>
        /// Layout metrics recomputed on each OnPaint and read by the Create methods, which place
        /// everything in multiples of _gridSize.
        /// </summary>
        private float _textSize;
        private float _gridSize;
        private float _centreY;
        private float _centreX;
        private float _pipeXRadius;
        private float _pipeYRadius;
        private float _drawingHeight;
        private float _drawingWidth;

        public PressureDewpointDrawing(IPreferencesService preferencesService)
        {
            _preferencesService = preferencesService;
        }

        public override void OnValue(ValueResult result)
        {
        }

        public override void Reset()
        {
            // Returns early before the first CreateDrawables, since every control field
            // dereferenced below is still null.
            if (!_initialised)
            {
                return;
            }

            _dpButton.Text = $"Enter Dewpoint";
            _pressureButton.Text = $"Enter Pressure";
            _dpLabel.Text = $"--- {UnitCodeLookup[DefaultTemperatureUnit]} Td";
            _concentrationLabel1.Text = $"--- ppm(V)";
            _concentrationLabel2.Text = $"--- ppm(V)";

            _concentrationLabel1.IsVisible = false;
            _concentrationLabel2.IsVisible = false;

            _concentrationBg1.IsVisible = false;
            _concentrationBg2.IsVisible = false;

            _atmosphericLabel.Text = GetAtmosphericPressure(DefaultPressureUnit);
        }

        public void SetDewpoint(string units, double value)
        {
            // One decimal place, so value -40 with a Celsius key shows -40.0 followed by the
            // symbol that UnitCodeLookup gives for units.
            _dpButton.Text = $"{value:0.0} {UnitCodeLookup[units]}";
        }

        public void SetPressure(string units, double value)
        {
            // Two decimals, so 7 shows 7.00; the atmospheric reading is refreshed in the same unit
            // so both pressures match.
            _pressureButton.Text = $"{value:0.00} {UnitCodeLookup[units]}";
            _atmosphericLabel.Text = GetAtmosphericPressure(units);

        }

        public void SetPressureDewpoint(double ppmVolume, double dewpointAtPressure, string dewpointScale)
        {
            // Rounds half away from zero, so -40.25 becomes -40.3 rather than -40.2; unlike
            // SetDewpoint the result is printed with default formatting, so 5.0 shows as 5.
            var roundedDewpoint = Math.Round(dewpointAtPressure, 1, MidpointRounding.AwayFromZero);
            var concentrationString = ppmVolume.FormatValue("ppmv");

            _dpLabel.Text = $"{roundedDewpoint} {UnitCodeLookup[dewpointScale]} Td";
            _concentrationLabel1.Text = $"{concentrationString} ppm(V)";
            _concentrationLabel2.Text = $"{concentrationString} ppm(V)";
            // Labels and panels are revealed together; Reset hides all four again.
            _concentrationLabel1.IsVisible = true;
            _concentrationLabel2.IsVisible = true;
            _concentrationBg1.IsVisible = true;
            _concentrationBg2.IsVisible = true;
        }

        #region Create drawing

        public override void OnPaint(SKPaintSurfaceEventArgs args)
        {
            _info = args.Info;

            _drawingHeight = _info.Height;
            _drawingWidth = _info.Width;

            // The smaller side sets the scale so the diagram fits, and a landscape canvas is
            // centred by half its excess width: 1200x600 gives min 600, OffsetX 300 and a grid of
            // 50.
            var min = _info.Width > _info.Height ? _info.Height : _info.Width;
            OffsetX = _info.Width > _info.Height ? (_info.Width - _info.Height) / 2 : 0;

            _gridSize = min / 12f;

            // The centre sits one cell up and left of the canvas middle, so a 600x600 canvas with
            // grid 50 gives _centreY 250.
            _centreY = _drawingHeight / 2 - _gridSize;
            _centreX = _drawingWidth / 2 - _gridSize;

            // With grid 50 the pipe ellipses have radii 16.67 by 50, and text is 25 tall.
            _pipeXRadius = _gridSize / 3f;
            _pipeYRadius = _pipeXRadius * 3;
            _textSize = _gridSize * 0.5f;

            // Metrics are stored before base.OnPaint so anything it builds or draws reads the
            // current canvas size.
            base.OnPaint(args);
        }

        protected override void CreateDrawables(SKPaintSurfaceEventArgs args)
        {
            // Pipe first, then the branches attached to it; _initialised is set only after every
            // control field has been assigned.
            CreateMainPipe();
            CreateTopPressureGauge();
            CreateTopTempGauge();
            CreateBottomValve();

            _initialised = true;
        }

        private void CreateMainPipe()
        {
            var pipeColor = new SKColor(120, 148, 64);
            // Collars are 1.5 times the pipe radii, 25 by 75 with grid 50.
            var radiusScale = 1.5f;

            var endRadiusX = _pipeXRadius * radiusScale;
            var endRadiusY = _pipeYRadius * radiusScale;

            // x walks left to right; each x += inside an argument runs after the left edge is
            // read, so pieces abut: pipe from 1 to 2 cells, a collar to 3, a run to 9, a collar to
            // 10, pipe to 11.
            var x = 0f;

            CreateSolidOval(pipeColor, x += _gridSize, _centreY, _pipeXRadius, _pipeYRadius);
            CreateSolidRectangle(pipeColor, new SKRect(x, _centreY - _pipeYRadius, x += _gridSize, _centreY + _pipeYRadius));
            CreateSolidOval(SKColors.White, x, _centreY, endRadiusX, endRadiusY);
            CreateSolidOval(pipeColor, x, _centreY, endRadiusX, endRadiusY);
            CreateSolidRectangle(pipeColor, new SKRect(x, _centreY - endRadiusY, x += _gridSize, _centreY + endRadiusY));
            CreateSolidOval(pipeColor, x, _centreY, endRadiusX, endRadiusY);
            CreateSolidOval(pipeColor, x, _centreY, _pipeXRadius, _pipeYRadius);
            CreateSolidRectangle(pipeColor, new SKRect(x, _centreY - _pipeYRadius, x += _gridSize * 6, _centreY + _pipeYRadius));
            AddDrawable((canvas) =>
            {
                using var paint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.White,
                    TextSize = _gridSize / 2,
                    TextAlign = SKTextAlign.Center
                };
                // Centred at 5.5 cells, the middle of the run from 3 to 9, and lowered a quarter
                // cell to sit on the pipe axis; the paint is created and disposed on each draw.
                canvas.DrawText("PROCESS LINE", new SKPoint(_gridSize * 5.5f, _centreY + _gridSize / 4f), paint);
            }, 1);
            CreateSolidOval(pipeColor, x, _centreY, endRadiusX, endRadiusY);
            CreateSolidRectangle(pipeColor, new SKRect(x, _centreY - endRadiusY, x += _gridSize, _centreY + endRadiusY));
            CreateSolidOval(pipeColor, x, _centreY, endRadiusX, endRadiusY);
            CreateSolidOval(pipeColor, x, _centreY, _pipeXRadius, _pipeYRadius);
            CreateSolidRectangle(pipeColor, new SKRect(x, _centreY - _pipeYRadius, x += _gridSize, _centreY + _pipeYRadius));
            CreateSolidOval(pipeColor, x, _centreY, _pipeXRadius, _pipeYRadius);
        }

        private void CreateTopPressureGauge()
        {
            // The row centre sits 1.75 cells above the pipe's top edge: with grid 50, _centreY 250
            // and y radius 50 that is 250 - (50 + 87.5) = 112.5.
            var rowCentreY = _centreY - (_pipeYRadius + (_gridSize * 1.75f));

            CreatePipeFlange(_gridSize, new SKPoint(_gridSize * 5.5f, _centreY - _pipeYRadius - (_gridSize * 0.125f)));
            // The stub ends one cell above the pipe, exactly at the button's lower edge (row
            // centre plus 0.75 cells).
            CreatePipe(new SKPoint(_gridSize * 5.5f, _centreY - _pipeYRadius), new SKPoint(_gridSize * 5.5f, _centreY - (_pipeYRadius + (_gridSize * 1f))), _gridSize / 8);

            // Pressure display
            _pressureButton = new RoundedButton(this)
            {
                Id = "pressureButton",
                LayoutBounds = new SKRect(_gridSize  * 0.5f, rowCentreY - (_gridSize * 0.75f), _gridSize * 6.25f, rowCentreY + (_gridSize * 0.75f)),
                Text = "Enter Pressure",
                TextSize = _textSize,
                TextAlign = SKTextAlign.Left,
                Padding = new Thickness(_gridSize/2, 0)
            };
            _pressureButton.Tapped += _pressureButton_Tapped;

            AddDrawable(_pressureButton);

            // The gauge icon fills the right 1.5 cells of the 5.75-cell button, centred on the
            // stub at 5.5 cells, so left-aligned text stays clear of it.
            AddDrawable(new Image(this)
            {
                LayoutBounds = new SKRect(_gridSize * 4.75f, rowCentreY - (_gridSize * 0.75f), _gridSize * 6.25f, rowCentreY + (_gridSize * 0.75f)),
                Filename = "pressure_high.png"
            });

            CreateHInstrumentFlange(_gridSize, new SKPoint(_gridSize * 5.5f, _centreY - (_pipeYRadius + (_gridSize * 1.0625f))));
        }

        private void _pressureButton_Tapped(object sender, EventArgs e)
        {
            // Raises a pressure request tagged with the button Id.
            OnRequestValue(new RequestValueArgs {Id = _pressureButton.Id, RequestType = RequestType.Pressure});
        }

        private void CreateTopTempGauge()
        {
            CreatePipeFlange(_gridSize, new SKPoint(_gridSize * 7f, _centreY - _pipeYRadius - (_gridSize * 0.125f)));
            // The stub rises from the pipe at 7 cells to 3.25 cells above centre, then turns right
            // half a cell to the dewpoint column at 7.5 cells.
            CreatePipe(new SKPoint(_gridSize * 7f, _centreY - _pipeYRadius), new SKPoint(_gridSize * 7f, _centreY - (_gridSize * 3.25f)), _gridSize / 8);
            CreatePipe(new SKPoint(_gridSize * 7f, _centreY - (_gridSize * 3.25f)), new SKPoint(_gridSize * 7.5f, _centreY - (_gridSize * 3.25f)), _gridSize / 8);
            // The panel spans 3.25 to 2.25 cells above centre, behind the lower part of the
            // dewpoint button and the concentration label.
            _concentrationBg2 = new SolidRectangle(this)
            {
                BackgroundColor = SKColor.Parse("#D8E4E0"),
                LayoutBounds = new SKRect(_gridSize * 7.5f, _centreY - (_gridSize * 3.25f), _gridSize * 11.5f, _centreY - 2.25f * _gridSize),
                IsVisible = false
            };
            AddDrawable(_concentrationBg2);

            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 7.5f, _centreY - (_gridSize * 3.25f)));

            _dpButton = new RoundedButton(this)
            {
                Id = "dpButton",
                LayoutBounds = new SKRect(_gridSize * 7.5f, _centreY - (_gridSize * 4f), _gridSize * 11.5f, _centreY - (_gridSize * 2.5f)),
                Text = "Enter Dewpoint",
                TextSize = _textSize,
                ZIndex = 3,
            };
            _dpButton.Tapped += _dpButton_Tapped;

            AddDrawable(_dpButton);

            // It overlaps the dewpoint button from 3.125 to 2.5 cells above centre and differs in
            // ZIndex; the half-cell top padding moves its text below that overlap.
            _concentrationLabel2 = new RoundedLabel(this)
            {
                Id = "concentrationLabel2",
                LayoutBounds = new SKRect(_gridSize * 7.5f, _centreY - 3.125f * _gridSize, _gridSize * 11.5f, _centreY - 1.625f * _gridSize),
                Text = $"--- ppm(V)",
                TextSize = _textSize,
                ZIndex = 2,
                Padding = new Thickness(0, _gridSize/2, 0, 0),
                IsVisible = false
            };
            AddDrawable(_concentrationLabel2);
        }

        private void CreateBottomValve()
        {
            // The row centre sits 1.5 cells below the pipe's lower edge: with grid 50 and _centreY
            // 250 that is 250 + 50 + 75 = 375.
            var rowCentreY = _centreY + (_pipeYRadius + (_gridSize * 1.5f));

            // A stub at 4 cells drops from the pipe to the regulator icon, which spans 0.75 cells
            // either side of the row centre, with flanges near its upper and lower edges.
            CreatePipeFlange(_gridSize, new SKPoint(_gridSize * 4f, _centreY + _pipeYRadius));
            CreatePipe(new SKPoint(_gridSize * 4f, _centreY + _pipeYRadius + (_gridSize * 0.125f)), new SKPoint(_gridSize * 4f, _centreY + _pipeYRadius + (_gridSize * 0.75f)), _gridSize / 8);
            CreateHInstrumentFlange(_gridSize, new SKPoint(_gridSize * 4f, _centreY + _pipeYRadius + (_gridSize * 0.5625f)));
            AddDrawable(new Image(this)
                {
                    LayoutBounds = new SKRect(_gridSize * 3.25f, rowCentreY - (_gridSize * 0.75f), _gridSize * 4.75f, rowCentreY + (_gridSize * 0.75f)),
                    Filename = "pressure_regulator.png"
            });
            CreateHInstrumentFlange(_gridSize, new SKPoint(_gridSize * 4f, _centreY + _pipeYRadius + (_gridSize * 2.1875f)));

            // A short run joins the regulator's right edge at 4.75 cells to the atmospheric label
            // at 5.5 cells.
            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 4.875f, rowCentreY));
            CreatePipe(new SKPoint(_gridSize * 4.75f, rowCentreY), new SKPoint(_gridSize * 5.5f, rowCentreY), _gridSize / 8);
            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 5.5625f, rowCentreY));

            // Atmospheric display
            _atmosphericLabel = new RoundedLabel(this)
            {
                Id = "atmosphericLabel",
                LayoutBounds = new SKRect(_gridSize * 5.5f, rowCentreY - (_gridSize * 0.75f), _gridSize * 11f, rowCentreY + (_gridSize * 0.75f)),
                Text = GetAtmosphericPressure(DefaultPressureUnit),
                TextSize = _textSize,
                TextAlign = SKTextAlign.Right,
                Padding = new Thickness(_gridSize/2, 0)
            };
            AddDrawable(_atmosphericLabel);

            var lbounds = new SKRect(_gridSize * 5.5f, rowCentreY - (_gridSize * 0.75f), _gridSize * 7.00f, rowCentreY + (_gridSize * 0.75f));

            // A white oval behind the icon, one ZIndex lower, gives it a background over the
            // label.
            AddDrawable(new SolidOval(this)
            {
                LayoutBounds = lbounds,
                ZIndex = 2
            });
            AddDrawable(new Image(this)
            {
                LayoutBounds = lbounds,
                Filename = "pressure_low.png",
                ZIndex = 3,
            });

            // The line leaves the regulator's lower edge, drops one cell, then runs right to 6.5
            // cells where the result column starts.
            CreatePipe(new SKPoint(_gridSize * 4f, rowCentreY + (_gridSize * 0.75f)), new SKPoint(_gridSize * 4f, rowCentreY + (_gridSize * 1.75f)), _gridSize / 8);
            CreatePipe(new SKPoint(_gridSize * 4f, rowCentreY + (_gridSize * 1.75f)), new SKPoint(_gridSize * 6.5f, rowCentreY + (_gridSize * 1.75f)), _gridSize / 8);

            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 6.5625f, rowCentreY + _gridSize * 1.75f));

            // The panel spans 1.75 to 2.75 cells below the row centre, bridging the dewpoint label
            // (1 to 2.5) and the concentration label (2 to 3.5).
            _concentrationBg1 = new SolidRectangle(this)
            {
                BackgroundColor = SKColor.Parse("#D8E4E0"),
                LayoutBounds = new SKRect(_gridSize * 6.5f, rowCentreY + (_gridSize * 1.75f), _gridSize * 11f, rowCentreY + (_gridSize * 2.75f)),
                IsVisible = false
            };
            AddDrawable(_concentrationBg1);

            _dpLabel = new RoundedLabel(this)
            {
                Id = "dpLabel",
                LayoutBounds = new SKRect(_gridSize * 6.5f, rowCentreY + (_gridSize * 1f), _gridSize * 11f, rowCentreY + (_gridSize * 2.5f)),
                Text = $"--- {UnitCodeLookup[DefaultTemperatureUnit]} Td",
                TextSize = _textSize,
                BackgroundColor = SKColor.Parse("#bcc4b9"),
                ZIndex = 3
            };
            AddDrawable(_dpLabel);

            // It overlaps the dewpoint label from 2 to 2.5 cells and has a lower ZIndex; its
            // half-cell top padding puts the concentration text below the dewpoint label.
            _concentrationLabel1 = new RoundedLabel(this)
            {
                Id = "concentrationLabel1",
                LayoutBounds = new SKRect(_gridSize * 6.5f, rowCentreY + (_gridSize * 2f), _gridSize * 11f, rowCentreY + (_gridSize * 3.5f)),
                Text = $"--- ppm(V)",
                TextSize = _textSize,
                Padding = new Thickness(0, _gridSize/2, 0, 0),            
                ZIndex = 2,
                IsVisible = false
            };
            AddDrawable(_concentrationLabel1);
        }

        private void _dpButton_Tapped(object sender, EventArgs e)
        {
            // A dewpoint entry is requested with the Temperature request type, tagged with the
            // button Id.
            OnRequestValue(new RequestValueArgs {Id = _dpButton.Id, RequestType = RequestType.Temperature});
        }

        #endregion
    }
}
