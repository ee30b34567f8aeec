using SkiaSharp;

namespace DalroNia.Drawing
{
    /// <summary>
    /// Something that can be drawn on the canvas, with visibility and stacking order.
    /// A single element painted onto a shared SKCanvas through Draw.
    /// </summary>
    public interface IDrawable
    {
        bool IsVisible { get; set; }
        int ZIndex { get; set; }
        void Draw(SKCanvas canvas);
    }
}
