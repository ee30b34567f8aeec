/*
 * Fills a rectangle with one colour through a cached SKPaint. The colour setter rebuilds that
 * paint and calls Redraw only when the colour changes.
 */
using SkiaSharp;

namespace DalroNia.Drawing
{
    /// <summary>
    /// Fills its layout bounds with one colour; used as a background strip.
    /// </summary>
    public class SolidRectangle : Control
    {
        private SKColor _backgroundColor = SKColors.White;
        private SKPaint _backgroundPaint;

        /// <summary>
        /// Builds the paint up front, so Draw works even if BackgroundColor is never set; the
        /// default is white.
        /// </summary>
        public SolidRectangle(DrawingBase parent) : base(parent)
        {
            CreateBackgroundPaint();
        }
        public SKColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor == value)
                {
                    return;
                }

                _backgroundColor = value;
                CreateBackgroundPaint();
                Redraw();
            }
        }


        private void CreateBackgroundPaint()
        {
            _backgroundPaint?.Dispose();
            _backgroundPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = BackgroundColor };
        }

        public override void Draw(SKCanvas canvas)
        {
            var bounds = GetDrawingBounds();
            // Fills the whole drawing bounds with square corners and draws no text.
            canvas.DrawRect(bounds, _backgroundPaint);
        }
    }
}
