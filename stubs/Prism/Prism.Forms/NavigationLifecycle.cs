// Stand-in for Prism (Prism.Forms, Prism.Navigation): INavigationAware/IDestructible calls, also for pages popped by back or a background tap.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Prism.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Every pop (GoBackAsync, hardware back through Xamarin.Forms or Popup.SendBackPressed, a popup's
    /// background tap) goes through the Popped events below, so the callbacks are the same for all:
    /// OnNavigatedFrom on the page that leaves, OnNavigatedTo on the page revealed, Destroy on the one that left.
    /// </summary>
    internal static class NavigationLifecycle
    {
        private sealed class PendingPop
        {
            public INavigationParameters Parameters;
            public bool Quiet;
            public Exception Error;
        }

        private static readonly ConditionalWeakTable<Page, PendingPop> Pending = new ConditionalWeakTable<Page, PendingPop>();
        private static int _popupsHooked;

        public static void HookPopups()
        {
            if (Interlocked.Exchange(ref _popupsHooked, 1) == 0)
                PopupNavigation.Instance.Popped += (sender, e) => OnPopped(e.Page, () => PageTree.Visible(Application.Current));
        }

        public static void Track(NavigationPage navigationPage)
        {
            navigationPage.Popped -= OnNavigationPagePopped;
            navigationPage.Popped += OnNavigationPagePopped;
        }

        private static void OnNavigationPagePopped(object sender, NavigationEventArgs e)
        {
            var navigationPage = (NavigationPage)sender;
            OnPopped(e.Page, () => navigationPage.CurrentPage);
        }

        private static void OnPopped(Page page, Func<Page> revealed)
        {
            PendingPop pending;
            lock (Pending)
            {
                if (Pending.TryGetValue(page, out pending))
                    Pending.Remove(page);
            }

            if (pending != null && pending.Quiet)
                return;

            var parameters = pending?.Parameters ?? new NavigationParameters();
            try
            {
                NavigatedFrom(page, parameters);
                NavigatedTo(revealed(), parameters);
                DestroyTree(page);
            }
            catch (Exception ex)
            {
                if (pending != null)
                    pending.Error = ex;
                else
                    Console.Error.WriteLine($"[Prism] Going back from {page.GetType().Name} failed: {ex}");
            }
        }

        /// <summary>Closes a popup; the page revealed gets the parameters.</summary>
        public static Task RemovePopup(PopupPage popup, INavigationParameters parameters)
            => Remove(popup, new PendingPop { Parameters = parameters }, () => PopupNavigation.Instance.RemovePageAsync(popup));

        /// <summary>Closes a popup without callbacks (the caller destroys it).</summary>
        public static Task RemovePopupQuietly(PopupPage popup)
            => Remove(popup, new PendingPop { Quiet = true }, () => PopupNavigation.Instance.RemovePageAsync(popup));

        /// <summary>Pops the NavigationPage's current page; the page revealed gets the parameters.</summary>
        public static Task Pop(NavigationPage navigationPage, INavigationParameters parameters)
        {
            Track(navigationPage);
            return Remove(navigationPage.CurrentPage, new PendingPop { Parameters = parameters }, () => navigationPage.PopAsync());
        }

        private static async Task Remove(Page page, PendingPop pending, Func<Task> remove)
        {
            lock (Pending)
                Pending.AddOrUpdate(page, pending);
            try
            {
                await remove();
            }
            finally
            {
                lock (Pending)
                    Pending.Remove(page);
            }

            if (pending.Error != null)
                ExceptionDispatchInfo.Capture(pending.Error).Throw();
        }

        public static void NavigatedFrom(Page page, INavigationParameters parameters)
            => Invoke<INavigationAware>(page, aware => aware.OnNavigatedFrom(parameters));

        public static void NavigatedTo(Page page, INavigationParameters parameters)
            => Invoke<INavigationAware>(page, aware => aware.OnNavigatedTo(parameters));

        /// <summary>Destroy on the page and its view model (not on pages inside it).</summary>
        public static void Destroy(Page page)
            => Invoke<IDestructible>(page, destructible => destructible.Destroy());

        public static void DestroyTree(Page page)
        {
            foreach (var inner in PageTree.All(page))
                Destroy(inner);
        }

        /// <summary>
        /// Calls the page and its own view model. A BindingContext only inherited from a parent page
        /// (a NavigationPage inside a MasterDetailPage) is not the page's view model.
        /// </summary>
        private static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page == null)
                return;

            if (page is T onPage)
                action(onPage);

            if (page.IsSet(BindableObject.BindingContextProperty) && page.BindingContext is T onViewModel && !ReferenceEquals(onViewModel, page))
                action(onViewModel);
        }
    }
}
