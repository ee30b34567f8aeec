/*
 * Keeps three SKPaint objects cached between paints so that Draw only reads state. The constructor
 * builds all three paints. Each setter compares the new value with the stored one, stores it,
 * rebuilds the paint that depends on it and calls Redraw. Draw takes its rectangle from
 * GetDrawingBounds and the text's horizontal position from GetTextXPosition, using the text
 * paint's alignment.
 */
using SkiaSharp;

namespace DalroNia.Drawing
{
    /// <summary>
    /// Filled, bordered rectangle with centred text; each style setter rebuilds only its own cached
    /// paint and asks for a redraw.
    /// </summary>
    public class Label : Control, IDrawable
    {
        /// <summary>
        /// These paints are owned by the label; each rebuild disposes the previous paint before
        /// replacing it.
        /// </summary>
        private SKPaint _borderPaint;
        private SKPaint _textPaint;
        private SKPaint _backgroundPaint;
        /// <summary>
        /// These defaults apply until a setter runs: a dark gray border 3 wide, and black text of
        /// size 10 on light gray.
        /// </summary>
        private SKColor _borderColor = SKColors.DarkGray;
        private SKColor _textColor = SKColors.Black;
        private SKColor _backgroundColor = SKColors.LightGray;
        private float _borderWidth = 3;
        private float _textSize = 10;
        private string _text;

        public string Text
        {
            get => _text;
            set
            {
                // An unchanged value returns early so no redraw is requested.
                if (_text == value) return;
                _text = value;
                Redraw();
            }
        }

        public SKColor BorderColor
        {
            get => _borderColor;
            set
            {
                // The equality check is exact, so setting the same colour again neither rebuilds
                // the paint nor asks for a redraw.
                if (_borderColor == value) return;
                _borderColor = value;
                CreateBorderPaint();
                Redraw();
            }
        }

        public float BorderWidth
        {
            get => _borderWidth;
            set
            {
                // Float comparison is exact; a value that differs only by rounding still counts as
                // a change and triggers a rebuild.
                if (_borderWidth == value) return;
                _borderWidth = value;
                CreateBorderPaint();
                Redraw();
            }
        }

        public SKColor TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value) return;
                _textColor = value;
                CreateTextPaint();
                Redraw();
            }
        }

        public SKColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor == value) return;
                _backgroundColor = value;
                CreateBackgroundPaint();
                Redraw();
            }
        }

        public float TextSize
        {
            get => _textSize;
            set
            {
                // Draw also reads _textSize for the baseline offset, so this setter keeps the
                // paint's size and that offset in step.
                if (_textSize == value) return;
                _textSize = value;
                CreateTextPaint();
                Redraw();
            }
        }

        /// <summary>
        /// Paints are built up front so Draw can run before any property is set.
        /// </summary>
        public Label(DrawingBase parent) : base(parent)
        {
            CreateBorderPaint();
            CreateTextPaint();
            CreateBackgroundPaint();
        }

        /// <summary>
        /// The paint reads the properties, so the backing field must be assigned before this is
        /// called, as every setter does.
        /// </summary>
        private void CreateBorderPaint()
        {
            _borderPaint?.Dispose();
            _borderPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = BorderColor,
                StrokeWidth = BorderWidth
            };
        }

        private void CreateBackgroundPaint()
        {
            _backgroundPaint?.Dispose();
            _backgroundPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = BackgroundColor
            };
        }

        private void CreateTextPaint()
        {
            _textPaint?.Dispose();
            _textPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = TextColor,
                TextSize = _textSize,
                TextAlign = SKTextAlign.Center
            };
        }

        public override void Draw(SKCanvas canvas)
        {
            // For bounds with MidY 50 and the default text size 10, the text baseline lands at 55.
            var bounds = GetDrawingBounds();

            // The fill is drawn first and the stroke second, so the background does not hide the
            // border; the text goes last, on top of both.
            canvas.DrawRect(bounds, _backgroundPaint);
            canvas.DrawRect(bounds, _borderPaint);
            // The baseline sits half the text size below the middle, which roughly centres the
            // glyphs vertically.
            canvas.DrawText(Text ?? string.Empty, new SKPoint(GetTextXPosition(bounds, _textPaint.TextAlign), bounds.MidY + _textSize / 2), _textPaint);
        }
    }
}
