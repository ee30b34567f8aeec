/*
 * Contract for a Skia canvas drawing that receives touch and paint events, asks for Pressure,
 * Temperature or Mcu values through RequestValue, and receives them via OnValue.
 */
using DalroNia.Models.Bluetooth;
using SkiaSharp.Views.Forms;
using System;

namespace DalroNia.Drawing
{
    public enum RequestType
    {
        Pressure,
        Temperature,
        Mcu
    }
    public interface IDrawing
    {
        event EventHandler<RequestValueArgs> RequestValue;
        void OnValue(ValueResult result);
        SKCanvasView CanvasView { get; set; }
        void OnTouch(SKTouchEventArgs args);
        void OnPaint(SKPaintSurfaceEventArgs args);
        void Reset();
        void ResetDrawing();
    }
}
