/*
 * Base for positioned controls on a drawing: LayoutBounds places a control on the canvas, Margin
 * shrinks it to the drawing bounds, and Padding shrinks that to the content bounds. HitTest
 * compares a touch point with the layout bounds shifted horizontally by offsetX and calls OnHit on
 * a hit. Redraw asks the parent drawing to repaint unless RedrawEnabled is off.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DalroNia.Drawing
{
    public abstract class Control : Drawable
    {
        protected DrawingBase _parent;

        public string Id { get; set; }
        public SKRect LayoutBounds { get; set; }
        public Thickness Margin { get; set; }
        public Thickness Padding { get; set; }
        public bool HitTestEnabled { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool RedrawEnabled { get; set; } = true;

        public Control(DrawingBase parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// For example, bounds (0, 0, 100, 50) with a margin of 5 give (5, 5, 95, 45), and a
        /// padding of 10 then gives content bounds (15, 15, 85, 35); the Thickness values are
        /// doubles cast to float.
        /// </summary>
        protected SKRect GetDrawingBounds()
        {
            return new SKRect(
                LayoutBounds.Left + (float)Margin.Left,
                LayoutBounds.Top + (float)Margin.Top,
                LayoutBounds.Right - (float)Margin.Right,
                LayoutBounds.Bottom - (float)Margin.Bottom
            );
        }

        protected SKRect GetContentBounds()
        {
            var drawingBounds = GetDrawingBounds();

            return new SKRect(
                drawingBounds.Left + (float)Padding.Left,
                drawingBounds.Top + (float)Padding.Top,
                drawingBounds.Right - (float)Padding.Right,
                drawingBounds.Bottom - (float)Padding.Bottom
            );
        }

        /// <summary>
        /// Returns the x anchor that matches the SKPaint text alignment; any other alignment value
        /// gives 0.
        /// </summary>
        protected float GetTextXPosition(SKRect drawingBounds, SKTextAlign textAlignment)
        {
            switch (textAlignment)
            {
                case SKTextAlign.Left:
                    return drawingBounds.Left;
                case SKTextAlign.Center:
                    return drawingBounds.MidX;
                case SKTextAlign.Right:
                    return drawingBounds.Right;
            }

            return 0;
        }

        public bool HitTest(SKPoint hitPoint, SKTouchAction action, float offsetX)
        {
            // Edges count as inside, and either ordering of left and right or of top and bottom is
            // accepted; only X is shifted, so bounds 50 to 100 with offsetX 200 match X from 250
            // to 300.
            var hit = (hitPoint.X <= LayoutBounds.Right + offsetX && hitPoint.X >= LayoutBounds.Left + offsetX || hitPoint.X <= LayoutBounds.Left + offsetX && hitPoint.X >= LayoutBounds.Right + offsetX)                
                && (hitPoint.Y <= LayoutBounds.Top && hitPoint.Y >= LayoutBounds.Bottom || hitPoint.Y <= LayoutBounds.Bottom && hitPoint.Y >= LayoutBounds.Top);
            if (hit)
            {
                OnHit(action);
            }

            return hit;
        }

        protected virtual void OnHit(SKTouchAction action)
        {
            // no implementation required
        }

        protected void Redraw()
        {
            if (RedrawEnabled)
            {
                _parent.Redraw();
            }
        }
    }
}
