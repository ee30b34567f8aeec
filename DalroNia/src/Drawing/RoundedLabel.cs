/*
 * Draws read-only text on a rounded background with SkiaSharp. Text colour, alignment and size
 * feed one cached text paint, and the background colour feeds a fill paint. Each setter rebuilds
 * the paint it affects and calls Redraw only when the value changes. Draw reuses those paints on
 * every pass.
 */
using SkiaSharp;

namespace DalroNia.Drawing
{
    /// <summary>
    /// Pill-shaped text label with no hit testing.
    /// </summary>
    public class RoundedLabel : Control
    {
        /// <summary>
        /// Defaults are black, centred text at size 10 on the parsed background colour.
        /// </summary>
        private SKColor _textColor = SKColors.Black;
        private SKColor _backgroundColor = SKColor.Parse("#D8E4E0");
        private SKTextAlign _textAlign = SKTextAlign.Center;
        private float _textSize = 10f;

        private SKPaint _textPaint;
        private SKPaint _backgroundPaint;

        private string _text;

        /// <summary>
        /// Builds both paints before any initializer property runs, so Draw has them even when no
        /// property is set.
        /// </summary>
        public RoundedLabel(DrawingBase parent) : base(parent)
        {
            CreateTextPaint();
            CreateBackgroundPaint();
        }

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value)
                {
                    return;
                }
                _text = value;
                Redraw();
            }
        }

        public SKColor TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value)
                {
                    return;
                }

                _textColor = value;
                CreateTextPaint();
                Redraw();
            }
        }

        public SKTextAlign TextAlign
        {
            get => _textAlign;
            set
            {
                if (_textAlign == value)
                {
                    return;
                }

                _textAlign = value;
                CreateTextPaint();
                Redraw();
            }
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

        public float TextSize
        {
            get => _textSize;
            set
            {
                if (_textSize == value)
                {
                    return;
                }

                _textSize = value;
                CreateTextPaint();
                Redraw();
            }
        }


        private void CreateBackgroundPaint()
        {
            _backgroundPaint?.Dispose();
            _backgroundPaint = new SKPaint() {Style = SKPaintStyle.Fill, Color = BackgroundColor};
        }

        private void CreateTextPaint()
        {
            // Disposes the previous paint's typeface first, because it cannot be reached once that
            // paint is disposed. Each rebuild creates a new bold italic Helvetica typeface.
            _textPaint?.Typeface?.Dispose();
            _textPaint?.Dispose();
            _textPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = TextColor,
                TextSize = _textSize,
                TextAlign = TextAlign,
                Typeface = SKTypeface.FromFamilyName("Helvetica", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Italic)
            };
        }

        public override void Draw(SKCanvas canvas)
        {
            var bounds = GetDrawingBounds();
            // Half the height as radius makes fully rounded ends.
            var radius = bounds.Height / 2;

            // Fills the whole drawing bounds with no border or inset, unlike the three layers of
            // RoundedButton.
            using var background = new SKRoundRect(bounds, radius, radius);
            canvas.DrawRoundRect(background, _backgroundPaint);

            // Empty or whitespace text draws only the background.
            if (!string.IsNullOrWhiteSpace(Text))
            {
                DrawText(canvas, GetContentBounds());
            }
        }

        private void DrawText(SKCanvas canvas, SKRect drawingBounds)
        {
          // The baseline is half the text size below the midpoint of the content bounds; size 45
          // with a midpoint at y 200 gives 222.5.
          canvas.DrawText(Text, new SKPoint(
              GetTextXPosition(drawingBounds, _textPaint.TextAlign), 
              drawingBounds.MidY + (_textSize / 2)), _textPaint);
        }
    }
}
