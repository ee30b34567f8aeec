// Stand-in for SkiaSharp.Views.Forms: SKCanvasView, painted and touched by the host program instead of a platform renderer.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// A view drawn with SkiaSharp. There is no platform renderer: the host asks for a picture with
    /// <see cref="Paint(int, int)"/> and delivers touches with <see cref="SendTouch"/>.
    /// </summary>
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        private readonly object _paintLock = new object();

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>Pixel size of the last surface painted (empty until the host paints).</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>True after InvalidateSurface until the next Paint.</summary>
        public bool IsInvalidated { get; private set; } = true;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        /// <summary>Host-facing: raised by InvalidateSurface so the host can repaint.</summary>
        public event EventHandler SurfaceInvalidated;

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            Touch?.Invoke(this, e);
        }

        /// <summary>Asks for a repaint: marks the canvas dirty and tells the host.</summary>
        public void InvalidateSurface()
        {
            IsInvalidated = true;
            SurfaceInvalidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Host-facing: creates a raster surface of width x height pixels (premultiplied, platform
        /// colour type), raises OnPaintSurface with it, remembers the size as CanvasSize and returns a
        /// snapshot of what was drawn.
        /// </summary>
        public SKImage Paint(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height), "The canvas needs a positive pixel size.");

            lock (_paintLock)
            {
                var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                using (var surface = SKSurface.Create(info))
                {
                    if (surface == null)
                        throw new InvalidOperationException("SkiaSharp could not create a raster surface of " + width + "x" + height + ".");
                    CanvasSize = new SKSize(width, height);
                    IsInvalidated = false;
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                    return surface.Snapshot();
                }
            }
        }

        /// <summary>
        /// Host-facing: delivers one touch at a pixel location of the canvas. Raises OnTouch only when
        /// EnableTouchEvents is true; returns whether a handler set Handled.
        /// </summary>
        public bool SendTouch(SKTouchAction action, SKPoint location, long id = 0, bool inContact = true)
        {
            if (!EnableTouchEvents)
                return false;
            var args = new SKTouchEventArgs(id, action, location, inContact);
            OnTouch(args);
            return args.Handled;
        }

        /// <summary>
        /// Host-facing: a tap is Pressed then Released at the same place, as a finger gives it.
        /// Returns whether either touch was handled.
        /// </summary>
        public bool SendTap(SKPoint location, long id = 0)
        {
            var pressed = SendTouch(SKTouchAction.Pressed, location, id, true);
            var released = SendTouch(SKTouchAction.Released, location, id, false);
            return pressed || released;
        }
    }
}
