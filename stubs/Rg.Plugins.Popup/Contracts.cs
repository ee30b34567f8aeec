// Stand-in for Rg.Plugins.Popup (Contracts): the popup navigation and animation contracts.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>An animation a PopupPage is shown and hidden with.</summary>
    public interface IPopupAnimation
    {
    }

    public interface IPopupNavigation
    {
        /// <summary>Open popups, bottom first; the last one is on top.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        /// <summary>Raised after a popup left the stack (closed by code, back or a background tap).</summary>
        event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>Raised after every change of PopupStack, for the host that draws the popups.</summary>
        event EventHandler Changed;

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}
