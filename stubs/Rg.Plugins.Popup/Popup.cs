// Stand-in for Rg.Plugins.Popup (Android entry point): Init from the activity and hardware back for popups.
using System;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        private static object _context;

        /// <summary>Called once by the activity before any popup opens.</summary>
        public static void Init(object context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        internal static void EnsureInitialized()
        {
            if (_context == null)
                throw new InvalidOperationException("You must call Rg.Plugins.Popup.Popup.Init() prior to using it.");
        }

        /// <summary>
        /// Hardware back. With a popup open, the top popup gets the press; unless it handles it, it is
        /// closed. Returns true then. With no popup, calls backPressedHandler and returns false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var navigation = PopupNavigation.Instance;
            var stack = navigation.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                if (!top.SendBackButtonPressed())
                    navigation.RemovePageAsync(top);
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
