// Stand-in for Rg.Plugins.Popup (Services): the popup stack; the host reads it to draw popups over the page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object _lock = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_lock) return _stack.ToArray(); }
        }

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public event EventHandler Changed;

        /// <summary>
        /// Completes at once and ignores animate, unlike the library, whose PushAsync runs the
        /// popup's appearing animation before its task completes.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            Popup.EnsureInitialized();

            lock (_lock)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has already been pushed.");
                _stack.Add(page);
            }

            // Parented to the application so app-level resources reach the popup.
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;

            Changed?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_lock)
            {
                if (_stack.Count == 0)
                    throw new InvalidOperationException("No popup to pop.");
                top = _stack[_stack.Count - 1];
            }

            return RemovePageAsync(top, animate);
        }

        /// <summary>
        /// Likewise returns a completed task and plays no disappearing animation; animate only
        /// travels on to the Popped arguments.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            lock (_lock)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page is not in the popup stack.");
            }

            if (page.Parent == Application.Current)
                page.Parent = null;

            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            Changed?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }
}
