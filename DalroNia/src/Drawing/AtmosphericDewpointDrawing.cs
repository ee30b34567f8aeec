/*
 * Draws a process line on a SkiaSharp canvas with a pressure branch above it, a dewpoint outlet
 * beside that, and a regulator branch below it that leads to an atmospheric gauge, then shows
 * entered and calculated readings in its labels. OnPaint derives every size from the canvas and
 * stores it in fields before calling base.OnPaint, and CreateDrawables reads those fields to place
 * each shape, so the sizes must be set first. Tapping the pressure or dewpoint button raises
 * OnRequestValue with that button's Id. SetPressure, SetDewpoint and SetAtmosphericDewpoint write
 * results into the controls, and Reset restores the placeholder text. The Set methods use the
 * control fields without a check, so CreateDrawables must have run before them.
 */
using DalroNia.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using DalroNia.Services;
using Xamarin.Forms;

namespace DalroNia.Drawing
{
    public class AtmosphericDewpointDrawing : DrawingBase, IAtmosphericDewpointDrawing, IDrawing
    {
        private readonly IPreferencesService _preferencesService;

        /// <summary>
        /// Unit code for the atmospheric pressure label when the controls are created and on Reset;
        /// it must be a code that Collections.GetAtmosphericPressure accepts.
        /// </summary>
        public string DefaultPressureUnit { get; set; } = "barg";
        /// <summary>
        /// Unit code for the placeholder dewpoint text; it is used as a key of
        /// Collections.UnitCodeLookup at creation and on Reset.
        /// </summary>
        public string DefaultTemperatureUnit { get; set; } = "degc";

        /// <summary>
        /// Set only at the end of CreateDrawables; until then the control fields are null, which is
        /// why Reset returns early.
        /// </summary>
        private bool _initialised = false;

        /// <summary>
        /// Controls are kept as fields so that Reset and the Set methods can change their text and
        /// visibility after creation.
        /// </summary>
        private RoundedButton _pressureButton;
        private RoundedButton _dpButton;
        private RoundedLabel _atmosphericLabel;
        private RoundedLabel _dpLabel;
        /// <summary>
        /// Both concentration labels always receive the same ppm text: the first sits under the
        /// dewpoint label at the top, the second under the dewpoint button at the bottom.
        /// </summary>
        private RoundedLabel _concentrationLabel1;
        private RoundedLabel _concentrationLabel2;

        /// <summary>
        /// Panels behind the concentration labels; they are shown and hidden together with those
        /// labels.
        /// </summary>
        private SolidRectangle _concentrationBg1;
        private SolidRectangle _concentrationBg2;

        private SKImageInfo _info;

        /// <summary>
        /// Layout values are recomputed on every OnPaint; the positions used below are multiples of
        /// _gridSize or offsets from _centreY.
        /// </summary>
        private float _textSize;
        float _gridSize;
        float _centreY;
        float _pipeXRadius;
        float _pipeYRadius;
        float _drawingHeight;

        public AtmosphericDewpointDrawing(IPreferencesService preferencesService)
        {
            _preferencesService = preferencesService;
        }

        public override void OnValue(ValueResult result)
        {
            
        }

        /// <summary>
        /// Returns all readouts to their placeholders and hides the concentration labels and
        /// panels; the atmospheric label goes back to DefaultPressureUnit even if SetPressure had
        /// switched it to another unit.
        /// </summary>
        public override void Reset()
        {
            if (!_initialised)
            {
                return;
            }
            
            _dpButton.Text = "Enter Dewpoint";
            _pressureButton.Text = "Enter Pressure";
            _dpLabel.Text = "--- " + Collections.UnitCodeLookup[DefaultTemperatureUnit] + " Td";
            _concentrationLabel1.Text = "--- ppm(V)";
            _concentrationLabel2.Text = "--- ppm(V)";
            _concentrationLabel1.IsVisible = false;
            _concentrationLabel2.IsVisible = false;
            _concentrationBg1.IsVisible = false;
            _concentrationBg2.IsVisible = false;
            _atmosphericLabel.Text = Collections.GetAtmosphericPressure(DefaultPressureUnit);
        }

        /// <summary>
        /// Shows the entered dewpoint with one decimal, so -40 with units "degc" gives "-40.0"
        /// followed by that unit's lookup text; units must be a key of Collections.UnitCodeLookup.
        /// </summary>
        public void SetDewpoint(string units, double value)
        {
            _dpButton.Text = $"{value:0.0} {Collections.UnitCodeLookup[units]}";
        }

        /// <summary>
        /// Shows the entered pressure with two decimals, so 7 gives "7.00" and the unit text, and
        /// switches the atmospheric label to the same unit so both pressures read in one unit.
        /// </summary>
        public void SetPressure(string units, double value)
        {
            _pressureButton.Text = $"{value:0.00} {Collections.UnitCodeLookup[units]}";
            _atmosphericLabel.Text = Collections.GetAtmosphericPressure(units);
        }

        /// <summary>
        /// The dewpoint is rounded to one decimal away from zero, so -12.25 becomes -12.3, and the
        /// ppm value goes through FormatValue, so 1234.5 gives "1235" and 0.5 gives "0.50". Unlike
        /// SetDewpoint, the rounded dewpoint is printed without a format string, so -40 shows as
        /// "-40" rather than "-40.0". Showing the labels and panels here is what brings them back
        /// after Reset hid them.
        /// </summary>
        public void SetAtmosphericDewpoint(double ppmVolume, double dewPointAtAtmospheric, string dewpointScale)
        {
            var adInDp = Math.Round(dewPointAtAtmospheric, 1, MidpointRounding.AwayFromZero);
            var adInPpmv = ppmVolume.FormatValue("ppmv");

            _dpLabel.Text = $"{adInDp} {Collections.UnitCodeLookup[dewpointScale]} Td";
            _concentrationLabel1.Text = $"{adInPpmv} ppm(V)";
            _concentrationLabel2.Text = $"{adInPpmv} ppm(V)";
            _concentrationLabel1.IsVisible = true;
            _concentrationLabel2.IsVisible = true;
            _concentrationBg1.IsVisible = true;
            _concentrationBg2.IsVisible = true;
        }

        /// <summary>
        /// The grid is one twelfth of the shorter side, and OffsetX centres the square drawing
        /// horizontally using integer division. For a 1200 by 800 canvas: canvasSize 800, _gridSize
        /// 66.67, OffsetX 200, _centreY 333.33, pipe radii 22.22 and 66.67, text size 33.33.
        /// </summary>
        public override void OnPaint(SKPaintSurfaceEventArgs args)
        {
            _info = args.Info;
            _drawingHeight = _info.Height;
            var canvasSize = _info.Width > _info.Height ? _info.Height : _info.Width;
            OffsetX = _info.Width > _info.Height ? (_info.Width - _info.Height) / 2 : 0;
            // On a landscape or square canvas the height is 12 grid units, so _centreY lands 5
            // units down and the diagram runs from 1 unit (top of the dewpoint label) to 11 units
            // (bottom of the lower concentration label).
            _gridSize = canvasSize / 12f;
            _centreY = (_drawingHeight / 2) - _gridSize; // move the centre up by one layout unit to leave space below
            _pipeXRadius = _gridSize / 3f;
            // The pipe ellipse is three times taller than it is wide, so the pipe body is 2 grid
            // units tall.
            _pipeYRadius = _pipeXRadius * 3;
            _textSize = _gridSize / 2;
            
            // Called after the fields are set so that anything the base class draws or creates in
            // this pass sees the current sizes.
            base.OnPaint(args);
        }

        /// <summary>
        /// Builds every control from the current layout fields, and each control keeps the
        /// coordinates it was given here; _initialised is set last so Reset acts only once all
        /// control fields are assigned.
        /// </summary>
        protected override void CreateDrawables(SKPaintSurfaceEventArgs args)
        {
            CreateMainPipe();
            CreateTopPressureGauge();
            CreateTopTempGauge();
            CreateBottomValve();

            _initialised = true;
        }

        /// <summary>
        /// mainPipeStart advances through += inside argument lists; C# evaluates arguments left to
        /// right, so each rectangle's left edge takes the old value and its right edge the new one.
        /// With a grid of 50 the end ovals sit at 50 and 550, the flanges span 100 to 150 and 450
        /// to 500, and the pipe body spans 150 to 450, so the line runs from 1 to 11 grid units.
        /// </summary>
        private void CreateMainPipe()
        {
            SKColor pipeColor = new SKColor(120, 148, 64);
            // Flange ovals and rectangles are 1.5 times the pipe radii, so a flange is 3 grid
            // units tall against the 2 units of the pipe.
            float radiusScale = 1.5f;
            float endRadiusX = _pipeXRadius * radiusScale;
            float endRadiusY = _pipeYRadius * radiusScale;

            float mainPipeStart = 0;

            // left end
            CreateSolidOval(pipeColor, mainPipeStart += _gridSize, _centreY, _pipeXRadius, _pipeYRadius);
            CreateSolidRectangle(pipeColor, new SKRect(mainPipeStart, _centreY - _pipeYRadius, mainPipeStart += _gridSize, _centreY + _pipeYRadius));
            CreateSolidOval(SKColors.White, mainPipeStart, _centreY, endRadiusX, endRadiusY);
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, endRadiusX, endRadiusY);
            CreateSolidRectangle(pipeColor, new SKRect(mainPipeStart, _centreY - endRadiusY, mainPipeStart += _gridSize, _centreY + endRadiusY));
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, endRadiusX, endRadiusY);
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, _pipeXRadius, _pipeYRadius);

            // pipe
            CreateSolidRectangle(pipeColor, new SKRect(mainPipeStart, _centreY - _pipeYRadius, mainPipeStart += _gridSize * 6, _centreY + _pipeYRadius));

            // label
            AddDrawable((SKCanvas canvas) =>
            {
                // The lambda reads _gridSize and _centreY at draw time, so unlike the shapes
                // created here the text follows the latest OnPaint sizes; the paint is disposed
                // after each draw.
                using var paint = new SKPaint()
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.White,
                    TextSize = _gridSize / 2,
                    TextAlign = SKTextAlign.Center
                };
                // Centred at 5.5 grid units, the x of the pressure connector; a baseline a quarter
                // unit below the centre line roughly centres the half-unit text on the pipe.
                canvas.DrawText("PROCESS LINE", new SKPoint(_gridSize * 5.5f, _centreY + _gridSize / 4), paint);
            }, 1);

            // right end
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, endRadiusX, endRadiusY);
            CreateSolidRectangle(pipeColor, new SKRect(mainPipeStart, _centreY - endRadiusY, mainPipeStart += _gridSize, _centreY + endRadiusY));
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, endRadiusX, endRadiusY);
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, _pipeXRadius, _pipeYRadius);                
            CreateSolidRectangle(pipeColor, new SKRect(mainPipeStart, _centreY - _pipeYRadius, mainPipeStart += _gridSize, _centreY + _pipeYRadius));
            CreateSolidOval(pipeColor, mainPipeStart, _centreY, _pipeXRadius, _pipeYRadius);
        }

        private void CreateTopPressureGauge()
        {
            // pressure section        
            float topTop = _centreY - (_pipeYRadius + _gridSize * 1.75f);

            // connector
            CreatePipeFlange(_gridSize, new SKPoint(_gridSize * 5.5f, _centreY - _pipeYRadius - (_gridSize * 0.125f)));

            // add connecting pipe
            CreatePipe(new SKPoint(_gridSize * 5.5f, _centreY - _pipeYRadius),
            new SKPoint(_gridSize * 5.5f, _centreY - _pipeYRadius - _gridSize), _gridSize / 8);

            // The button spans 0.5 to 6.25 grid units and is 1.5 units tall, centred on topTop,
            // which is 1.75 units above the pipe top. The pressure icon takes its right-hand
            // 1.5-unit square, centred on the connector at 5.5 units, so the text is left aligned
            // with padding to keep it to the left of the icon.
            _pressureButton = new RoundedButton(this)
            {
                Id = "pressureButton",
                LayoutBounds = new SKRect(_gridSize * 0.5f, topTop - _gridSize * 0.75f, _gridSize * 6.25f, topTop + _gridSize * 0.75f),
                Text = "Enter Pressure",
                TextSize = _textSize,
                TextAlign = SKTextAlign.Left,
                Padding = new Thickness(_gridSize/2, 0)
            };
            // Each tap raises a pressure request carrying this button's Id.
            _pressureButton.Tapped += _pressureButton_Tapped;

            AddDrawable(_pressureButton);

            // add Pressure Icon
            AddDrawable(new Image(this)
            {
                LayoutBounds = new SKRect(_gridSize * 4.75f, topTop - _gridSize * 0.75f, _gridSize * 6.25f, topTop + _gridSize * 0.75f),
                Filename = "pressure_high.png"
            });
                        
            CreateHInstrumentFlange(_gridSize, new SKPoint(_gridSize * 5.5f, _centreY - _pipeYRadius - _gridSize * 1.0625f));
        }

        /// <summary>
        /// Forwards the tap through OnRequestValue; the Id tells the receiver which control asked,
        /// and RequestType.Pressure states the kind of value wanted.
        /// </summary>
        private void _pressureButton_Tapped(object sender, EventArgs e)
        {
            OnRequestValue(new RequestValueArgs()
            {
                Id = _pressureButton.Id,
                RequestType = RequestType.Pressure
            });
        }

        /// <summary>
        /// Runs a connector at 7 grid units up to 3.25 units above the centre line, then an elbow
        /// right to 7.5 units where the dewpoint readout starts; the readout runs to rightX at 11.5
        /// units.
        /// </summary>
        private void CreateTopTempGauge()
        {
            // Dewpoint section
            var rightX = _gridSize * 11.5f;

            // connector
            CreatePipeFlange(_gridSize, new SKPoint(_gridSize * 7, _centreY - _pipeYRadius - (_gridSize * 0.125f)));

            CreatePipe(new SKPoint(_gridSize * 7, _centreY - _pipeYRadius),
                        new SKPoint(_gridSize * 7, _centreY - _gridSize * 3.25f), _gridSize / 8);

            CreatePipe(new SKPoint(_gridSize * 7, _centreY - _gridSize * 3.25f),
                        new SKPoint(_gridSize * 7.5f, _centreY - _gridSize * 3.25f), _gridSize / 8);

            // Hidden panel from the elbow line down one unit, shown with the concentration label
            // by SetAtmosphericDewpoint.
            _concentrationBg1 = new SolidRectangle(this)
            {
                BackgroundColor = SKColor.Parse("#D8E4E0"),
                LayoutBounds = new SKRect(_gridSize * 7.5f, _centreY - _gridSize * 3.25f, rightX, _centreY - _gridSize * 2.25f), 
                IsVisible = false,
            };

            AddDrawable(_concentrationBg1);

            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 7.5f, _centreY - _gridSize * 3.25f));
            
            // The dewpoint label spans 4 to 2.5 units above the centre line, with ZIndex 3.
            _dpLabel = new RoundedLabel(this)
            {
                Id = "dpLabel",
                LayoutBounds = new SKRect(_gridSize * 7.5f, _centreY - _gridSize * 4, rightX, _centreY - _gridSize * 2.5f),
                Text = "--- " + Collections.UnitCodeLookup[DefaultTemperatureUnit] + " Td",
                TextSize = _textSize,
                BackgroundColor = SKColor.Parse("#bcc4b9"),
                ZIndex = 3
            };

            AddDrawable(_dpLabel);

            // This label spans 3.125 to 1.625 units above the centre, so its top 0.625 units lie
            // under the dewpoint label, which has the higher ZIndex; the half-unit top padding
            // pushes its text into the part that stays visible.
            _concentrationLabel1 = new RoundedLabel(this)
            {
                Id = "concentrationLabel1",
                LayoutBounds = new SKRect(_gridSize * 7.5f, _centreY - _gridSize * 3.125f, rightX, _centreY - _gridSize * 1.625f),
                Text = "--- ppm(V)",
                TextSize = _textSize,
                ZIndex = 2,
                Padding = new Thickness(0, _gridSize / 2, 0,0),
                IsVisible = false
            };

            AddDrawable(_concentrationLabel1);
        }

        /// <summary>
        /// valveCenterY is 1.5 grid units below the pipe bottom; the regulator image is a 1.5-unit
        /// square centred on it at 4 units, linked by a short pipe from 4.75 to 5.5 units to the
        /// low-pressure gauge.
        /// </summary>
        private void CreateBottomValve()
        {
            float valveCenterY = _centreY + _pipeYRadius + _gridSize * 1.5f;

            // valve section bottom
            // connector
            CreatePipeFlange(_gridSize, new SKPoint(_gridSize * 4, _centreY + _pipeYRadius));

            // add connecting pipe
            CreatePipe(new SKPoint(_gridSize * 4, _centreY + (_pipeYRadius) + (_gridSize * 0.125f)),
            new SKPoint(_gridSize * 4, _centreY + (_pipeYRadius) + _gridSize * 0.75f), _gridSize / 8);

            // add instrument flange
            CreateHInstrumentFlange(_gridSize, new SKPoint(_gridSize * 4, _centreY + (_pipeYRadius) + (_gridSize * 0.5625f)));

            // add regulator
            AddDrawable(new Image(this)
            {
                LayoutBounds = new SKRect(_gridSize * 3.25f, valveCenterY - _gridSize * 0.75f, _gridSize * 4.75f, valveCenterY + _gridSize * 0.75f),
                Filename = "pressure_regulator.png"
            });
            
            // add instrument flange            
            CreateHInstrumentFlange(_gridSize, new SKPoint(_gridSize * 4, _centreY + (_pipeYRadius) + (_gridSize * 2.1875f)));                        

            // add instrument flange & live wire                        
            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 4.875f, valveCenterY));
            CreatePipe(new SKPoint(_gridSize * 4.75f, valveCenterY), new SKPoint(_gridSize * 5.5f, valveCenterY), _gridSize / 8);
            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 5.5625f, valveCenterY));

            // add atmospheric label
            _atmosphericLabel = new RoundedLabel(this)
            {
                Id = "atmosphericLabel",
                LayoutBounds = new SKRect(_gridSize * 5.5f, valveCenterY - _gridSize * 0.75f, _gridSize * 11f, valveCenterY + _gridSize * 0.75f),
                Text = Collections.GetAtmosphericPressure(DefaultPressureUnit),
                TextSize = _textSize,
                TextAlign = SKTextAlign.Right,
                Padding = new Thickness(_gridSize / 2, 0),
            };

            // The atmospheric label spans 5.5 to 11 units and right-aligns its text, so the gauge
            // icon over 5.5 to 7 units at its left end does not cover it.
            AddDrawable(_atmosphericLabel);

            // add Pressure Icon
            var gageBounds = new SKRect(_gridSize * 5.5f, valveCenterY - _gridSize * 0.75f, _gridSize * 7, valveCenterY + _gridSize * 0.75f);

            // An oval with the icon's bounds at ZIndex 2, under the image at ZIndex 3, gives the
            // gauge picture a disc behind it.
            AddDrawable(new SolidOval(this)
            {
                LayoutBounds = gageBounds,
                ZIndex = 2
            });

            AddDrawable(new Image(this)
            {
                LayoutBounds = gageBounds,
                Filename = "pressure_low.png",
                ZIndex = 3
            });

            // add connecting pipe to dewpoint
            CreatePipe(new SKPoint(_gridSize * 4, valveCenterY + _gridSize * 0.75f), 
                new SKPoint(_gridSize * 4, valveCenterY + _gridSize * 1.75f),
                _gridSize / 8);

            // The elbow ends at 6.5 units, the left edge of the dewpoint button and its panel.
            CreatePipe(new SKPoint(_gridSize * 4, valveCenterY + _gridSize * 1.75f),
                new SKPoint(_gridSize * 6.5f, valveCenterY + _gridSize * 1.75f),
                _gridSize / 8);

            CreateVInstrumentFlange(_gridSize, new SKPoint(_gridSize * 6.5625f, valveCenterY + _gridSize * 1.75f));

            // Hidden panel from the pipe line down one unit, toggled together with the lower
            // concentration label.
            _concentrationBg2 = new SolidRectangle(this)
            {
                BackgroundColor = SKColor.Parse("#D8E4E0"),
                LayoutBounds = new SKRect(_gridSize * 6.5f, valveCenterY + _gridSize * 1.75f, _gridSize * 11f, valveCenterY + _gridSize * 2.75f), // bottom of pipe to bottom end of visible label
                IsVisible = false
            };

            AddDrawable(_concentrationBg2);
                       
            // The button spans 1 to 2.5 units below valveCenterY at ZIndex 3. The lower
            // concentration label spans 2 to 3.5 units at ZIndex 2, so it overlaps the button's
            // lower half unit, and its half-unit top padding puts its text below that overlap, as
            // at the top.
            _dpButton = new RoundedButton(this)
            {
                Id = "dpButton",
                LayoutBounds = new SKRect(_gridSize * 6.5f, valveCenterY + _gridSize, _gridSize * 11f, valveCenterY + _gridSize * 2.5f),
                Text = "Enter Dewpoint",
                TextSize = _textSize,
                ZIndex = 3
            };
            _dpButton.Tapped += _dpButton_Tapped;

            AddDrawable(_dpButton);

            _concentrationLabel2 = new RoundedLabel(this)
            {
                Id = "concentrationLabel2",
                LayoutBounds = new SKRect(_gridSize * 6.5f, valveCenterY + _gridSize * 2, _gridSize * 11f, valveCenterY + _gridSize * 3.5f), // bottom of pipe to bottom end of visible label
                Text = "--- ppm(V)",
                TextSize = _textSize,
                Padding = new Thickness(0, _gridSize / 2, 0, 0),
                ZIndex = 2,
                IsVisible = false
            };

            AddDrawable(_concentrationLabel2);
        }

        /// <summary>
        /// Requests the dewpoint under RequestType.Temperature, with this button's Id identifying
        /// the source.
        /// </summary>
        private void _dpButton_Tapped(object sender, EventArgs e)
        {
            OnRequestValue(new RequestValueArgs()
            {
                Id = _dpButton.Id,
                RequestType = RequestType.Temperature
            });
        }
    }
}
