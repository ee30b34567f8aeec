/*
 * Draws a touchable rounded button on a SkiaSharp canvas and turns a release into a tap. Each
 * colour, alignment and size lives in a backing field that feeds a cached SKPaint. A setter that
 * changes a value rebuilds only the paints that read it, then calls Redraw, so Draw only picks
 * from paints that already exist. Touch input arrives through OnHit, which sets Active while the
 * button is pressed; on release it runs Action and then raises Tapped. Draw layers three rounded
 * rectangles from the inherited drawing bounds and places the text inside the content bounds.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;


namespace DalroNia.Drawing
{
    /// <summary>
    /// Pill-shaped button drawn as a border, a shadow band and a fill; Tapped fires on release.
    /// </summary>
    public class RoundedButton : Control
    {
        /// <summary>
        /// Draw reads this to choose the active fill when the button is enabled. OnHit sets it true
        /// on Pressed and false on any other action. Being an auto-property, setting it does not
        /// call Redraw by itself.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Optional callback run on release, before any Tapped handler; a null value is skipped.
        /// </summary>
        public Action Action { get; set; }

        /// <summary>
        /// Raised only from a Released touch, with this button as sender and empty EventArgs.
        /// </summary>
        public event EventHandler Tapped;

        /// <summary>
        /// The paint builders read these backing fields. The constructor builds every paint from
        /// these defaults before an object initializer sets any property.
        /// </summary>
        private SKColor _defaultColor = SKColors.White;
        private SKColor _activeColor =  SKColors.Red;
        private SKColor _disabledColor = SKColors.Gray;
        private SKColor _borderColor = SKColors.Gray;
        private SKColor _textColor = SKColors.Gray;
        private SKColor _shadowColor = SKColors.LightGray;
        private SKTextAlign _textAlign = SKTextAlign.Center;
        private float _textSize = 10f;
        /// <summary>
        /// Sets the border stroke, the shadow stroke and every inset in Draw, so changing it moves
        /// all three layers.
        /// </summary>
        private float _borderWidth = 3;

        /// <summary>
        /// The button owns these paints: each builder disposes the previous instance before
        /// replacing it.
        /// </summary>
        private SKPaint _defaultPaint;
        private SKPaint _activePaint;
        private SKPaint _disabledPaint;
        private SKPaint _borderPaint;
        private SKPaint _textPaint;
        /// <summary>
        /// Holds the shadow band paint; CreateShadowPaint fills it from _shadowColor and Draw uses
        /// it for the light round rect.
        /// </summary>
        private SKPaint _lightPaint;

        private string _text;

        /// <summary>
        /// Builds all six paints up front, so Draw has a paint for every layer even if no property
        /// is ever set. Unlike RoundedLabel, it turns HitTestEnabled on.
        /// </summary>
        public RoundedButton(DrawingBase parent) : base(parent)
        {
            HitTestEnabled = true;

            CreateDefaultPaint();
            CreateActivePaint();
            CreateDisabledPaint();
            CreateBorderPaint();
            CreateShadowPaint();
            CreateTextPaint();
        }
        
        /// <summary>
        /// Setters skip Redraw when the value is unchanged, to avoid needless repaints.
        /// </summary>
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

        public SKColor DefaultColor
        {
            get => _defaultColor;
            set
            {
                if (_defaultColor == value)
                {
                    return;
                }

                _defaultColor = value;
                CreateDefaultPaint();
                Redraw();
            }
        }

        public SKColor ActiveColor
        {
            get => _activeColor;
            set
            {
                if (_activeColor == value)
                {
                    return;
                }

                _activeColor = value;
                CreateActivePaint();
                Redraw();
            }
        }

        public SKColor DisabledColor
        {
            get => _disabledColor;
            set
            {
                if (_disabledColor == value)
                {
                    return;
                }

                _disabledColor = value;
                CreateDisabledPaint();
                Redraw();
            }
        }

        public SKColor BorderColor
        {
            get => _borderColor;
            set
            {
                if (_borderColor == value)
                {
                    return;
                }

                _borderColor = value;
                CreateBorderPaint();
                Redraw();
            }
        }

        public SKColor ShadowColor
        {
            get => _shadowColor;
            set
            {
                if (_shadowColor == value)
                {
                    return;
                }

                _shadowColor = value;
                CreateShadowPaint();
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

        /// <summary>
        /// Width feeds both the border and shadow paints, so both are rebuilt.
        /// </summary>
        public float BorderWidth
        {
            get => _borderWidth;
            set
            {
                if (_borderWidth == value)
                {
                    return;
                }

                _borderWidth = value;
                CreateBorderPaint();
                CreateShadowPaint();
                Redraw();
            }
        }

        private void CreateDefaultPaint()
        {
            _defaultPaint?.Dispose();
            _defaultPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = DefaultColor
            };
        }

        private void CreateActivePaint()
        {
            _activePaint?.Dispose();
            _activePaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = ActiveColor
            };
        }

        private void CreateDisabledPaint()
        {
            _disabledPaint?.Dispose();
            _disabledPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = DisabledColor
            };
        }

        private void CreateBorderPaint()
        {
            _borderPaint?.Dispose();
            _borderPaint = new SKPaint()
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = BorderColor,
                StrokeWidth = BorderWidth
            };
        }
        
        /// <summary>
        /// Writes to _lightPaint rather than a field named for the shadow, and reads the
        /// _shadowColor field directly.
        /// </summary>
        private void CreateShadowPaint()
        {
            _lightPaint?.Dispose();
            _lightPaint = new SKPaint()
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = _shadowColor,
                StrokeWidth = BorderWidth
            };
        }

        private void CreateTextPaint()
        {
            // Takes the old typeface from the paint before disposing the paint, because it cannot
            // be reached afterwards. Each rebuild asks FromFamilyName for a new bold italic
            // Helvetica typeface.
            _textPaint?.Typeface?.Dispose();
            _textPaint?.Dispose();
            _textPaint = new SKPaint()
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = TextColor,
                TextSize = TextSize,
                TextAlign = TextAlign,
                Typeface = SKTypeface.FromFamilyName("Helvetica", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Italic)
            };
        }

        public override void Draw(SKCanvas canvas)
        {
            // Example with bounds 0,0,200,60 and BorderWidth 3: the outer shape spans y 0 to 60,
            // the shadow 6 to 57 and the fill 3 to 54, all with radius 30. That leaves a 3 px
            // shadow band at y 54 to 57 above a 3 px border at the bottom, while the fill hides
            // the shadow at the top.
            var bounds = GetDrawingBounds();
            // Half the height as radius makes fully rounded ends.
            var radius = bounds.Height / 2;

            // The fill is lifted two border widths from the bottom so the shadow shows as a bottom
            // edge.
            using var inner = new SKRoundRect(new SKRect(bounds.Left + BorderWidth, bounds.Top + BorderWidth,
                bounds.Right - BorderWidth,
                bounds.Bottom - 2 * BorderWidth), radius, radius);

            using var outer = new SKRoundRect(new SKRect(bounds.Left, bounds.Top,
                bounds.Right,
                bounds.Bottom), radius, radius);

            // Paint order is border, then shadow, then fill; each layer covers part of the one
            // before.
            canvas.DrawRoundRect(outer, _borderPaint);

            using var light = new SKRoundRect(new SKRect(bounds.Left + BorderWidth, bounds.Top + (2 * BorderWidth),
                bounds.Right - BorderWidth,
                bounds.Bottom - BorderWidth), radius, radius);

            canvas.DrawRoundRect(light, _lightPaint);

            // Disabled takes priority over Active.
            if (!IsEnabled)
            {
                canvas.DrawRoundRect(inner, _disabledPaint);
            }
            else if(Active)
            {
                canvas.DrawRoundRect(inner, _activePaint);
            }
            else
            {
                canvas.DrawRoundRect(inner, _defaultPaint);
            }

            // For null, empty or whitespace text, Draw skips the text pass and paints only the
            // three shapes.
            if (!string.IsNullOrWhiteSpace(Text))
            {
                DrawText(canvas, GetContentBounds());
            }
        }

        private void DrawText(SKCanvas canvas, SKRect drawingBounds)
        {
          // The baseline sits half the text size below the middle of the content bounds. For
          // example, TextSize 45 with a midpoint at y 100 puts the baseline at 122.5.
          // GetTextXPosition uses the paint's alignment to find x.
          canvas.DrawText(Text, new SKPoint(
              GetTextXPosition(drawingBounds, _textPaint.TextAlign), 
                drawingBounds.MidY + (_textSize / 2)), _textPaint);
        }

        protected override void OnHit(SKTouchAction action)
        {
            // Any action other than Pressed clears Active, so the red fill shows only while held.
            Active = action == SKTouchAction.Pressed;

            // Every action other than Released stops here, after Active has been updated.
            if (action != SKTouchAction.Released)
            {
                return;
            }
            
            // Action runs before Tapped subscribers.
            Action?.Invoke();
            OnTapped();
        }

        private void OnTapped()
        {
            // The null-conditional call reads the event delegate once, so it skips the call when
            // there are no subscribers.
            Tapped?.Invoke(this, new EventArgs());
        }
    }
}
