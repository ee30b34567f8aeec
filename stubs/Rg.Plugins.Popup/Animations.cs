// Stand-in for Rg.Plugins.Popup (Animations, Enums): the animation settings a PopupPage carries (the text phone does not animate).
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>The popup slides in from PositionIn and out towards PositionOut.</summary>
    public class MoveAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;
    }
}
