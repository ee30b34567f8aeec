/*
 * Control that fills an oval inscribed in its drawing bounds with one colour, white by default.
 * The fill paint is rebuilt, disposing the old one, and a redraw requested only when
 * BackgroundColor actually changes.
 */
using SkiaSharp;

namespace DalroNia.Drawing
{
    public class SolidOval : Control
    {
        private SKColor _backgroundColor = SKColors.White;
        private SKPaint _backgroundPaint;

        public SolidOval(DrawingBase parent) : base(parent) 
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
            // The centre is the bounds midpoint and the radii are half the width and height, so
            // bounds 0,0,100,50 give an oval centred at 50,25 with radii 50 and 25.
            canvas.DrawOval(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2, bounds.Width / 2, bounds.Height / 2, _backgroundPaint);
        }
    }
}
