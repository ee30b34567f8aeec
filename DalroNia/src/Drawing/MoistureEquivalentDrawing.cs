/*
 * Draws concentric rings centred below the visible band, with tick marks at fixed angles, text
 * labels, and six unit buttons placed on the rings. CreateDrawables works out the layout from the
 * surface size, builds everything once, and sets the flag that Reset checks. Tapping a button
 * records it as the current button and raises RequestValue, using that button's id as the units.
 * SetResults then writes a formatted value into every button, disables them all, and colours red
 * the button whose id matches the given units. Reset restores the placeholder text, re-enables the
 * buttons and clears the current button.
 */
using System;
using DalroNia.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace DalroNia.Drawing
{
    public class MoistureEquivalentDrawing : DrawingBase, IMoistureEquivalentDrawing
    {
        /// <summary>
        /// Fill colour for the alternate rings and for the buttons that sit on those rings.
        /// </summary>
        private readonly SKColor _altColor = SKColor.Parse("#D8E4E0");
        /// <summary>
        /// Set only at the end of CreateDrawables. Until then the button fields are null.
        /// </summary>
        private bool _initialised = false;
        private RoundedButton _mgM3Button;
        private RoundedButton _lbMmscfButton;
        private RoundedButton _svpPaButton;
        private RoundedButton _ppmVButton;
        private RoundedButton _dpFButton;
        private RoundedButton _dpCButton;
        /// <summary>
        /// The last tapped button. Reset clears it.
        /// </summary>
        private RoundedButton _currentButton;

        private SKImageInfo _info;
        private float _textSize;
        private float _gridSize;
        private float _centreX;
        private float _centreY;
        private float _drawingHeight;

        public override void OnValue(ValueResult result)
        {
        }

        public override void Reset()
        {
            // Returns early before the first build, because the buttons it updates do not exist
            // yet.
            if (!_initialised)
            {
                return;
            }

            _dpCButton.Text = $"? °C DP";
            _dpFButton.Text = $"? °F DP";
            _ppmVButton.Text = $"? ppm(V)";
            _svpPaButton.Text = $"? SVP Pa";
            _lbMmscfButton.Text = $"? lb/MMSCF";
            _mgM3Button.Text = $"? mg/m³";

            _dpCButton.IsEnabled = true;
            _dpFButton.IsEnabled = true;
            _ppmVButton.IsEnabled = true;
            _svpPaButton.IsEnabled = true;
            _lbMmscfButton.IsEnabled = true;
            _mgM3Button.IsEnabled = true;

            _dpCButton.TextColor = SKColors.Black;
            _dpFButton.TextColor = SKColors.Black;
            _ppmVButton.TextColor = SKColors.Black;
            _svpPaButton.TextColor = SKColors.Black;
            _lbMmscfButton.TextColor = SKColors.Black;
            _mgM3Button.TextColor = SKColors.Black;

            _currentButton = null;
        }

        /// <summary>
        /// Requires CreateDrawables to have run, because the button fields are used without null
        /// checks. The Fahrenheit value is derived from the atmospheric dew point, not read from
        /// results.
        /// </summary>
        public void SetResults(string units, DewpointValues results)
        {
            var fahrenheit = Conversions.CelsiusToFahrenheit(results.DewPointAtAtmospheric);

            _dpCButton.Text = $"{Conversions.FormatValue(results.DewPointAtAtmospheric, "degc")} °C DP";
            _dpFButton.Text = $"{Conversions.FormatValue(fahrenheit, "degf")} °F DP";
            _ppmVButton.Text = $"{Conversions.FormatValue(results.PpmVolume, "ppmv")} ppm(V)";
            _svpPaButton.Text = $"{Conversions.FormatValue(results.VapourPressure, "pa")} SVP Pa";
            _lbMmscfButton.Text = $"{Conversions.FormatValue(results.LbsPerMmscf, "lbmmscf")} lb/MMSCF";
            _mgM3Button.Text = $"{Conversions.FormatValue(results.AbsHumidity, "mgm3")} mg/m³";

            // All buttons are disabled once a result arrives. OnTouch skips disabled controls, so
            // taps are ignored until Reset re-enables them.
            _dpCButton.IsEnabled = false;
            _dpFButton.IsEnabled = false;
            _ppmVButton.IsEnabled = false;
            _svpPaButton.IsEnabled = false;
            _lbMmscfButton.IsEnabled = false;
            _mgM3Button.IsEnabled = false;

            // units is used as the drawable key, and it matches the button Ids registered in
            // CreateButtons. An unknown key returns null and no button is highlighted, while a key
            // naming a drawable of a different exact type throws in Get.
            var button = Get<RoundedButton>(units);

            if (button != null)
            {
                button.TextColor = SKColors.Red;
            }
        }

        protected override void CreateDrawables(SKPaintSurfaceEventArgs args)
        {
            _info = args.Info;
            // The layout scales from the shorter side. For example, a 1050x1600 surface gives a
            // drawing height of 1050 and a grid size of 50.
            _drawingHeight = _info.Width > _info.Height ? _info.Height : _info.Width;

            _gridSize = _drawingHeight / 21f;
            // Uses integer division on the surface size, so odd dimensions lose the half pixel.
            _centreX = _info.Width / 2;
            // The centre sits below the band. Continuing the 1050x1600 example: 800 + 525 + 450 =
            // 1775. The outer ring, at 30 grids (1500), tops out at 275, so the band runs from 275
            // to 1325, which is exactly the drawing height.
            _centreY = (_info.Height / 2) + ((_drawingHeight / 2f)) + (9 * _gridSize);
            _textSize = _gridSize * 0.75f;

            // Everything here uses ZIndex 1, so the stacking follows the order in which the
            // dictionary returns the drawables. The rings are added before the ticks, labels,
            // buttons and cover.
            CreateDials();
            CreateMajorTicks();
            CreateMinorTicks();
            CreateButtons();
            CreateBottomCover();

            _initialised = true;
        }

        /// <summary>
        /// Adds seven rings from 30 down to 12 grids in steps of 3, largest first, alternating
        /// white and _altColor. Each smaller filled circle covers the middle of the one before it,
        /// leaving bands 3 grids wide.
        /// </summary>
        private void CreateDials()
        {
            var tickStrokeWidth = _gridSize / 10;

            CreateCircle(_centreX, _centreY, 30 * _gridSize, tickStrokeWidth, SKColors.White);
            CreateCircle(_centreX, _centreY, 27 * _gridSize, tickStrokeWidth, _altColor);
            CreateCircle(_centreX, _centreY, 24 * _gridSize, tickStrokeWidth, SKColors.White);
            CreateCircle(_centreX, _centreY, 21 * _gridSize, tickStrokeWidth, _altColor);
            CreateCircle(_centreX, _centreY, 18 * _gridSize, tickStrokeWidth, SKColors.White);
            CreateCircle(_centreX, _centreY, 15 * _gridSize, tickStrokeWidth, _altColor);
            CreateCircle(_centreX, _centreY, 12 * _gridSize, tickStrokeWidth, SKColors.White);
        }

        /// <summary>
        /// Adds twelve long ticks, 1.5 grids long, at ±15° from vertical, each starting on the
        /// inner edge of a band from 12 to 27 grids. Each band also gets one label placed inside it
        /// at a slightly wider angle.
        /// </summary>
        private void CreateMajorTicks()
        {
            var tickStrokeWidth = _gridSize / 8;

            CreateTick(15, 12 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(15, 15 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(15, 18 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(15, 21 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(15, 24 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(15, 27 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);

            CreateTickText(18, 14 * _gridSize, "26,000");
            CreateTickText(16, 16.75f * _gridSize, "2000");
            CreateTickText(15, 19.75f * _gridSize, "4300");
            CreateTickText(15, 22.75f * _gridSize, "40,000");
            CreateTickText(15, 25.75f * _gridSize, "68°F");
            CreateTickText(15, 28.75f * _gridSize, "20°C");

            CreateTick(-15, 12 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(-15, 15 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(-15, 18 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(-15, 21 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(-15, 24 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);
            CreateTick(-15, 27 * _gridSize, 1.5f * _gridSize, tickStrokeWidth);

            CreateTickText(-17, 14 * _gridSize, ".001");
            CreateTickText(-16, 16.75f * _gridSize, ".0001");
            CreateTickText(-15, 19.75f * _gridSize, ".0001");
            CreateTickText(-15, 22.75f * _gridSize, ".002");
            CreateTickText(-15, 25.75f * _gridSize, "-184°F");
            CreateTickText(-15, 28.75f * _gridSize, "-120°C");
        }

        /// <summary>
        /// Five steps of 7.5° beyond ±15° place minor ticks at 22.5° through 52.5° on each side.
        /// They are one grid long, thinner than the major ticks, and appear on all six band edges,
        /// 60 ticks in total.
        /// </summary>
        private void CreateMinorTicks()
        {
            var tickStrokeWidth = _gridSize / 14;

            var deg = 15f;
            var negDeg = -15f;

            for (var i = 0; i < 5; i++)
            {
                deg += 7.5f;
                negDeg -= 7.5f;
                
                CreateTick(deg, 12 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(deg, 15 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(deg, 18 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(deg, 21 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(deg, 24 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(deg, 27 * _gridSize, _gridSize, tickStrokeWidth);

                CreateTick(negDeg, 12 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(negDeg, 15 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(negDeg, 18 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(negDeg, 21 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(negDeg, 24 * _gridSize, _gridSize, tickStrokeWidth);
                CreateTick(negDeg, 27 * _gridSize, _gridSize, tickStrokeWidth);
            }
        }

        /// <summary>
        /// Each button spans 6 grids across the centre line and is 2 grids tall, centred 1.5 grids
        /// outside a ring edge. For example, mgm3 runs from 14.5 to 12.5 grids above centre, so it
        /// sits in the 12–15 band, whose fill is _altColor. Each button's colours match its band,
        /// so only the text stands out against the ring. Buttons are stored under their Id so
        /// SetResults can find them.
        /// </summary>
        private void CreateButtons()
        {
           _mgM3Button = new RoundedButton(this)
            {
                Id = "mgm3",
                LayoutBounds = new SKRect(_centreX - (_gridSize * 3f), _centreY - (14.5f * _gridSize),
                    _centreX + (_gridSize * 3f), _centreY - (12.5f * _gridSize)),
                Text = "? mg/m³",
                TextSize = _textSize,
                TextColor = SKColors.Black,
                DefaultColor = _altColor,
                BorderColor = _altColor,
                ShadowColor = SKColors.Transparent,
                DisabledColor = _altColor,
                ZIndex = 1
            };
            _mgM3Button.Tapped += _mgM3Button_Tapped;
            AddDrawable(_mgM3Button.Id, _mgM3Button);

            _lbMmscfButton = new RoundedButton(this)
            {
                Id = "lbmmscf",
                LayoutBounds = new SKRect(_centreX - (_gridSize * 3f), _centreY - (17.5f * _gridSize),
                    _centreX + (_gridSize * 3f), _centreY - (15.5f * _gridSize)),
                Text = "? lb/MMSCF",
                TextSize = _textSize,
                TextColor = SKColors.Black,
                DefaultColor = SKColors.White,
                BorderColor = SKColors.White,
                ShadowColor = SKColors.Transparent,
                DisabledColor = SKColors.White,
                ZIndex = 1
            };
            _lbMmscfButton.Tapped += _lbMmscfButton_Tapped;
            AddDrawable(_lbMmscfButton.Id, _lbMmscfButton);

            _svpPaButton = new RoundedButton(this)
            {
                Id = "pa",
                LayoutBounds = new SKRect(_centreX - (_gridSize * 3f), _centreY - (20.5f * _gridSize),
                    _centreX + (_gridSize * 3f), _centreY - (18.5f * _gridSize)),
                Text = "? SVP Pa",
                TextSize = _textSize,
                TextColor = SKColors.Black,
                DefaultColor = _altColor,
                BorderColor = _altColor,
                ShadowColor = SKColors.Transparent,
                DisabledColor = _altColor,
                ZIndex = 1
            };
            _svpPaButton.Tapped += _svpPaButton_Tapped;
            AddDrawable(_svpPaButton.Id, _svpPaButton);

            _ppmVButton = new RoundedButton(this)
            {
                Id = "ppmv",
                LayoutBounds = new SKRect(_centreX - (_gridSize * 3f), _centreY - (23.5f * _gridSize),
                    _centreX + (_gridSize * 3f), _centreY - (21.5f * _gridSize)),
                Text = "? ppm(V)",
                TextSize = _textSize,
                TextColor = SKColors.Black,
                DefaultColor = SKColors.White,
                BorderColor = SKColors.White,
                ShadowColor = SKColors.Transparent,
                DisabledColor = SKColors.White,
                ZIndex = 1
            };
            _ppmVButton.Tapped += _ppmVButton_Tapped;
            AddDrawable(_ppmVButton.Id, _ppmVButton);

            _dpFButton = new RoundedButton(this)
            {
                Id = "degf",
                LayoutBounds = new SKRect(_centreX - (_gridSize * 3f), _centreY - (26.5f * _gridSize),
                    _centreX + (_gridSize * 3f), _centreY - (24.5f * _gridSize)),
                Text = "? °F DP",
                TextSize = _textSize,
                TextColor = SKColors.Black,
                DefaultColor = _altColor,
                BorderColor = _altColor,
                ShadowColor = SKColors.Transparent,
                DisabledColor = _altColor,
                ZIndex = 1
            };
            _dpFButton.Tapped += _dpFButton_Tapped;
            AddDrawable(_dpFButton.Id, _dpFButton);

            _dpCButton = new RoundedButton(this)
            {
                Id = "degc",
                LayoutBounds = new SKRect(_centreX - (_gridSize * 3f), _centreY - (29.5f * _gridSize),
                    _centreX + (_gridSize * 3f), _centreY - (27.5f * _gridSize)),
                Text = "? °C DP",
                TextSize = _textSize,
                TextColor = SKColors.Black,
                DefaultColor = SKColors.White,
                BorderColor = SKColors.White,
                ShadowColor = SKColors.Transparent,
                DisabledColor = SKColors.White,
                ZIndex = 1
            };
            _dpCButton.Tapped += _dpCButton_Tapped;
            AddDrawable(_dpCButton.Id, _dpCButton);
        }

        /// <summary>
        /// Each tap handler records its button and requests an Mcu value with units equal to the
        /// button's Id. That is the same string SetResults later uses to choose the highlighted
        /// button.
        /// </summary>
        private void _mgM3Button_Tapped(object sender, EventArgs e)
        {
            _currentButton = _mgM3Button;

            OnRequestValue(new RequestValueArgs
            {
                Id = _mgM3Button.Id, RequestType = RequestType.Mcu, Units = "mgm3"
            });
        }

        private void _lbMmscfButton_Tapped(object sender, EventArgs e)
        {
            _currentButton = _lbMmscfButton;

            OnRequestValue(new RequestValueArgs
            {
                Id = _lbMmscfButton.Id, RequestType = RequestType.Mcu, Units = "lbmmscf"
            });
        }

        private void _svpPaButton_Tapped(object sender, EventArgs e)
        {
            _currentButton = _svpPaButton;

            OnRequestValue(new RequestValueArgs
            {
                Id = _svpPaButton.Id, RequestType = RequestType.Mcu, Units = "pa"
            });
        }

        private void _ppmVButton_Tapped(object sender, EventArgs e)
        {
            _currentButton = _ppmVButton;

            OnRequestValue(new RequestValueArgs
            {
                Id = _ppmVButton.Id, RequestType = RequestType.Mcu, Units = "ppmv"
            });
        }
        
        private void _dpFButton_Tapped(object sender, EventArgs e)
        {
            _currentButton = _dpFButton;

            OnRequestValue(new RequestValueArgs
            {
                Id = _dpFButton.Id, RequestType = RequestType.Mcu, Units = "degf"
            });
        }
        
        private void _dpCButton_Tapped(object sender, EventArgs e)
        {
            _currentButton = _dpCButton;
            OnRequestValue(new RequestValueArgs
            {
                Id = _dpCButton.Id, RequestType = RequestType.Mcu, Units = "degc"
            });
        }

        /// <summary>
        /// A white rectangle from the bottom of the drawing band to the bottom of the surface hides
        /// the parts of the rings below the band. On a square surface it has zero height.
        /// </summary>
        private void CreateBottomCover()
        {
            CreateSolidRectangle(SKColors.White, new SKRect(0, (_info.Height / 2) + (_drawingHeight / 2f), _info.Width, _info.Height));
        }

        /// <summary>
        /// Draws a radial tick from radius h out to h + length along the same angle.
        /// </summary>
        private void CreateTick(float deg, float h, float length, float tickStrokeWidth)
        {
            CreateLine(GetTickPoint(deg, h), GetTickPoint(deg, h + length), tickStrokeWidth);
        }

        /// <summary>
        /// The label is centred on the point at angle deg and radius h.
        /// </summary>
        private void CreateTickText(float deg, float h, string text = null)
        {
            CreateText(GetTickPoint(deg, h), text, _textSize);
        }

        /// <summary>
        /// Angles are measured from straight up, positive to the right. For example, deg 15 and h
        /// 600 with centre (525, 1775): sin 15° ≈ 0.259 gives x ≈ 680.3, and cos 15° ≈ 0.966 gives
        /// y ≈ 1775 − 579.6 = 1195.4.
        /// </summary>
        private SKPoint GetTickPoint(float deg, float h)
        {
            return new SKPoint(GetTickX(deg, h), GetTickY(deg, h));
        }

        private float GetTickX(float deg, float h)
        {
            var radians = deg * (Math.PI / 180);
            var x = (float)(h * Math.Sin(radians));
            return _centreX + x;
        }

        private float GetTickY(float deg, float h)
        {
            var radians = deg * (Math.PI / 180);
            var y = (float)(h * Math.Cos(radians));
            // Canvas y grows downward, so subtracting a positive cosine term places the point
            // above the centre.
            return _centreY - y;
        }
    }
}
