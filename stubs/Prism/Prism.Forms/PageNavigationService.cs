// Stand-in for Prism (Prism.Forms, Prism.Navigation): navigation by name paths over MainPage, NavigationPage, MasterDetailPage and popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// One per page (Page set by the view-model locator); with no Page it acts on the page in front.
    /// Rules: a leading "/" replaces MainPage; "NavigationPage/A/B" stacks A and B; a MasterDetailPage
    /// takes the following segments as its Detail; navigation from a MasterDetailPage replaces its
    /// Detail; from a page in a NavigationPage it pushes; PopupPages open over the current page.
    /// </summary>
    public class PageNavigationService : INavigationService, IPageAware
    {
        private readonly IContainerProvider _container;
        private readonly Application _application;

        public PageNavigationService(IContainerProvider container, Application application)
        {
            _container = container;
            _application = application;
        }

        public Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            try
            {
                await Navigate(NavigationPath.Parse(name), parameters ?? new NavigationParameters());
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return Failed($"NavigateAsync(\"{name}\")", ex);
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                await GoBack(parameters ?? new NavigationParameters());
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return Failed("GoBackAsync()", ex);
            }
        }

        private INavigationResult Failed(string what, Exception ex)
        {
            Console.Error.WriteLine($"[Prism] {what} from {Page?.GetType().Name ?? "the application"} failed: {ex}");
            return new NavigationResult { Success = false, Exception = ex };
        }

        private async Task Navigate(NavigationPath path, INavigationParameters parameters)
        {
            var pages = new List<Page>();
            try
            {
                // Each segment is resolved whole as a registered name: Prism splits a query such
                // as "A?id=1" off into navigation parameters, this stub does not, so such a
                // segment fails to resolve.
                foreach (var segment in path.Segments)
                    pages.Add(CreatePage(segment));
                await Navigate(path, pages, parameters);
            }
            catch
            {
                // Pages that never made it on screen are destroyed, so their view models let go of events.
                var unused = pages
                    .Where(p => p.Parent == null && !PopupNavigation.Instance.PopupStack.Contains(p))
                    .SelectMany(PageTree.All)
                    .Distinct();
                foreach (var page in unused.ToList())
                    NavigationLifecycle.Destroy(page);
                throw;
            }
        }

        private async Task Navigate(NavigationPath path, List<Page> pages, INavigationParameters parameters)
        {
            var from = PageTree.Visible(_application);

            if (path.IsAbsolute || _application.MainPage == null)
            {
                var (root, popups) = await Assemble(pages);

                var oldPopups = PopupNavigation.Instance.PopupStack.Reverse().ToList();
                var oldPages = _application.MainPage == null ? new List<Page>() : PageTree.All(_application.MainPage);

                NavigationLifecycle.NavigatedFrom(from, parameters);
                foreach (var popup in oldPopups)
                    await NavigationLifecycle.RemovePopupQuietly(popup);
                _application.MainPage = root;
                await Show(popups, pages, parameters);
                foreach (var old in oldPopups.Concat(oldPages))
                    NavigationLifecycle.Destroy(old);
                return;
            }

            var context = Page ?? from;
            if (context is MasterDetailPage masterDetail && !(pages[0] is PopupPage))
            {
                var (detail, popups) = await Assemble(pages);
                var oldPages = PageTree.All(masterDetail.Detail);

                NavigationLifecycle.NavigatedFrom(from, parameters);
                masterDetail.Detail = detail;
                if (masterDetail.IsPresented)
                    masterDetail.IsPresented = false;
                await Show(popups, pages, parameters);
                foreach (var old in oldPages)
                    NavigationLifecycle.Destroy(old);
                return;
            }

            // Pushes onto the NavigationPage holding the context page, then popups over it.
            var navigationPage = context?.Parent as NavigationPage;
            var pushes = new List<Page>();
            var next = 0;
            for (; next < pages.Count && !(pages[next] is PopupPage); next++)
            {
                // Prism pushes modally when the context page has no NavigationPage around it; this
                // stub has no modal navigation and throws instead.
                if (navigationPage == null)
                    throw new InvalidOperationException(
                        $"Cannot show '{path.Segments[next]}' from {context?.GetType().Name}: that page is not inside a NavigationPage or a MasterDetailPage.");
                if (pages[next] is NavigationPage || pages[next] is MasterDetailPage)
                    throw new NotSupportedException($"Cannot push '{path.Segments[next]}' onto a NavigationPage.");
                pushes.Add(pages[next]);
            }

            var overlays = Popups(pages, next);
            NavigationLifecycle.NavigatedFrom(from, parameters);
            if (navigationPage != null)
                NavigationLifecycle.Track(navigationPage);
            foreach (var page in pushes)
                await navigationPage.PushAsync(page);
            await Show(overlays, pages, parameters);
        }

        private async Task GoBack(INavigationParameters parameters)
        {
            var context = Page ?? PageTree.Visible(_application);

            if (context is PopupPage popup && PopupNavigation.Instance.PopupStack.Contains(popup))
            {
                await NavigationLifecycle.RemovePopup(popup, parameters);
                return;
            }

            if (context?.Parent is NavigationPage navigationPage
                && navigationPage.CurrentPage == context
                && navigationPage.Navigation.NavigationStack.Count > 1)
            {
                await NavigationLifecycle.Pop(navigationPage, parameters);
                return;
            }

            // Prism would pop a modal page here; with no modal stack, this stub fails unless the
            // context is a shown popup or the top of a NavigationPage with a page below it.
            throw new InvalidOperationException($"There is no page to go back to from {context?.GetType().Name ?? "nothing"}.");
        }

        /// <summary>The page registered under the name (RegisterForNavigation), with its view model.</summary>
        private Page CreatePage(string name)
        {
            Page page;
            try
            {
                page = (Page)_container.Resolve(typeof(object), name);
            }
            catch (KeyNotFoundException) when (name == nameof(NavigationPage))
            {
                page = new NavigationPage();
            }

            // A page whose XAML said AutowireViewModel="False" keeps its own BindingContext.
            if (!page.IsSet(ViewModelLocator.AutowireViewModelProperty))
                ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        /// <summary>How pages[index..] nest: a NavigationPage takes the pages after it, a MasterDetailPage its detail.</summary>
        private sealed class Node
        {
            public Page Page;
            public readonly List<Page> Pushes = new List<Page>();
            public Node Detail;
        }

        /// <summary>Plans the tree starting at pages[index]; stops at the first popup.</summary>
        private static Node Plan(List<Page> pages, ref int index)
        {
            var node = new Node { Page = pages[index++] };
            if (node.Page is PopupPage)
                throw new NotSupportedException($"A popup ({node.Page.GetType().Name}) cannot be shown without a page under it.");

            if (node.Page is NavigationPage)
            {
                for (; index < pages.Count && !(pages[index] is PopupPage); index++)
                {
                    if (pages[index] is NavigationPage || pages[index] is MasterDetailPage)
                        throw new NotSupportedException($"Cannot push {pages[index].GetType().Name} onto a NavigationPage.");
                    node.Pushes.Add(pages[index]);
                }
            }
            else if (node.Page is MasterDetailPage)
            {
                if (index < pages.Count && !(pages[index] is PopupPage))
                    node.Detail = Plan(pages, ref index);
            }
            else if (index < pages.Count && !(pages[index] is PopupPage))
            {
                throw new NotSupportedException(
                    $"{node.Page.GetType().Name} holds no other pages; put it in a NavigationPage to push {pages[index].GetType().Name}.");
            }

            return node;
        }

        private static async Task<Page> Build(Node node)
        {
            if (node.Page is NavigationPage navigationPage)
            {
                foreach (var child in node.Pushes)
                    await navigationPage.PushAsync(child);
            }

            if (node.Page is MasterDetailPage masterDetail && node.Detail != null)
                masterDetail.Detail = await Build(node.Detail);

            foreach (var page in PageTree.All(node.Page).OfType<NavigationPage>())
                NavigationLifecycle.Track(page);
            return node.Page;
        }

        private static async Task<(Page Root, List<PopupPage> Popups)> Assemble(List<Page> pages)
        {
            var index = 0;
            var node = Plan(pages, ref index);
            var popups = Popups(pages, index);
            return (await Build(node), popups);
        }

        private static List<PopupPage> Popups(List<Page> pages, int index)
        {
            var popups = new List<PopupPage>();
            for (; index < pages.Count; index++)
            {
                if (!(pages[index] is PopupPage popup))
                    throw new NotSupportedException($"{pages[index].GetType().Name} cannot be shown over a popup.");
                popups.Add(popup);
            }

            return popups;
        }

        private static async Task Show(List<PopupPage> popups, List<Page> created, INavigationParameters parameters)
        {
            foreach (var popup in popups)
                await PopupNavigation.Instance.PushAsync(popup);
            // Only OnNavigatedTo is called, after any popups are pushed; Prism also calls
            // OnNavigatingTo before the new pages appear, which this stub never does.
            foreach (var page in created)
                NavigationLifecycle.NavigatedTo(page, parameters);
        }
    }
}
