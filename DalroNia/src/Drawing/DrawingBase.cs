/*
 * Draws shapes onto a SkiaSharp canvas, keeping each shape as an IDrawable in a string-keyed
 * dictionary. A subclass fills the dictionary in CreateDrawables, and OnPaint calls that only when
 * the dictionary is empty. Shapes are therefore built once per reset and then redrawn on every
 * paint in ZIndex order. The Create helpers wrap paint code in closures through AddDrawable, so
 * each shape's geometry is fixed when it is created. OnTouch hit-tests the Control entries and
 * repaints the CanvasView on a hit. ResetDrawing empties the dictionary so the next paint rebuilds
 * everything, and OnRequestValue passes value requests on to RequestValue subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace DalroNia.Drawing
{
    /// <summary>
    /// Subclasses must implement CreateDrawables. CanvasView must be assigned before any touch
    /// arrives, because OnTouch calls it without a null check.
    /// </summary>
    public abstract class DrawingBase
    {
        private readonly Dictionary<string, IDrawable> _drawableDictionary = new Dictionary<string, IDrawable>();
        private int _id;

        /// <summary>
        /// OnPaint calls this whenever no drawables exist, which is on the first paint and after
        /// ResetDrawing. It receives the surface info the subclass needs for sizing.
        /// </summary>
        protected abstract void CreateDrawables(SKPaintSurfaceEventArgs args);

        protected IEnumerable<IDrawable> Drawables => _drawableDictionary.Values;

        /// <summary>
        /// Applied to the canvas as a horizontal translation on each paint, and also passed to each
        /// control's HitTest.
        /// </summary>
        protected float OffsetX { get; set; }

        public SKCanvasView CanvasView { get; set; }

        public event EventHandler<RequestValueArgs> RequestValue;

        /// <summary>
        /// Uses the next auto id: the first call stores the drawable under "0", the next under "1",
        /// and so on.
        /// </summary>
        protected void AddDrawable(IDrawable drawable)
        {
            AddDrawable(_id++, drawable);
        }

        protected void AddDrawable(int id, IDrawable drawable)
        {
            AddDrawable(id.ToString(), drawable);
        }

        protected void AddDrawable(string id, IDrawable drawable)
        {
            _drawableDictionary.Add(id, drawable);
        }

        /// <summary>
        /// Wraps a raw draw action in a Drawable. The default ZIndex of 1 puts it above the ZIndex
        /// 0 pipes and dashed lines.
        /// </summary>
        protected void AddDrawable(Action<SKCanvas> action, int zIndex = 1)
        {
            AddDrawable(_id++, new Drawable
            {
                DrawAction = action,
                ZIndex = zIndex
            });
        }

        /// <summary>
        /// Returns default (null for reference types) when the id is absent. Otherwise the stored
        /// object's runtime type must equal T exactly, so an instance of a subclass of T throws
        /// instead of being cast.
        /// </summary>
        protected T Get<T>(string id) where T : IDrawable
        {
            if (!_drawableDictionary.ContainsKey(id)) return default;

            var drawable = _drawableDictionary[id];

            if (drawable.GetType() != typeof(T))
                throw new Exception("Drawable is not correct type");

            return (T)drawable;
        }

        /// <summary>
        /// Matches T and every type derived from it.
        /// </summary>
        protected IEnumerable<T> GetAll<T>() where T : IDrawable
        {
            // The filter runs lazily over the live dictionary values, so each enumeration sees
            // whatever set of drawables is current at that moment.
            var target = typeof(T);

            return Drawables
                .Where(d => target.IsAssignableFrom(d.GetType()))
                .Select(d => (T)d);
        }

        public virtual void OnPaint(SKPaintSurfaceEventArgs args)
        {
            args.Surface.Canvas.Restore();
            args.Surface.Canvas.Clear(SKColors.White);
            // The translate comes after the clear, so every drawable drawn below is shifted by
            // OffsetX.
            args.Surface.Canvas.Translate(OffsetX, 0);

            // An empty dictionary means this is the first paint or a reset, so the layout is
            // computed from this surface's size.
            if (!Drawables.Any())
            {
                CreateDrawables(args);
            }

            // Hidden drawables are skipped and lower ZIndex values draw first. OrderBy is stable,
            // so drawables that share a ZIndex keep the dictionary's enumeration order.
            foreach (var drawable in Drawables.Where(d => d.IsVisible).OrderBy(d => d.ZIndex))
            {
                drawable.Draw(args.Surface.Canvas);
            }

            args.Surface.Canvas.Flush();
        }

        public virtual void OnTouch(SKTouchEventArgs args)
        {
            var invalidateSurface = false;

            // Only enabled, visible, hit-testable controls are tried. The first one whose HitTest
            // returns true stops the loop, so at most one control reacts to each touch event.
            foreach (var control in GetAll<Control>().Where(c => c.IsEnabled && c.IsVisible && c.HitTestEnabled))
            {
                if (control.HitTest(args.Location, args.ActionType, OffsetX))
                {
                    invalidateSurface = true;
                    break;
                }
            }

            // The event is marked handled even when nothing was hit, which keeps SkiaSharp sending
            // the rest of the gesture (moves and release) to this view.
            args.Handled = true;

            // Repaints only when a control reported a hit.
            if (invalidateSurface)
            {
                CanvasView.InvalidateSurface();
            }
        }

        public virtual void OnValue(ValueResult result)
        {
            
        }

        public virtual void Reset()
        {
            
        }

        /// <summary>
        /// Clears the shapes and schedules a repaint that will call CreateDrawables again, then
        /// runs the subclass Reset hook. Reset runs before that repaint, against the subclass's
        /// existing fields.
        /// </summary>
        public void ResetDrawing()
        {
            _drawableDictionary.Clear();
            CanvasView?.InvalidateSurface();

            Reset();
        }

        /// <summary>
        /// Internal so that controls such as Image can ask for a repaint. Does nothing while
        /// CanvasView is unset.
        /// </summary>
        internal void Redraw()
        {
            CanvasView?.InvalidateSurface();
        }

        /// <summary>
        /// Fills the oval, then strokes a 4-pixel white outline over it. Both paints are created
        /// inside the closure, so they are rebuilt on every paint.
        /// </summary>
        protected void CreateSolidOval(SKColor color, float centreX, float centreY, float radiusX, float radiusY)
        {
            AddDrawable(canvas =>
            {
                var bgPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = color
                };
                canvas.DrawOval(centreX, centreY, radiusX, radiusY, bgPaint);

                var borderPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = new SKColor(255, 255, 255),
                    StrokeWidth = 4
                };
                canvas.DrawOval(centreX, centreY, radiusX, radiusY, borderPaint);
            });
        }

        protected void CreateSolidRectangle(SKColor color, SKRect rect)
        {
            AddDrawable(canvas =>
            {
                var bgPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = color
                };
                canvas.DrawRect(rect, bgPaint);
            });
        }

        /// <summary>
        /// Draws a filled rectangle half a grid wide and an eighth of a grid tall, hanging below
        /// topCentre. For example, gridSize 40 at (100, 200) gives (90, 200)-(110, 205). The bounds
        /// are computed once here, not on each paint.
        /// </summary>
        protected void CreatePipeFlange(float gridSize, SKPoint topCentre)
        {
            var flangeColor = new SKColor(99, 122, 53);
            var bounds = new SKRect(topCentre.X - gridSize * 0.25f, topCentre.Y, topCentre.X + gridSize * 0.25f,
                topCentre.Y + gridSize * 0.125f);

            AddDrawable(canvas =>
            {
                var flangePaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = flangeColor
                };
                canvas.DrawRect(bounds, flangePaint);
            });
        }

        /// <summary>
        /// Same width as the pipe flange but a quarter grid tall, and filled black.
        /// </summary>
        protected void CreateHInstrumentFlange(float gridSize, SKPoint topCentre)
        {
            var bounds = new SKRect(topCentre.X - gridSize * 0.25f, topCentre.Y, topCentre.X + gridSize * 0.25f,
                topCentre.Y + gridSize * 0.25f);

            AddDrawable(canvas =>
            {
                var flangePaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black
                };
                canvas.DrawRect(bounds, flangePaint);
            });
        }

        /// <summary>
        /// Draws a rectangle a quarter grid wide that ends at rightCentre and is half a grid tall,
        /// centred on it. For example, gridSize 40 at (100, 200) gives (90, 190)-(100, 210).
        /// </summary>
        protected void CreateVInstrumentFlange(float gridSize, SKPoint rightCentre)
        {
            var bounds = new SKRect(rightCentre.X - gridSize * 0.25f, rightCentre.Y - gridSize * 0.25f,
                rightCentre.X, rightCentre.Y + gridSize * 0.25f);

            AddDrawable(canvas =>
            {
                var flangePaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black
                };
                canvas.DrawRect(bounds, flangePaint);
            });
        }

        protected void CreateRectangle(SKColor color, SKRect rect, float strokeWidth)
        {
            AddDrawable(canvas =>
            {
                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = color,
                    StrokeWidth = strokeWidth
                };
                canvas.DrawRect(rect, paint);
            });
        }

        /// <summary>
        /// Draws a gray line with square caps at ZIndex 0, so it paints beneath default-layer
        /// shapes. The square caps extend each end by half the stroke width.
        /// </summary>
        protected void CreatePipe(SKPoint point1, SKPoint point2, float strokeWidth)
        {
            AddDrawable(canvas =>
            {
                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Gray,
                    StrokeWidth = strokeWidth,
                    StrokeCap = SKStrokeCap.Square
                };
                canvas.DrawLine(point1, point2, paint);
            }, 0);
        }

        /// <summary>
        /// Dash and gap are both interval long, starting at phase 0. Also drawn at ZIndex 0.
        /// </summary>
        protected void CreateDashed(SKPoint point1, SKPoint point2, float strokeWidth, float interval)
        {
            AddDrawable(canvas =>
            {
                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Gray,
                    StrokeWidth = strokeWidth,
                    PathEffect = SKPathEffect.CreateDash(new[] { interval, interval }, 0)
                };
                canvas.DrawLine(point1, point2, paint);
            }, 0);
        }

        /// <summary>
        /// The radius is used for both axes. The fill is drawn before the black border so the
        /// border stays visible.
        /// </summary>
        protected void CreateCircle(float centreX, float centreY, float radius, float strokeWidth, SKColor bgColour)
        {
            AddDrawable(canvas =>
            {
                var bgPaint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = bgColour
                };
                canvas.DrawOval(centreX, centreY, radius, radius, bgPaint);

                var borderPaint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = strokeWidth
                };
                canvas.DrawOval(centreX, centreY, radius, radius, borderPaint);
            });
        }

        protected void CreateLine(SKPoint start, SKPoint end, float strokeWidth)
        {
            AddDrawable(canvas =>
            {
                var bgPaint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = strokeWidth
                };
                canvas.DrawLine(start, end, bgPaint);
            });
        }

        /// <summary>
        /// The text is centred horizontally on point.X, and point.Y is the baseline, not the
        /// vertical centre.
        /// </summary>
        protected void CreateText(SKPoint point, string text, float textSize)
        {
            AddDrawable(canvas =>
            {
                var paint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black,
                    TextSize = textSize,
                    TextAlign = SKTextAlign.Center
                };

                canvas.DrawText(text, point, paint);
            });
        }

        /// <summary>
        /// The resource name is fileName after the DalroNia.Images prefix. It is looked up and
        /// decoded on every paint, and the bitmap is disposed straight after drawing.
        /// </summary>
        protected void CreateImage(string fileName, SKRect bounds)
        {
            AddDrawable(canvas =>
            {
                var name = $"DalroNia.Images.{fileName}";

                using (Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(name))
                {
                    using (var bitmap = SKBitmap.Decode(stream))
                        canvas.DrawBitmap(bitmap, bounds);
                }
            });
        }

        /// <summary>
        /// Raises RequestValue with this drawing as the sender. If there are no subscribers,
        /// nothing happens.
        /// </summary>
        protected void OnRequestValue(RequestValueArgs args)
        {
            RequestValue?.Invoke(this, args);
        }
    }
}
