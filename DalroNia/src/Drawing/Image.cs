/*
 * An image control that reloads an embedded bitmap whenever its Filename changes, disposes the
 * previous bitmap, asks the parent drawing to repaint, and draws the bitmap into the control's
 * drawing bounds.
 */
using System.IO;
using System.Reflection;
using SkiaSharp;

namespace DalroNia.Drawing
{
    public class Image : Control, IDrawable
    {
        private SKBitmap _bitmap;
        private string _fileName;

        public string Filename
        {
            get => _fileName;
            set
            {
                // Assigning the same name skips both the reload and the repaint.
                if (_fileName == value) return;
                _fileName = value;
                CreateBitmap();
                Redraw();
            }
        }

        public Image(DrawingBase parent) : base(parent)
        {
           
        }

        private void CreateBitmap()
        {
            var name = $"DalroNia.Images.{Filename}";

            using (Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(name))
            {
                _bitmap?.Dispose();
                _bitmap = SKBitmap.Decode(stream);
            }
        }

        public override void Draw(SKCanvas canvas)
        {
            var bounds = GetDrawingBounds();
            canvas.DrawBitmap(_bitmap, bounds);
        }
    }
}
