// Stand-in for Prism (Prism.Forms, Prism.Common): page-aware services, navigation path parsing and the page tree walk.
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Common
{
    /// <summary>A service that acts for one page (each page's INavigationService).</summary>
    public interface IPageAware
    {
        Page Page { get; set; }
    }

    /// <summary>A parsed navigation path: "/A/B" is absolute, "A/B" relative.</summary>
    internal sealed class NavigationPath
    {
        private NavigationPath(bool isAbsolute, IReadOnlyList<string> segments)
        {
            IsAbsolute = isAbsolute;
            Segments = segments;
        }

        public bool IsAbsolute { get; }

        /// <summary>Page names, in order.</summary>
        public IReadOnlyList<string> Segments { get; }

        public static NavigationPath Parse(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("The navigation path is empty.", nameof(path));

            path = path.Trim();
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();
            if (segments.Length == 0)
                throw new ArgumentException($"The navigation path '{path}' names no page.", nameof(path));

            return new NavigationPath(path.StartsWith("/", StringComparison.Ordinal), segments);
        }
    }

    internal static class PageTree
    {
        /// <summary>The page in front: the top popup, else the visible page under MainPage.</summary>
        public static Page Visible(Application application)
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
                return popups[popups.Count - 1];
            return application?.MainPage == null ? null : Leaf(application.MainPage);
        }

        /// <summary>The innermost shown page: a NavigationPage's current page, a MasterDetailPage's detail.</summary>
        public static Page Leaf(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage when navigationPage.CurrentPage != null:
                    return Leaf(navigationPage.CurrentPage);
                case MasterDetailPage masterDetailPage when masterDetailPage.Detail != null:
                    return Leaf(masterDetailPage.Detail);
                default:
                    return page;
            }
        }

        /// <summary>The page and every page under it, innermost and topmost first.</summary>
        public static List<Page> All(Page page)
        {
            var result = new List<Page>();
            Collect(page, result);
            return result;
        }

        private static void Collect(Page page, List<Page> result)
        {
            if (page == null)
                return;

            switch (page)
            {
                case NavigationPage navigationPage:
                    foreach (var child in navigationPage.Navigation.NavigationStack.Reverse())
                        Collect(child, result);
                    break;
                case MasterDetailPage masterDetailPage:
                    Collect(masterDetailPage.Detail, result);
                    Collect(masterDetailPage.Master, result);
                    break;
            }

            result.Add(page);
        }
    }
}
