// Stand-in for Xamarin.CommunityToolkit: TabView, a view that shows the selected one of its TabViewItems.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Holds TabViewItems and shows the one at SelectedIndex as its Content. Items that are not shown
    /// still get the TabView's BindingContext, so their bindings stay live. While it has items a
    /// negative index becomes 0, so the first tab shows until something else is selected; removing
    /// the selected last item selects the new last one. <see cref="Swipe"/> is the host's swipe gesture.
    /// </summary>
    [ContentProperty("TabItems")]
    public class TabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1,
                BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabView)b).ShowSelected(),
                coerceValue: (b, v) => (int)v < 0 && ((TabView)b).TabItems?.Count > 0 ? 0 : v);

        public static readonly BindableProperty IsSwipeEnabledProperty =
            BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(TabView), true);

        public TabView()
        {
            TabItems = new ObservableCollection<TabViewItem>();
            TabItems.CollectionChanged += OnTabItemsChanged;
        }

        public ObservableCollection<TabViewItem> TabItems { get; }

        /// <summary>Index of the shown item; -1 (the default) for none. Binds two-way by default.</summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>Whether a swipe may change the selected tab.</summary>
        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        /// <summary>The item being shown, or null.</summary>
        public TabViewItem SelectedItem =>
            SelectedIndex >= 0 && SelectedIndex < TabItems.Count ? TabItems[SelectedIndex] : null;

        /// <summary>
        /// Host-facing: a swipe by <paramref name="step"/> tabs (+1 = next, -1 = previous). Does
        /// nothing and returns false when swiping is disabled or the target is out of range.
        /// </summary>
        public bool Swipe(int step)
        {
            if (!IsSwipeEnabled || step == 0)
                return false;
            int target = SelectedIndex + step;
            if (target < 0 || target >= TabItems.Count)
                return false;
            SelectedIndex = target;
            return true;
        }

        void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TabViewItem item in e.OldItems)
                {
                    if (item.Parent == this)
                        item.Parent = null;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Items removed by Clear are not reported; drop any shown item that is gone.
                if (Content is TabViewItem shown && !TabItems.Contains(shown))
                    Content = null;
            }

            foreach (var item in TabItems)
                Adopt(item);

            if (SelectedIndex == -1 && TabItems.Count > 0)
                SelectedIndex = 0;
            else if (SelectedIndex >= TabItems.Count && e.Action != NotifyCollectionChangedAction.Add)
                SelectedIndex = TabItems.Count - 1;
            else
                ShowSelected();
        }

        void ShowSelected()
        {
            var selected = SelectedItem;
            if (Content != selected)
            {
                // ContentView takes as its child only a view that has no parent yet.
                if (selected != null)
                    selected.Parent = null;
                Content = selected;
            }

            // ContentView clears the parent of the view it stops showing; keep every item ours.
            foreach (var item in TabItems)
                Adopt(item);
        }

        void Adopt(TabViewItem item)
        {
            if (item.Parent != this)
                item.Parent = this;
            SetInheritedBindingContext(item, BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in TabItems)
                SetInheritedBindingContext(item, BindingContext);
        }
    }
}
