// Stand-in for the phone: its display and touch screen. Walks what Xamarin.Forms shows and turns it into text lines and tap targets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Host;
using Rg.Plugins.Popup.Services;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Maps;

namespace Phone
{
    /// <summary>Something on the screen the user can act on.</summary>
    internal sealed class Target
    {
        public string Kind;          // Button, Label, Item, Toolbar, Flyout, Tab, Prompt, Entry, Editor, Picker, Switch, CheckBox, Image
        public string Text;          // what it shows
        public string Placeholder;   // Entry/Editor placeholder, Picker title
        public string Before;        // the label shown before it
        public string After;         // the label shown after it
        public string Binding;       // path of the binding on its value property
        public Element Element;
        public Action Tap;           // null: not tappable
        public bool Enabled = true;
        public int Layer;            // 0 = page, 1.. = popups, 100 = system prompts
    }

    /// <summary>One look at the screen: its text and what can be touched. Built on the main thread.</summary>
    internal sealed class ScreenShot
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<(SKCanvasView View, int Width, int Height, int Layer)> Canvases = new List<(SKCanvasView, int, int, int)>();
        public readonly List<(TabView View, int Layer)> TabViews = new List<(TabView, int)>();

        public string Text => "=== screen ===" + Environment.NewLine + string.Concat(Lines.Select(l => l + Environment.NewLine));

        /// <summary>Layers (popups) whose background lets taps through to what is below.</summary>
        public readonly HashSet<int> TransparentLayers = new HashSet<int>();

        /// <summary>Targets the user can reach: system prompts are modal; the top popup covers what is below unless its background is input-transparent.</summary>
        public IEnumerable<Target> Reachable
        {
            get
            {
                if (Targets.Any(t => t.Layer == 100)) return Targets.Where(t => t.Layer == 100).ToList();
                int lowest = Targets.Count == 0 ? 0 : Targets.Max(t => t.Layer);
                while (lowest > 0 && TransparentLayers.Contains(lowest)) lowest--;
                return Targets.Where(t => t.Layer >= lowest).OrderByDescending(t => t.Layer).ToList();
            }
        }
    }

    internal sealed class ScreenReader
    {
        private readonly double _density;
        private readonly int _screenWidth;
        private readonly int _screenHeight;
        // Item views made from item templates, kept per list so taps and bindings stay on the same view.
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, object> _webRenderers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, object>();

        private ScreenShot _shot;
        private string _lastLabel;
        private int _layer;

        public ScreenReader(int screenWidth, int screenHeight, double density)
        {
            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
            _density = density;
        }

        /// <summary>Reads the whole screen. Main thread only.</summary>
        public ScreenShot Read()
        {
            _shot = new ScreenShot();
            _lastLabel = null;
            _layer = 0;
            if (PhoneSystem.HasExited)
            {
                Line(1, "(the app has closed)");
            }
            else
            {
                var main = Application.Current?.MainPage;
                if (main == null)
                {
                    var activity = PhoneSystem.CurrentActivity;
                    Line(1, activity == null ? "(home screen)" : "(activity " + activity.GetType().Name + ")");
                }
                else
                {
                    var modal = main.Navigation?.ModalStack;
                    ReadPage(modal != null && modal.Count > 0 ? modal[modal.Count - 1] : main, 1, new List<ToolbarItem>(), null);
                }

                foreach (var popup in PopupNavigation.Instance.PopupStack)
                {
                    _layer++;
                    _lastLabel = null;
                    if (popup.BackgroundInputTransparent) _shot.TransparentLayers.Add(_layer);
                    Shown(popup);
                    Line(1, "(popup)" + (string.IsNullOrEmpty(popup.Title) ? "" : " " + OneLine(popup.Title)));
                    WalkChildren(popup, 2, null);
                }
            }

            foreach (var prompt in PhoneSystem.Prompts)
            {
                Line(1, "(prompt) " + OneLine(prompt.ToString()));
                foreach (var button in prompt.Buttons)
                {
                    var p = prompt;
                    var b = button;
                    _shot.Targets.Add(new Target { Kind = "Prompt", Text = b, Tap = () => p.Answer(b), Layer = 100 });
                }
            }

            foreach (var notice in PhoneSystem.Notices)
                Line(1, "(notice) " + OneLine(notice));

            FillLabelsAfter();
            if (!PhoneSystem.HasExited) ShowPages();
            return _shot;
        }

        private readonly List<Page> _appeared = new List<Page>();

        /// <summary>
        /// What a platform renderer does for the pages it puts on (or takes off) the screen: Disappearing for pages that
        /// left, Appearing for pages that came, and a layout at the screen's size. Queued on the main thread, so an
        /// exception in the app's handlers crashes the app as it would on Android.
        /// </summary>
        private void ShowPages()
        {
            var shown = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                var modal = main.Navigation?.ModalStack;
                CollectShown(modal != null && modal.Count > 0 ? modal[modal.Count - 1] : main, shown);
            }
            shown.AddRange(PopupNavigation.Instance.PopupStack);
            var gone = _appeared.Where(p => !shown.Contains(p)).Reverse().ToList();
            var came = shown.Where(p => !_appeared.Contains(p)).ToList();
            if (gone.Count == 0 && came.Count == 0) return;
            _appeared.Clear();
            _appeared.AddRange(shown);
            // Each page that comes is laid out to the whole screen in units (1080 x 1920 pixels at
            // density 2.625 gives about 411 x 731). A page under a navigation bar therefore gets
            // full height, unlike on Android, where the bar takes space from it.
            var screen = new Rectangle(0, 0, _screenWidth / _density, _screenHeight / _density);
            PhoneSystem.Post(() =>
            {
                foreach (var page in gone) page.SendDisappearing();
                foreach (var page in came)
                {
                    page.SendAppearing();
                    if (page.Bounds.Size != screen.Size) page.Layout(screen);
                }
            });
        }

        private static void CollectShown(Page page, List<Page> shown)
        {
            if (page == null || shown.Contains(page)) return;
            shown.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    CollectShown(flyout.Flyout, shown);
                    CollectShown(flyout.Detail, shown);
                    break;
                case IPageContainer<Page> container:
                    CollectShown(container.CurrentPage, shown);
                    break;
            }
        }

        /// <summary>A page on the screen has a platform, as a renderer would give it: its pending alerts are shown.</summary>
        private static void Shown(Page page)
        {
            if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
        }

        private void ReadPage(Page page, int depth, List<ToolbarItem> toolbar, FlyoutPage flyoutParent)
        {
            Shown(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    if (flyout.IsPresented && flyout.Flyout != null)
                        ReadPage(flyout.Flyout, depth, toolbar, null);
                    else if (flyout.Detail != null)
                        ReadPage(flyout.Detail, depth, toolbar, flyout);
                    return;
                case NavigationPage nav:
                    toolbar.AddRange(nav.ToolbarItems);
                    if (nav.CurrentPage != null)
                    {
                        var current = nav.CurrentPage;
                        // The navigation bar: the drawer button of an enclosing flyout, or nothing.
                        ReadPage(current, depth, toolbar, NavigationPage.GetHasNavigationBar(current) ? flyoutParent : null);
                    }
                    return;
                case MultiPage<Page> multi:
                    toolbar.AddRange(multi.ToolbarItems);
                    Title(page, depth, toolbar, flyoutParent);
                    foreach (var child in multi.Children)
                    {
                        var c = child;
                        AddTarget(depth, "Tab", OneLine(child.Title) + (child == multi.CurrentPage ? " (selected)" : ""), child,
                            () => multi.CurrentPage = c, text: OneLine(child.Title));
                    }
                    if (multi.CurrentPage != null)
                        ReadPage(multi.CurrentPage, depth, new List<ToolbarItem>(), null);
                    return;
                default:
                    Title(page, depth, toolbar, flyoutParent);
                    var titleView = NavigationPage.GetTitleView(page);
                    if (titleView != null) Walk(titleView, depth, null);
                    WalkChildren(page, depth, null);
                    return;
            }
        }

        private void Title(Page page, int depth, List<ToolbarItem> toolbar, FlyoutPage flyoutParent)
        {
            Line(depth, "[Page] " + OneLine(page.Title));
            if (flyoutParent != null)
            {
                var f = flyoutParent;
                var name = OneLine(f.Flyout?.Title);
                AddTarget(depth, "Flyout", name, f, () => f.IsPresented = true);
            }
            foreach (var item in toolbar.Concat(page.ToolbarItems).Distinct())
            {
                var i = item;
                AddTarget(depth, "Toolbar", string.IsNullOrEmpty(item.Text) ? SourceName(item.IconImageSource) : OneLine(item.Text), item, () => ((IMenuItemController)i).Activate(), enabled: item.IsEnabled);
            }
        }

        private void WalkChildren(Element element, int depth, Action tap)
        {
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren.ToList();
            // A grid is read as it is seen: row by row, left to right.
            if (element is Grid)
                children = children.OrderBy(c => c is BindableObject b ? Grid.GetRow(b) : 0).ThenBy(c => c is BindableObject b ? Grid.GetColumn(b) : 0).ToList();
            foreach (var child in children)
                Walk(child, depth, tap);
        }

        private void Walk(Element element, int depth, Action tap)
        {
            // Only IsVisible hides an element here. A view scrolled out of a ScrollView, clipped
            // by its parent or covered by another view is still read and can still be tapped,
            // unlike on a real screen.
            if (element is VisualElement visual && !visual.IsVisible) return;
            if (element is View view)
            {
                // Only the first tap recognizer of a view is used, and it fires on one tap even
                // when NumberOfTapsRequired asks for more, unlike on a phone, where a recognizer
                // that needs a double tap ignores a single one.
                var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null)
                {
                    var v = view;
                    tap = () => gesture.SendTapped(v);
                }
            }

            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (string.IsNullOrWhiteSpace(text)) return;
                    AddTarget(depth, "Label", OneLine(text), label, tap);
                    _lastLabel = OneLine(text);
                    return;
                case Button button:
                    // Pressed, Released and Clicked are sent one right after another with no time
                    // between them. A handler that waits for a long press, or that measures the
                    // time between press and release, never sees one.
                    AddTarget(depth, "Button", OneLine(button.Text), button, () =>
                    {
                        var c = (IButtonController)button;
                        c.SendPressed();
                        c.SendReleased();
                        c.SendClicked();
                    }, enabled: button.IsEnabled);
                    return;
                case ImageButton imageButton:
                    AddTarget(depth, "ImageButton", SourceName(imageButton.Source), imageButton, () =>
                    {
                        var c = (IButtonController)imageButton;
                        c.SendPressed();
                        c.SendReleased();
                        c.SendClicked();
                    }, enabled: imageButton.IsEnabled);
                    return;
                case Image image:
                    if (tap != null && image.GestureRecognizers.Count > 0)
                        AddTarget(depth, "Image", SourceName(image.Source), image, tap);
                    return;
                case Entry entry:
                    Input(depth, "Entry", entry.Placeholder, entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text, entry, Entry.TextProperty);
                    return;
                case Editor editor:
                    Input(depth, "Editor", editor.Placeholder, editor.Text, editor, Editor.TextProperty);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    Input(depth, "Picker", picker.Title, selected, picker,
                        picker.ItemsSource != null ? Picker.SelectedItemProperty : Picker.SelectedIndexProperty);
                    return;
                case Switch sw:
                    Input(depth, "Switch", null, sw.IsToggled ? "on" : "off", sw, Switch.IsToggledProperty);
                    return;
                case CheckBox box:
                    Input(depth, "CheckBox", null, box.IsChecked ? "checked" : "unchecked", box, CheckBox.IsCheckedProperty);
                    return;
                case Slider slider:
                    Line(depth, "[Slider] " + slider.Value.ToString("0.##", CultureInfo.InvariantCulture));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Line(depth, "[ActivityIndicator] running");
                    return;
                case SKCanvasView canvas:
                    Canvas(canvas, depth);
                    return;
                case TabView tabs:
                    _shot.TabViews.Add((tabs, _layer));
                    WalkChildren(tabs, depth, tap);
                    return;
                case Map map:
                    var mapLines = map.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    Line(depth, "[Map] " + (mapLines[0].StartsWith("Map: ") ? mapLines[0].Substring(5) : mapLines[0]));
                    foreach (var pin in mapLines.Skip(1)) Line(depth + 1, "[Pin] " + pin.Trim());
                    return;
                case WebView web:
                    Line(depth, "[Web] " + WebText(web));
                    return;
                case ListView list:
                    ListItems(list, depth, tap);
                    return;
                case ItemsView items:
                    CollectionItems(items, depth, tap);
                    return;
                default:
                    WalkChildren(element, depth, tap);
                    return;
            }
        }

        private void Input(int depth, string kind, string placeholder, string value, Element element, BindableProperty valueProperty)
        {
            var head = string.IsNullOrEmpty(placeholder) ? "[" + kind + "]" : "[" + kind + " " + OneLine(placeholder) + "]";
            Line(depth, head + " " + OneLine(value));
            _shot.Targets.Add(new Target
            {
                Kind = kind, Text = OneLine(value), Placeholder = OneLine(placeholder), Before = _lastLabel,
                Binding = BindingPath(element, valueProperty), Element = element,
                Enabled = ((VisualElement)element).IsEnabled, Layer = _layer,
            });
        }

        private void AddTarget(int depth, string kind, string shown, Element element, Action tap, bool enabled = true, string text = null)
        {
            Line(depth, "[" + kind + "] " + shown + (enabled ? "" : " (disabled)"));
            _shot.Targets.Add(new Target { Kind = kind, Text = text ?? shown, Element = element, Tap = tap, Enabled = enabled, Layer = _layer, Before = _lastLabel });
        }

        private void Line(int depth, string text) => _shot.Lines.Add(new string(' ', 2 * depth) + text.TrimEnd());

        #region Lists

        private void ListItems(ListView list, int depth, Action tap)
        {
            WalkHeader(list.Header, list.HeaderTemplate, depth, tap);
            // Every cell of the list is read, whether or not it would fit on the screen, unlike a
            // real ListView, which only makes cells for the rows in view.
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < templated.Count; i++)
                {
                    var cell = templated[i];
                    var index = i;
                    Action select = () => list.NotifyRowTapped(index, cell);
                    if (cell is ViewCell viewCell && viewCell.View != null)
                        Item(viewCell.View, depth, select);
                    else if (cell is TextCell textCell)
                        ItemLine(depth, Join(new[] { textCell.Text, textCell.Detail }), cell, select);
                    else
                        ItemLine(depth, OneLine(cell?.BindingContext?.ToString()), cell, select);
                }
            }
            else
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent as TextCell;
                    if (header != null && !string.IsNullOrEmpty(header.Text)) Line(depth, "[Group] " + OneLine(header.Text));
                    for (int i = 0; i < group.Count; i++)
                    {
                        var cell = group[i];
                        var gi = g;
                        var ii = i;
                        Action select = () => list.NotifyRowTapped(gi, ii, cell);
                        if (cell is ViewCell viewCell && viewCell.View != null)
                            Item(viewCell.View, depth + 1, select);
                        else if (cell is TextCell textCell)
                            ItemLine(depth + 1, Join(new[] { textCell.Text, textCell.Detail }), cell, select);
                    }
                }
            }
            WalkHeader(list.Footer, list.FooterTemplate, depth, tap);
        }

        private void CollectionItems(ItemsView items, int depth, Action tap)
        {
            if (items is StructuredItemsView structured)
                WalkHeader(structured.Header, structured.HeaderTemplate, depth, tap);

            // A view is made for every item in the source, not only for the items a real
            // CollectionView would show on screen. Each view stays bound to its own item until
            // that item leaves the source, whereas Android recycles views between items by
            // changing their BindingContext.
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (!_itemViews.TryGetValue(items, out var views))
            {
                views = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
                _itemViews.Add(items, views);
            }
            foreach (var gone in views.Keys.Where(k => !source.Contains(k)).ToList())
                views.Remove(gone);

            if (source.Count == 0)
            {
                if (items.EmptyView is View emptyView) Walk(emptyView, depth, tap);
                else if (items.EmptyView != null) Line(depth, "[Label] " + OneLine(items.EmptyView.ToString()));
            }

            foreach (var data in source)
            {
                var item = data;
                // An item of a list that selects nothing answers a tap only through the gestures in it.
                Action select = items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None ? () => Select(selectable, item) : (Action)null;
                var template = items.ItemTemplate;
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, items);
                if (template == null)
                {
                    ItemLine(depth, OneLine(item?.ToString()), items, select);
                    continue;
                }
                if (!views.TryGetValue(item, out var view))
                {
                    view = template.CreateContent() as View;
                    if (view == null) continue;
                    view.BindingContext = item;
                    view.Parent = items;
                    views[item] = view;
                }
                Item(view, depth, select ?? tap);
            }

            if (items is StructuredItemsView structuredFooter)
                WalkHeader(structuredFooter.Footer, structuredFooter.FooterTemplate, depth, tap);
        }

        private static void Select(SelectableItemsView view, object item)
        {
            switch (view.SelectionMode)
            {
                case SelectionMode.Single:
                    view.SelectedItem = item;
                    break;
                case SelectionMode.Multiple:
                    if (view.SelectedItems.Contains(item)) view.SelectedItems.Remove(item);
                    else view.SelectedItems.Add(item);
                    break;
            }
        }

        private void WalkHeader(object header, DataTemplate template, int depth, Action tap)
        {
            if (header is View view) Walk(view, depth, tap);
            else if (header != null && template?.CreateContent() is View made)
            {
                made.BindingContext = header;
                Walk(made, depth, tap);
            }
            else if (header != null) Line(depth, "[Label] " + OneLine(header.ToString()));
        }

        /// <summary>A list item: one line when it only shows text, else its contents indented under [Item].</summary>
        private void Item(View view, int depth, Action select)
        {
            if (!view.IsVisible) return;
            int firstLine = _shot.Lines.Count;
            int firstTarget = _shot.Targets.Count;
            Walk(view, depth + 1, select);
            var lines = _shot.Lines.Skip(firstLine).ToList();
            var inner = _shot.Targets.Skip(firstTarget).ToList();
            bool onlyText = inner.All(t => t.Kind == "Label" || t.Kind == "Image") && lines.Count == inner.Count;
            if (onlyText)
            {
                _shot.Lines.RemoveRange(firstLine, lines.Count);
                _shot.Targets.RemoveRange(firstTarget, inner.Count);
                ItemLine(depth, Join(inner.Select(t => t.Text)), view, select ?? inner.Select(t => t.Tap).FirstOrDefault(a => a != null));
                // Each of its texts still finds the item (or the gesture on that text).
                foreach (var t in inner)
                {
                    if (t.Tap == null) t.Tap = select;
                    _shot.Targets.Add(t);
                }
            }
            else
            {
                _shot.Lines.Insert(firstLine, new string(' ', 2 * depth) + "[Item]");
                if (select != null)
                    _shot.Targets.Insert(firstTarget, new Target { Kind = "Item", Text = Join(inner.Select(t => t.Text)), Element = view, Tap = select, Layer = _layer });
            }
        }

        private void ItemLine(int depth, string text, Element element, Action select)
        {
            Line(depth, "[Item] " + text);
            _shot.Targets.Add(new Target { Kind = "Item", Text = text, Element = element, Tap = select, Layer = _layer });
        }

        #endregion

        #region Canvas and web

        private void Canvas(SKCanvasView canvas, int depth)
        {
            // Without a WidthRequest the canvas gets the whole screen width, and without a
            // HeightRequest half the screen height, unlike a real SKCanvasView, whose size comes
            // from its layout; a request is in units and is scaled by density, so a WidthRequest
            // of 200 at density 2.625 gives 525 pixels, and that is then capped at the screen
            // width.
            int width = canvas.WidthRequest > 0 ? (int)Math.Round(canvas.WidthRequest * _density) : _screenWidth;
            int height = canvas.HeightRequest > 0
                ? (int)Math.Round(canvas.HeightRequest * _density)
                : _screenHeight / 2;
            width = Math.Min(width, _screenWidth);
            height = Math.Min(height, _screenHeight);
            // The phone draws a canvas when it appears, when its size changes and after InvalidateSurface.
            if (canvas.IsInvalidated || canvas.CanvasSize.Width != width || canvas.CanvasSize.Height != height)
                canvas.Paint(width, height).Dispose();
            Line(depth, "[Canvas] " + width + "x" + height);
            _shot.Canvases.Add((canvas, width, height, _layer));
        }

        private string WebText(WebView web)
        {
            string url = null;
            var native = NativeWebView(web);
            if (native != null)
                url = native.GetType().GetProperty("Url")?.GetValue(native) as string;
            if (url == null)
            {
                switch (web.Source)
                {
                    case UrlWebViewSource u: url = u.Url; break;
                    case HtmlWebViewSource h: url = "html: " + OneLine(h.Html); break;
                }
            }
            if (url == null) return "(nothing loaded)";
            return url + AssetCheck(url);
        }

        /// <summary>The head's renderer for this WebView (if it exports one), attached once; returns its Android WebView.</summary>
        private object NativeWebView(WebView web)
        {
            if (!_webRenderers.TryGetValue(web, out var renderer))
            {
                renderer = CreateRenderer(web) ?? new object();
                _webRenderers.Add(web, renderer);
            }
            if (renderer.GetType() == typeof(object)) return null;
            return renderer.GetType().GetProperty("Control")?.GetValue(renderer)
                ?? renderer.GetType().GetProperty("View")?.GetValue(renderer);
        }

        private static object CreateRenderer(VisualElement element)
        {
            // The Android platform (the stand-in) creates and attaches the registered renderer, as a page would.
            var platform = Type.GetType("Xamarin.Forms.Platform.Android.Platform, Mono.Android");
            var create = platform?.GetMethod("CreateRendererWithContext", BindingFlags.Public | BindingFlags.Static);
            if (create == null) return null;
            var context = (object)PhoneSystem.CurrentActivity;
            var renderer = create.Invoke(null, new[] { element, context });
            platform.GetMethod("SetRenderer", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, new[] { element, renderer });
            return renderer;
        }

        /// <summary>For each file:///android_asset/ path in the URL (also URL-encoded ones): whether it is in the assets.</summary>
        private static string AssetCheck(string url)
        {
            const string prefix = "file:///android_asset/";
            var text = Uri.UnescapeDataString(url);
            var checks = new List<string>();
            int at = 0;
            while ((at = text.IndexOf(prefix, at, StringComparison.Ordinal)) >= 0)
            {
                at += prefix.Length;
                int end = text.IndexOfAny(new[] { '?', '&', '#', ' ' }, at);
                var path = end < 0 ? text.Substring(at) : text.Substring(at, end - at);
                bool found = PhoneSystem.AssetsDir != null && File.Exists(Path.Combine(PhoneSystem.AssetsDir, path));
                checks.Add("asset " + path + (found ? " found" : " MISSING"));
            }
            return checks.Count == 0 ? "" : " (" + string.Join(", ", checks) + ")";
        }

        #endregion

        #region Helpers

        private static readonly string[] Inputs = { "Entry", "Editor", "Picker", "Switch", "CheckBox" };

        private void FillLabelsAfter()
        {
            var targets = _shot.Targets;
            for (int i = 0; i + 1 < targets.Count; i++)
            {
                if (Inputs.Contains(targets[i].Kind) && targets[i + 1].Kind == "Label" && targets[i + 1].Layer == targets[i].Layer)
                    targets[i].After = targets[i + 1].Text;
            }
        }

        private static readonly MethodInfo GetContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>The path of the binding set on a property (as written in XAML), or null.</summary>
        private static string BindingPath(BindableObject element, BindableProperty property)
        {
            var context = GetContext?.Invoke(element, new object[] { property });
            var binding = context?.GetType().GetField("Binding")?.GetValue(context) as Binding;
            return binding?.Path;
        }

        private static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case null: return "";
                default: return source.GetType().Name;
            }
        }

        private static string Join(IEnumerable<string> parts) => string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(OneLine));

        public static string OneLine(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var lines = text.Replace("\r", "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
            return string.Join(" / ", lines);
        }

        #endregion
    }
}
