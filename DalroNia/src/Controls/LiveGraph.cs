/*
 * Draws a time series as a line chart on a SkiaSharp canvas, with a time axis along the bottom and
 * a value axis with horizontal gridlines on the left. The bound collection of time/value pairs is
 * tracked through OnPropertyChanged, and any change to its contents invalidates the surface so
 * that OnPaintSurface runs again. Each paint derives a grid unit from the smaller side of the
 * canvas and places the origin from it. It rebuilds the paints when the stroke width changes, then
 * draws the x axis, the y axis and the data line in that order, so the line sits over the
 * gridlines. Axis ranges are recomputed from the collection on every access: x from its first and
 * last keys, y from its minimum and maximum values plus a small margin.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalroNia.Controls
{
    public class LiveGraph : SKCanvasView
    {
        /// <summary>
        /// Bindable so the data can come from a binding; the default is null, and with null
        /// OnPaintSurface only clears the canvas.
        /// </summary>
        public static readonly BindableProperty GraphDataProperty =
            BindableProperty.Create(
                propertyName: "GraphData",
                returnType: typeof(ObservableCollection<KeyValuePair<DateTime, double>>),
                declaringType: typeof(LiveGraph),
                defaultValue: default(ObservableCollection<KeyValuePair<DateTime, double>>));

        private SKColor _lineColor = SKColors.Red;
        private SKColor _scaleColor = SKColors.LightGray;
        private SKPaint _linePaint;
        private SKPaint _majorTickPaint;
        private SKPaint _textXAxisPaint;
        private SKPaint _textYAxisPaint;
        private float _majorTickWidth;
        private float _textSize;
        private float _gridSize;
        /// <summary>
        /// Holds the width the current paints were built with; OnPaintSurface compares the newly
        /// derived width against it to decide whether to rebuild them.
        /// </summary>
        private float _lineWidth;
        /// <summary>
        /// Pixel origin shared by both axes and the line, recomputed on every paint: two grid units
        /// in from the left and one grid unit up from the bottom.
        /// </summary>
        private float _xOrigin;
        private float _yOrigin;

        /// <summary>
        /// The collection whose CollectionChanged event is hooked at present; keeping it lets the
        /// handler be removed from the old collection when GraphData is replaced.
        /// </summary>
        private ObservableCollection<KeyValuePair<DateTime, double>> _currentGraphData;

        /// <summary>
        /// Assumes the collection is in time order, so the first key is the earliest time and the
        /// last key is the latest.
        /// </summary>
        private DateTime? XScaleMin => _currentGraphData?.FirstOrDefault().Key;
        private DateTime? XScaleMax => _currentGraphData?.LastOrDefault().Key;
        /// <summary>
        /// The margin is a tenth of the absolute maximum, and the y bounds are padded by a tenth of
        /// that: values from 20 to 57 give a margin of 5.7 and a range from 19.43 to 57.57.
        /// </summary>
        private double? YScaleMargin => Math.Abs(_currentGraphData?.Max(gd => gd.Value) * 0.1 ?? 0);
        private double? YScaleMin => _currentGraphData?.Min(gd => gd.Value) - (0.1 * YScaleMargin);
        private double? YScaleMax => _currentGraphData?.Max(gd => gd.Value) + (0.1 * YScaleMargin);

        public ObservableCollection<KeyValuePair<DateTime, double>> GraphData
        {
            get => (ObservableCollection<KeyValuePair<DateTime, double>>)GetValue(GraphDataProperty);
            set => SetValue(GraphDataProperty, value);
        }

        public LiveGraph()
        {
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(GraphData))
            {
                // Detach event handler to the old collection
                if (_currentGraphData != null)
                {
                    _currentGraphData.CollectionChanged -= _currentGraphData_CollectionChanged;
                }

                // Attach event handler to the new collection
                _currentGraphData = GraphData;
                if (_currentGraphData != null)
                {
                    _currentGraphData.CollectionChanged += _currentGraphData_CollectionChanged;
                }
            }
        }

        private void _currentGraphData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            SKCanvas canvas = e.Surface.Canvas;
            SKRectI bounds = e.Info.Rect;

            canvas.Clear();
            // Returning here on empty data means the scale properties, which read first, last,
            // minimum and maximum, are only evaluated when there is at least one point.
            if (_currentGraphData == null || !_currentGraphData.Any())
            {
                return;
            }

            // One grid unit is an eighth of the smaller side: an 800 by 400 canvas gives 50, so
            // text is 25 high, the origin sits at (100, 350) and tick strokes are 3.125 wide.
            _gridSize = bounds.Width < bounds.Height ? bounds.Width / 8f : bounds.Height / 8f;
            _textSize = _gridSize / 2;
            _xOrigin = 2 * _gridSize;
            _yOrigin = bounds.Bottom - _gridSize;

            _majorTickWidth = _gridSize / 16;
            float lineWidth = _gridSize / 16;
            // _lineWidth starts at zero, so the first paint with a nonzero size also takes this
            // branch; text size follows the same grid unit, so this check also covers changed text
            // size.
            if (lineWidth != _lineWidth)
            {
                // Line width has changed, so we need to recreate the paint we'll use to draw it
                _lineWidth = lineWidth;
                CreatePaint();
            }

            DrawXAxis(canvas, bounds);
            DrawYAxis(canvas, bounds);
            DrawLine(canvas, bounds);
        }

        private void DrawXAxis(SKCanvas canvas, SKRectI bounds)
        {
            // Draw x axis
            canvas.DrawLine(new SKPoint(_xOrigin, _yOrigin), new SKPoint(bounds.Right, _yOrigin), _majorTickPaint);

            float majorTickSize = _gridSize / 4;
            // Span in seconds between the first and last points, which decides how many seconds
            // one tick step covers.
            double scaleLength = (XScaleMax.Value - XScaleMin.Value).TotalSeconds;
            (int tickMagnitude, int majorTickScale) = CalculateMajorTickScale(scaleLength);

            // Draw ticks
            float tickPos = _xOrigin;
            DateTime majorTickValue = XScaleMin.Value;
            // Pixels per tick step: 700 pixels of plot width, 5-second steps and a 30-second span
            // put the vertical lines about 116.7 pixels apart.
            float majorTickDelta = (bounds.Width - _xOrigin) * tickMagnitude / (float)scaleLength;
            int scaleCount = 0;
            while (tickPos < bounds.Width)
            {
                canvas.DrawLine(new SKPoint(tickPos, 0), new SKPoint(tickPos, _yOrigin + majorTickSize), _majorTickPaint);

                if (scaleCount++ == 0)
                {
                    canvas.DrawText(majorTickValue.ToString("HH:mm:ss"), new SKPoint(tickPos, _yOrigin + majorTickSize + _textSize), _textXAxisPaint);
                }

                if (scaleCount == majorTickScale)
                {
                    scaleCount = 0;
                }

                tickPos += majorTickDelta;
                majorTickValue = majorTickValue.AddSeconds(tickMagnitude);
            }
        }

        /// <summary>
        /// Picks seconds per tick (1, 2, 5 or 10) from the span, then how many ticks lie between
        /// labels. A 30-second span gives 5-second ticks and 6 steps, so every second tick is
        /// labelled; a 120-second span gives 10-second ticks, 12 steps and a label every third
        /// tick.
        /// </summary>
        private (int tickMagnitude, int majorTickScale) CalculateMajorTickScale(double scaleLength)
        {
            int tickMagnitude = 10;
            int majorTickScale = 3;

            if (scaleLength <= 10)
            {
                tickMagnitude = 1;
            }
            else if (scaleLength <= 20)
            {
                tickMagnitude = 2;
            }
            else if (scaleLength <= 50)
            {
                tickMagnitude = 5;
            }

            double tickSpacing = scaleLength / tickMagnitude;
            if (tickSpacing < 5)
            {
                majorTickScale = 1;
            }
            else if (tickSpacing < 7)
            {
                majorTickScale = 2;
            }

            return (tickMagnitude, majorTickScale);
        }

        private void DrawYAxis(SKCanvas canvas, SKRectI bounds)
        {
            // Draw scale
            canvas.DrawLine(new SKPoint(_xOrigin, 0), new SKPoint(_xOrigin, _yOrigin), _majorTickPaint);

            double majorTickStep = 10;
            float majorTickSize = _gridSize / 4;
            double scaleLength = YScaleMax.Value - YScaleMin.Value;
            string formatString = "0";
            // Walks powers of ten from 0.1 upward and stops at the first one whose 1, 2 or 5
            // multiple exceeds the range, taking a tenth, fifth or half of it as the step. A range
            // of 38.14 passes 0.1 and 1, then at 10 falls below 50, so the step is 5.
            for (double i = 0.1; i < 100000; i *= 10)
            {
                // The format depends only on the range, so each pass sets the same value: narrower
                // ranges get more decimal places, and ranges of 100 or more get none.
                if (scaleLength < 0.1)
                {
                    formatString = "0.000";
                }
                else if (scaleLength < 1)
                {
                    formatString = "0.00";
                }
                else if (scaleLength < 100)
                {
                    formatString = "0.0";
                }

                if (scaleLength < i)
                {
                    majorTickStep = i / 10; // 10 ticks per scale
                    break;
                }
                else if (scaleLength < 2 * i)
                {
                    majorTickStep = i / 5; // 5 ticks per scale
                    break;
                }
                else if (scaleLength < 5 * i)
                {
                    majorTickStep = i / 2; // 2 ticks per scale
                    break;
                }
            }

            // Draw ticks
            float tickPos = bounds.Bottom - _gridSize;
            // Labels count up from the padded minimum rather than a rounded value, so a minimum of
            // 19.43 with step 5 reads 19.4, 24.4 and so on.
            double majorTickValue = YScaleMin.Value;
            // Scales the plot height to the range: a height of 350, step 5 and range 38.14 put
            // gridlines about 45.9 pixels apart.
            float majorTickDelta = _yOrigin * (float)majorTickStep / (float)scaleLength;
            while (tickPos > 0)
            {
                canvas.DrawLine(new SKPoint(_xOrigin - majorTickSize, tickPos), new SKPoint(bounds.Right, tickPos), _majorTickPaint);
                // The right-aligned label ends where its gridline begins and is shifted down by
                // 0.3 of the text size so it sits level with the line.
                canvas.DrawText(majorTickValue.ToString(formatString), new SKPoint(_xOrigin - majorTickSize, tickPos + (_textSize * 0.3f)), _textYAxisPaint);

                tickPos -= majorTickDelta;
                majorTickValue += majorTickStep;
            }
        }

        /// <summary>
        /// Maps points linearly: the earliest time lands on the x origin and the latest on the
        /// right edge, and the padded minimum lands on the y origin with the padded maximum at the
        /// top edge.
        /// </summary>
        private void DrawLine(SKCanvas canvas, SKRectI bounds)
        {
            // Calculate scale factors
            float xScale = (float)(XScaleMax.Value - XScaleMin.Value).TotalSeconds;
            float yScale = (float)YScaleMax.Value - (float)YScaleMin.Value;
            // The plot spans the axes: from the x origin to the right edge, and from the top to
            // the y origin.
            float width = bounds.Width - _xOrigin;
            float height = bounds.Height - _gridSize;
            float scaleFactorX = width / xScale;
            float scaleFactorY = height / yScale;
            DateTime minXValue = XScaleMin.Value;
            double minYValue = YScaleMin.Value;

            using SKPath path = new SKPath();
            // One path joins the points in collection order; the first point starts it and each
            // later point adds a segment.
            for (int i = 0; i < _currentGraphData.Count; i++)
            {
                KeyValuePair<DateTime, double> pos = _currentGraphData[i];
                float x = _xOrigin + ((float)(pos.Key - minXValue).TotalSeconds * scaleFactorX);
                float y = _yOrigin - ((float)(pos.Value - minYValue) * scaleFactorY);

                if (i == 0)
                {
                    path.MoveTo(new SKPoint(x, y));
                }
                else
                {
                    path.LineTo(new SKPoint(x, y));
                }
            }

            canvas.DrawPath(path, _linePaint);
        }

        private void Redraw()
        {
            InvalidateSurface();
        }

        /// <summary>
        /// Builds all four paints from the current grid-derived sizes, so _majorTickWidth and
        /// _textSize must be set first, as OnPaintSurface does.
        /// </summary>
        private void CreatePaint()
        {
            _majorTickPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _scaleColor,
                StrokeWidth = _majorTickWidth
            };

            _textXAxisPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
                TextSize = _textSize,
                TextAlign = SKTextAlign.Center
            };

            _textYAxisPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
                TextSize = _textSize,
                TextAlign = SKTextAlign.Right
            };

            _linePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _lineColor,
                StrokeWidth = _lineWidth
            };
        }
    }
}
