/*
 * A clickable rectangle drawn with a bevel and centred text. Each appearance property stores its
 * value, rebuilds the one SKPaint that depends on it and calls Redraw, which reaches the parent
 * drawing only while RedrawEnabled is true. Draw reads those paints on every paint and picks the
 * fill from IsEnabled and then Active. Control.HitTest passes touches that land inside the layout
 * bounds to OnHit. On press, OnHit turns Active on; on release, it turns Active off, runs Action
 * and then raises Tapped.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;

namespace DalroNia.Drawing
{
    /// <summary>
    /// A rectangular control drawn with a bevel: light top and left edges, and darker bottom and
    /// right edges.
    /// </summary>
    public class Button : Control, IDrawable
    {
        /// <summary>
        /// Written by OnHit on every hit. It picks the red fill in Draw only while IsEnabled is
        /// true, and its setter does not request a redraw, so the new fill shows at the next paint.
        /// </summary>
        public bool Active { get; set; }

        public event EventHandler Tapped;
        /// <summary>
        /// An optional callback invoked on release just before the Tapped subscribers; a null value
        /// is skipped.
        /// </summary>
        public Action Action { get; set; }        

        /// <summary>
        /// The button owns these paints. Each Create method disposes the old instance before
        /// building its replacement, so only one paint of each kind is alive at a time.
        /// </summary>
        private SKPaint _defaultPaint;
        private SKPaint _activePaint;
        private SKPaint _disabledPaint;
        private SKPaint _borderPaint;
        private SKPaint _textPaint;
        private SKPaint _lightPaint;

        private SKColor _defaultColor = SKColors.White;
        public SKColor DefaultColor
        {
            get => _defaultColor;
            set
            {
                // Each appearance setter skips its work when the value is unchanged, and otherwise
                // rebuilds only the affected paint before redrawing.
                if (_defaultColor == value)
                {
                    return;
                }

                _defaultColor = value;
                CreateDefaultPaint();
                Redraw();
            }
        }

        private SKColor _activeColor = SKColors.Red;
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

        private SKColor _disabledColor = SKColors.Gray;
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

        private SKColor _borderColor = SKColors.Gray;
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

        private SKColor _textColor = SKColors.Gray;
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

        /// <summary>
        /// This value sets both the text paint size and the baseline offset in DrawText, so
        /// changing it moves the text as well as resizing it.
        /// </summary>
        private float _textSize = 10;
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
        /// This has no public setter, so the light bevel edges keep this colour for the life of the
        /// button.
        /// </summary>
        private SKColor _lightColor = SKColors.LightGray;

        private float _borderWidth = 3;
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
                // Both stroke paints use the border width, so both must be rebuilt.
                CreateLightPaint();
                Redraw();
            }
        }

        /// <summary>
        /// Null or whitespace text is stored as given, but Draw then skips drawing text altogether.
        /// </summary>
        private string _text;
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

        /// <summary>
        /// Paints are built in the constructor so that Draw never sees a null paint.
        /// </summary>
        public Button(DrawingBase parent) : base(parent)
        {
            HitTestEnabled = true;
            CreateDefaultPaint();
            CreateActivePaint();
            CreateDisabledPaint();
            CreateBorderPaint();
            CreateLightPaint();
            CreateTextPaint();
        }

        /// <summary>
        /// This reads the DefaultColor property, so the setter must assign the field before calling
        /// it; each other Create method follows the same order with its own property.
        /// </summary>
        private void CreateDefaultPaint()
        {
            _defaultPaint?.Dispose();
            _defaultPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = DefaultColor,
            };
        }

        private void CreateActivePaint()
        {
            _activePaint?.Dispose();
            _activePaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = ActiveColor,
            };
        }

        private void CreateDisabledPaint()
        {
            _disabledPaint?.Dispose();
            _disabledPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = DisabledColor,
            };
        }

        private void CreateBorderPaint()
        {
            _borderPaint?.Dispose();
            _borderPaint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = BorderColor,
                StrokeWidth = BorderWidth
            };
        }

        private void CreateLightPaint()
        {
            _lightPaint?.Dispose();
            _lightPaint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = _lightColor,
                StrokeWidth = BorderWidth
            };
        }
        /// <summary>
        /// The alignment is fixed at Center here, so GetTextXPosition returns the horizontal middle
        /// of the bounds.
        /// </summary>
        private void CreateTextPaint()
        {
            _textPaint?.Dispose();
            _textPaint = new SKPaint()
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
            // These are the layout bounds less the Margin. Padding is not applied anywhere in this
            // drawing.
            var b = GetDrawingBounds();
            
            // Disabled takes priority over active.
            if (!IsEnabled)
            {
                canvas.DrawRect(b, _disabledPaint);
            }
            else if (Active)
            {
                canvas.DrawRect(b, _activePaint);
            }
            else
            {
                canvas.DrawRect(b, _defaultPaint);
            }
            
            // The lines are inset by the stroke width so the bevel sits inside the outer border.
            canvas.DrawLine(new SKPoint(b.Left + _borderPaint.StrokeWidth, b.Top + _borderPaint.StrokeWidth), new SKPoint(b.Right - _borderPaint.StrokeWidth, b.Top + _borderPaint.StrokeWidth), _lightPaint);
            canvas.DrawLine(new SKPoint(b.Left + _borderPaint.StrokeWidth, b.Top + _borderPaint.StrokeWidth), new SKPoint(b.Left + _borderPaint.StrokeWidth, b.Bottom - _borderPaint.StrokeWidth), _lightPaint);
            canvas.DrawLine(new SKPoint(b.Left + _borderPaint.StrokeWidth, b.Bottom - _borderPaint.StrokeWidth), new SKPoint(b.Right - _borderPaint.StrokeWidth, b.Bottom - _borderPaint.StrokeWidth), _borderPaint);
            canvas.DrawLine(new SKPoint(b.Right - _borderPaint.StrokeWidth, b.Top + _borderPaint.StrokeWidth), new SKPoint(b.Right - _borderPaint.StrokeWidth, b.Bottom - _borderPaint.StrokeWidth), _borderPaint);

            // The outline is stroked last so it covers the edges of the fill and bevel. Because a
            // stroke is centred on the rectangle edge, half of BorderWidth falls outside b.
            canvas.DrawRect(b, _borderPaint);
            
            if(!string.IsNullOrWhiteSpace(Text))
            {
                DrawText(canvas, b);
            }
        }

        private void DrawText(SKCanvas canvas, SKRect drawingBounds)
        {
            // The baseline sits half the text size below the vertical centre, so the glyphs appear
            // roughly centred. For example, bounds from 0 to 40 with a text size of 10 put the
            // baseline at 25.
            canvas.DrawText(Text,
                 new SKPoint(GetTextXPosition(drawingBounds, _textPaint.TextAlign),
                             drawingBounds.MidY + _textSize / 2),
                 _textPaint);
        }

        protected override void OnHit(SKTouchAction action)
        {
            // Pressed turns the highlight on, and every other action turns it off.
            Active = action == SKTouchAction.Pressed;
            
            // Action runs before the Tapped subscribers, on release only.
            if (action == SKTouchAction.Released)
            {
                // Action runs before Tapped is raised, so an exception thrown by Action means
                // Tapped is not raised for that release.
                Action?.Invoke();
                OnTapped();
            }
        }

        private void OnTapped()
        {
            // Raised with this button as the sender and empty event data. With no subscribers, the
            // null-conditional call makes this do nothing.
            Tapped?.Invoke(this, new EventArgs());
        }
    }
}
