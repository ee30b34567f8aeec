/*
 * Draws a round radio button on a Skia canvas: an outer ring colored by selection and enabled
 * state, and a filled dot when the control is both enabled and selected. A change to IsEnabled or
 * IsSelected rebuilds the ring paint and invalidates the surface, which brings a repaint. The
 * ring's stroke width is one eighth of the surface width; it is recomputed while painting, and the
 * ring paint is rebuilt when it differs.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalroNia.Controls
{
    public class RadioButton : SKCanvasView
    {
        /// <summary>
        /// Two-way by default, so a binding source follows the value whenever the control itself
        /// sets IsSelected.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected),
                                    typeof(bool),
                                    typeof(RadioButton),
                                    false,
                                    defaultBindingMode: BindingMode.TwoWay);
        
        SKColor _activeColor = SKColors.Red;
        SKColor _disabledColor = SKColors.LightGray;
        SKColor _inactiveColor = SKColors.Gray;

        SKPaint _borderPaint;
                
        SKPaint _innerPaint;
        
        float _borderWidth;

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public RadioButton()
        {
            CreateInnerPaint();
        }
                
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(IsEnabled):
                    CreateBorderPaint();
                    Redraw();
                    break;

                case nameof(IsSelected):
                    CreateBorderPaint();
                    Redraw();
                    break;
            }
        }
        /// <summary>
        /// Graphics paint event called automatically
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKCanvas canvas = e.Surface.Canvas;
            SKRectI rect = e.Info.Rect;
            float calculatedBorderWidth = rect.Width / 8f;
            // Example: a 64-pixel-wide surface gives an 8-pixel stroke; the paint is rebuilt only
            // when this width changes, as on the first paint or a resize.
            if (_borderWidth != calculatedBorderWidth)
            {
                _borderWidth = calculatedBorderWidth;
                CreateBorderPaint();
            }
            canvas.Clear();
            // Radii shrink by half the stroke because the stroke is centered on the oval's edge,
            // which keeps it inside the surface.
            canvas.DrawOval(rect.MidX, rect.MidY, rect.MidX - _borderWidth / 2, rect.MidY - _borderWidth / 2, _borderPaint);

            // Draw the inner part if enabled and checked
            if (IsEnabled && IsSelected)
            {
                // The dot's radius leaves a gap of two stroke widths from the surface edge, so it
                // sits inside the ring.
                canvas.DrawOval(rect.MidX, rect.MidY, rect.MidX- 2* _borderWidth, rect.MidY- 2 * _borderWidth, _innerPaint);
            }
        }
        /// <summary>
        /// Request canvas to update callling OnPaintSurface
        /// </summary>
        private void Redraw()
        {
            InvalidateSurface();
        }
        /// <summary>
        /// Methos that creates border circle unner or active color depending of IsEnabled and IsSelected state
        /// </summary>
        private void CreateBorderPaint()
        {
            _borderPaint?.Dispose();
            // Selection takes priority: a selected but disabled button gets the active ring color,
            // though no dot is drawn.
            _borderPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = IsSelected ?
                            _activeColor : IsEnabled ? _inactiveColor : _disabledColor,
                StrokeWidth = _borderWidth
            };
        }
        private void CreateInnerPaint()
        {
            _innerPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = _activeColor
            };
        }
    }
}
