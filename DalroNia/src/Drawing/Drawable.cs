/*
 * A drawable whose painting is supplied as a delegate; Draw calls DrawAction, so it must be set
 * before drawing.
 */
using SkiaSharp;
using System;

namespace DalroNia.Drawing
{
    public class Drawable : IDrawable
    {        
        public Action<SKCanvas> DrawAction { get; set; }
        public int ZIndex { get; set; }

        public bool IsVisible { get; set; } = true;

        public virtual void Draw(SKCanvas canvas)
        {
            DrawAction(canvas);
        }
    }
}
