using SkiaSharp;

namespace DalroNia.Drawing
{
    /// <summary>
    /// A single element painted onto a shared SKCanvas through Draw.
    /// </summary>
    public interface IDrawable
    {
        int ZIndex { get; set; }
        void Draw(SKCanvas canvas);
        bool IsVisible { get; set; }
    }
}
