// Stand-in for SkiaSharp.Views.Forms: the arguments and enums of SKCanvasView.Touch.
using System;

namespace SkiaSharp.Views.Forms
{
    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited,
        WheelChanged,
    }

    public enum SKTouchDeviceType
    {
        Touch,
        Mouse,
        Pen,
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
            DeviceType = SKTouchDeviceType.Touch;
        }

        public long Id { get; }

        public SKTouchAction ActionType { get; }

        public SKTouchDeviceType DeviceType { get; }

        /// <summary>Pixel location on the canvas.</summary>
        public SKPoint Location { get; }

        public bool InContact { get; }

        /// <summary>Set by a handler to keep receiving the rest of the gesture.</summary>
        public bool Handled { get; set; }

        public override string ToString() => $"{ActionType} #{Id} at {Location} (in contact: {InContact}, handled: {Handled})";
    }
}
