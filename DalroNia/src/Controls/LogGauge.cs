using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalroNia.Controls
{
    public class LogGauge : SKCanvasView
    {
        /// <summary>
        /// The scale bounds, reading, range and mode are bindable properties with two-way binding.
        /// Each change is routed through OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty Log10ScaleProperty = BindableProperty.Create("Log10Scale", typeof(bool), typeof(LogGauge), false, BindingMode.TwoWay, null);
        public static readonly BindableProperty ScaleMinProperty = BindableProperty.Create("ScaleMin", typeof(double), typeof(LogGauge), 0.0, BindingMode.TwoWay, null);
        public static readonly BindableProperty ScaleMaxProperty = BindableProperty.Create("ScaleMax", typeof(double), typeof(LogGauge), 0.0, BindingMode.TwoWay, null);
        public static readonly BindableProperty ScaleValueProperty = BindableProperty.Create("ScaleValue", typeof(double), typeof(LogGauge), 0.0, BindingMode.TwoWay, null);
        public static readonly BindableProperty RangeMinProperty = BindableProperty.Create("RangeMin", typeof(double), typeof(LogGauge), 0.0, BindingMode.TwoWay, null);
        public static readonly BindableProperty RangeMaxProperty = BindableProperty.Create("RangeMax", typeof(double), typeof(LogGauge), 0.0, BindingMode.TwoWay, null);
        public static readonly BindableProperty RangeColorProperty = BindableProperty.Create("RangeColor", typeof(string), typeof(LogGauge), "#00FF00", BindingMode.TwoWay, null);

        //
        // Internal values which we'll display.
        //
        private int _yRange;
        private SKPaint _markerLinePaint;
        private SKPaint _markerPaint;
        private SKPaint _rangePaint;
        private SKPaint _scalePaint;
        private SKPaint _majorTickPaint;
        private SKPaint _minorTickPaint;
        private SKPaint _textPaint;

        private SKColor _markerColor = SKColors.Red;
        private SKColor _rangeColor = SKColors.Red;
        private SKColor _scaleColor = SKColors.LightGray;
        private float _scaleWidth;
        private float _majorTickWidth;
        private float _minorTickWidth;
        private float _textSize;
        private float _gridSize;
        private float _rangeWidth;
        private float _markerWidth;

        public bool Log10Scale {
            get { return (bool)GetValue(Log10ScaleProperty); }
            set { SetValue(Log10ScaleProperty, value); }
        }

        public double ScaleMin {
            get { return (double)GetValue(ScaleMinProperty); }
            set { SetValue(ScaleMinProperty, value); }
        }

        public double ScaleMax {
            get { return (double)GetValue(ScaleMaxProperty); }
            set { SetValue(ScaleMaxProperty, value); }
        }

        public double ScaleValue {
            get { return (double)GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }

        public double RangeMin {
            get { return (double)GetValue(RangeMinProperty); }
            set { SetValue(RangeMinProperty, value); }
        }

        public double RangeMax {
            get { return (double)GetValue(RangeMaxProperty); }
            set { SetValue(RangeMaxProperty, value); }
        }

        public string RangeColor {
            get { return (string)GetValue(RangeColorProperty); }
            set { SetValue(RangeColorProperty, value); }
        }

        public LogGauge()
        {
            UpdateRangeColor();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "RangeColor")
            {
                UpdateRangeColor();
            }

            // Any change to a scale, range, colour or mode value triggers a redraw. RangeColor
            // also refreshes the paint first, in the branch above.
            if (propertyName == "ScaleMin" || propertyName == "ScaleMax" || propertyName == "ScaleValue" || propertyName == "RangeMin" || propertyName == "RangeMax" || propertyName == "RangeMax" || propertyName == "RangeColor" || propertyName == "Log10Scale")
            {
                Redraw();
            }
        }

        private void UpdateRangeColor()
        {
            // RangeColor must be a colour string SKColor.Parse accepts, in the same form as the
            // default "#00FF00".
            _rangeColor = SKColor.Parse(RangeColor);
            // The constructor runs this before any paint exists, so the colour is held in
            // _rangeColor and picked up later by CreatePaint. After that, the existing range paint
            // is updated in place.
            if (_rangePaint != null)
            {
                _rangePaint.Color = _rangeColor;
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            // A non-positive maximum draws nothing, leaving the previous frame on screen.
            if (ScaleMax <= 0)
            {
                return;
            }
            // A log scale needs a positive minimum, because Math.Log10 of zero or a negative
            // number is not finite.
            if (Log10Scale && ScaleMin <= 0)
            {
                return;
            }

            var canvas = e.Surface.Canvas;
            var bounds = e.Info.Rect;

            //
            // Calculate our scalable line thickness which are all relative
            // to the horizontal extents.
            //
            _gridSize = bounds.Width / 16f;
            // All sizes scale with width. For example, width 320 gives a grid of 20, text 10,
            // scale stroke about 1.43 and range stroke 5.
            _textSize = _gridSize / 2;
            float scaleWidth = _gridSize / 14f;
            _minorTickWidth = _gridSize / 20f;
            _majorTickWidth = _gridSize / 16f;
            _markerWidth = _gridSize / 16f;
            _rangeWidth = _gridSize / 4;

            // Paints are rebuilt only when the derived scale stroke width changes, which in
            // practice means when the view width changes. The first paint always rebuilds them
            // because the field starts at 0. Every other width field is assigned above so
            // CreatePaint sees the current sizes.
            if (_scaleWidth != scaleWidth)
            {
                _scaleWidth = scaleWidth;
                // Recreate out paint object.
                CreatePaint();
            }

            canvas.Clear();

            // The base line runs the full width at mid-height. Ticks hang below it and the range
            // bar sits above it.
            canvas.DrawLine(new SKPoint(0, bounds.MidY), new SKPoint(bounds.Width, bounds.MidY), _scalePaint);

            if (Log10Scale)
            {
                DrawLog10Gauge(canvas, bounds);
            }
            else
            {
                DrawLinearGauge(canvas, bounds);
            }
        }

        private void DrawLog10Gauge(SKCanvas canvas, SKRectI bounds)
        {
            // Calculate our maximum and minimum range.
            var maxR = (int)Math.Ceiling(Math.Log10(ScaleMax));
            // ScaleMin 1 and ScaleMax 1000 give minR 0, maxR 3 and _yRange 3, so the decades are
            // 1, 10 and 100, each yIncreaseWidth wide. At width 480 that is 160 px per decade.
            // A minimum and maximum on the same power of ten, such as 100 and 100, still get the
            // decade below it.
            var minR = Math.Min((int)Math.Floor(Math.Log10(ScaleMin)), maxR - 1);
            _yRange = maxR - minR;
            // bounds.Width and _yRange are both ints, so this width is a whole number of pixels
            // and any remainder is left unused at the right edge.
            var yIncreaseWidth = bounds.Width / _yRange;
            // The range starts at minR (maxR - _yRange) and yields one value per decade, with the
            // top power itself not included.
            var yValues = Enumerable.Range(maxR - _yRange, _yRange).Select((r) => Math.Pow(10, r)).ToArray();

            // Steps increment by the width of one grid (log10 step 0-1) mark,
            // so iterate over the range.. i.e. 1-100 would result in (0),1,10,100 positions.
            int yPos = 0;

            for (var yStep = 0; yStep < yValues.Length; yStep++)
            {
                // 10 - 10^1
                var yStepValue = yValues[yStep];

                // Decade 0 starts at x = 0, so no major tick or label is drawn there.
                if (yStep > 0)   // Skip first step as we halve it off the screen.
                {
                    // ============================== Major Ticks ==============================
                    // Draw major grid
                    canvas.DrawLine(new SKPoint(yPos, bounds.MidY), new SKPoint(yPos, bounds.MidY + _gridSize), _majorTickPaint);

                    // Tick text - i.e. the number.
                    canvas.DrawText(yStepValue.ToString(), new SKPoint(yPos, bounds.MidY + _gridSize + _textSize), _textPaint);
                }

                // ============================== Minor Ticks ==============================
                // Draw minor grids - calculated as 1 * step, 2 * Step etc.. i.e count by 1/10 per tick.
                for (int yMinorStep = 1; yMinorStep < 10; yMinorStep++)
                {
                    // Our height is the log10 (number within the log) * the yIncrease. i.e 1 -> 0 * 100.
                    float yMinorPos = yPos + (float)(Math.Log10(yMinorStep) * yIncreaseWidth);
                    canvas.DrawLine(new SKPoint(yMinorPos, bounds.MidY), new SKPoint(yMinorPos, bounds.MidY + _gridSize / 2), _minorTickPaint);
                }

                yPos += yIncreaseWidth;
            }

            // Draw our range indicator - We use the same yPos calculations as our yOffset = 0 - our calculated offset on the graph, so we can show negative
            int yOffset = -1 * minR * yIncreaseWidth;
            // RangeMin and RangeMax share the decade mapping used by the ticks, so the bar lines
            // up with the scale.
            float rangeY = yOffset + (float)(Math.Log10(RangeMin) * yIncreaseWidth);
            float rangeHeight = yOffset + (float)(Math.Log10(RangeMax) * yIncreaseWidth);
            // Draw our range indicator. We take it away from the mid point by the gauges height to ensure it sits above the value.
            canvas.DrawLine(new SKPoint(rangeY, bounds.MidY - _rangeWidth / 2f), new SKPoint(rangeHeight, bounds.MidY - _rangeWidth / 2f), _rangePaint);

            // Draw our value indicator.
            float markerY = (float)(Math.Log10(ScaleValue) * yIncreaseWidth) + yOffset;
            // The arrow is half a grid wide, and its line spans half a grid above and below the
            // centre line.
            DrawMarker(canvas, markerY, _gridSize / 2, bounds.MidY, bounds.MidY - (_gridSize / 2), bounds.MidY + (_gridSize / 2));
        }

        private void DrawLinearGauge(SKCanvas canvas, SKRectI bounds)
        {
            // Set our calculated grid and text size.
            var gridAndTextHeight = _gridSize;

            // Set our smaller tick width.
            var minorTickHeight = _gridSize / 2;

            // Work out how large the visible scale is.
            var scale = ScaleMax - ScaleMin;

            // The interval is the value gap between major ticks, and each gap is split into ten
            // minor ticks. For example, a span of 94 falls in the "up to 150" band, giving an
            // interval of 10.
            int interval = 1;
            if (scale <= 15)
            {
                interval = 1;
            }
            else if (scale <= 150)
            {
                interval = 10;
            }
            else if (scale <= 300)
            {
                interval = 20;
            }
            else if (scale <= 1500)
            {
                interval = 100;
            }
            else if (scale <= 15000)
            {
                interval = 1000;
            }
            else if (scale <= 150000)
            {
                interval = 10000;
            }
            else if (scale <= 1500000)
            {
                interval = 100000;
            }
            else
            {
                // Larger spans keep the bands' rule: about ten to a hundred major ticks.
                interval = (int)Math.Pow(10, Math.Ceiling(Math.Log10(scale / 15)));
            }

            // The ends are widened to whole intervals. ScaleMin 3 and ScaleMax 97 become 0 and
            // 100, so major ticks fall on round values.
            float lowerBound = interval * (float)Math.Floor(ScaleMin / interval);
            float upperBound = interval * (float)Math.Ceiling(ScaleMax / interval);
            scale = upperBound - lowerBound;

            float x = 0;
            float currentText = lowerBound;
            // With width 400, an interval of 10 and a span of 100, major ticks land every 40 px
            // and minor ticks every 4 px.
            var xIncrease = bounds.Width * interval / (float)scale;
            var xTickIncrement = xIncrease / 10;
            // Draw our grid and ticks.
            while (x < bounds.Width)
            {
                // Main grid
                canvas.DrawLine(new SKPoint(x, bounds.MidY), new SKPoint(x, bounds.MidY + gridAndTextHeight), _majorTickPaint);

                // No label is drawn at x = 0, or on a major tick whose next gap would pass the
                // right edge, so centred text is not cut off at either end.
                if (x > 0 && x + xIncrease < bounds.Width)
                {
                    // Show text between ticks.
                    canvas.DrawText(currentText.ToString(), new SKPoint(x, bounds.MidY + gridAndTextHeight + _textSize), _textPaint);
                }

                // Draw our minor ticks, by calculating each increment along the tick.
                for (int i = 1; i < 10; i++)
                {
                    float minorX = x + (i * xTickIncrement);
                    canvas.DrawLine(new SKPoint(minorX, bounds.MidY), new SKPoint(minorX, bounds.MidY + minorTickHeight), _minorTickPaint);
                }

                x += xIncrease;
                // Labels are counted up from lowerBound, one interval per major tick.
                currentText += interval;
            }

            // Draw our range indicator - Our horizontal size isn't directly the same as our graph values. We have to cheat here -
            // i.e. if our range is a 10 clicks ruler but your coordinates are 0 - 1000 (i.e. each click represents 100),
            // if we pass in a value of 500, we want to draw a line half way across, which would be a line across the rulers
            // fifth mark, but it doesn't represent the actual number, just it's location. To get the actual number
            // location, we need to take the difference between endValues, and take the difference of that from the
            // offset - thus always being 0 - count.
            var convertToPixels = bounds.Width / (upperBound - lowerBound);
            var onePixel = convertToPixels;
            // Subtracting lowerBound in pixels makes lowerBound map to x = 0 even when the scale
            // does not start at zero.
            var pixelOffset = convertToPixels * lowerBound;
            float rangeX = (float)RangeMin * onePixel - pixelOffset;
            float rangeWidth = (float)RangeMax * onePixel - pixelOffset;
            // Draw our range indicator. We take it away from the mid point by the gauges height to ensure it sits above the value.
            canvas.DrawLine(new SKPoint(rangeX, bounds.MidY - _rangeWidth / 2f), new SKPoint(rangeWidth, bounds.MidY - _rangeWidth / 2f), _rangePaint);

            // Draw our value indicator.
            float markerX = (float)ScaleValue * onePixel - pixelOffset;
            // The marker uses the same value-to-pixel mapping as the range bar.
            DrawMarker(canvas, markerX, gridAndTextHeight / 2, bounds.MidY, bounds.MidY- (gridAndTextHeight / 2), bounds.MidY + (gridAndTextHeight/2));
        }

        /// <summary>
        /// This draws a vertical line from startY to endY, plus a triangle whose point is at
        /// centreY and whose base sits at startY, above the scale line.
        /// </summary>
        private void DrawMarker(SKCanvas canvas, float markerX, float width, float centreY, float startY, float endY)
        {
            // Draw our value indicator and a small arrow on top.
            canvas.DrawLine(new SKPoint(markerX, startY), new SKPoint(markerX, endY), _markerLinePaint);
            using SKPath path = new SKPath();
            path.MoveTo(new SKPoint(markerX, centreY));
            path.LineTo(new SKPoint(markerX - (width / 2), startY));
            path.LineTo(new SKPoint(markerX + (width / 2), startY));
            path.LineTo(new SKPoint(markerX, centreY));
            path.Close();
            // The triangle is stroked first and then filled, so its edges get the same thickness
            // as the marker line.
            canvas.DrawPath(path, _markerLinePaint);
            canvas.DrawPath(path, _markerPaint);
        }

        private void Redraw()
        {
            InvalidateSurface();
        }

        private void CreatePaint()
        {
            _scalePaint?.Dispose();
            _scalePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _scaleColor,
                StrokeWidth = _scaleWidth
            };
            _majorTickPaint?.Dispose();
            _majorTickPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _scaleColor,
                StrokeWidth = _majorTickWidth
            };
            _minorTickPaint?.Dispose();
            _minorTickPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _scaleColor,
                StrokeWidth = _minorTickWidth
            };
            _rangePaint?.Dispose();
            _rangePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _rangeColor,
                StrokeWidth = _rangeWidth
            };
            _textPaint?.Dispose();
            _textPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
                TextSize = _textSize,
                TextAlign = SKTextAlign.Center
            };
            _markerLinePaint?.Dispose();
            _markerLinePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _markerColor,
                StrokeWidth = _markerWidth
            };
            _markerPaint?.Dispose();
            _markerPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = _markerColor
            };
        }

    }
}
