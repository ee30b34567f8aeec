/*
 * Keeps the MenuGroup controls inside this panel mutually exclusive. On load it walks the visual
 * tree for MenuGroup descendants, hooks their MenuSelected events and subscribes to
 * SelectMenuEvent through the Prism event aggregator. When one group reports a selection, every
 * other group is deselected. OnLoaded and OnUnloaded should be called in pairs so the handlers and
 * the subscription are removed again.
 */
using Prism;
using Prism.Common;
using Prism.Events;
using DalroNia.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using DalroNia.Resources;

namespace DalroNia.Controls
{
    public partial class MenuPanel : ContentView
    {
        private readonly IEventAggregator _eventAggregator;
        private List<MenuGroup> _menuGroups = new List<MenuGroup>();

        public MenuPanel()
        {
            InitializeComponent();
            // The aggregator comes from the current Prism application's container, so that
            // application must exist before this panel is constructed.
            _eventAggregator  = Prism.PrismApplicationBase.Current.Container.Resolve(typeof(IEventAggregator)) as IEventAggregator;
        }

        public void OnLoaded()
        {
            // Clearing first stops a repeated OnLoaded from attaching Mg_MenuSelected twice to the
            // same group.
            ClearMenuGroups();

            var groups = this.GetAllChildren<MenuGroup>().ToArray();
            foreach (var mg in groups)
            {
                mg.MenuSelected+=Mg_MenuSelected;
                _menuGroups.Add(mg);
            }
            _eventAggregator.GetEvent<SelectMenuEvent>().Subscribe(OnMenuSelectRequest);
        }

        public void OnUnloaded()
        {
            ClearMenuGroups();
            _eventAggregator.GetEvent<SelectMenuEvent>().Unsubscribe(OnMenuSelectRequest);
        }

        /// <summary>
        /// The menu argument is ignored: any request deselects every group but leaves each group's
        /// open state unchanged.
        /// </summary>
        private void OnMenuSelectRequest(string menu)
        {
            foreach (var mg in _menuGroups)
            {
                mg.IsSelected = false;
            }
        }

        private void ClearMenuGroups()
        {
            foreach (var mg in _menuGroups)
            {
                mg.MenuSelected-= Mg_MenuSelected;
            }
            _menuGroups.Clear();
        }

        private void Mg_MenuSelected(object sender, EventArgs e)
        {
            foreach (var mg in _menuGroups)
            {
                if(sender!=mg)
                {
                    mg.IsSelected = false;
                    // A group that is exactly the sender's fourth ancestor is taken to contain the
                    // sender and stays open; every other group is closed.
                    if ((sender as Element)?.Parent?.Parent?.Parent?.Parent!=mg)
                         mg.IsOpen = false;

                }
            }
        }
    }
    public static class ViewExtension
    {

        /// <summary>
        /// Walks the tree depth-first and yields matches in child order, including nested ones.
        /// Only ContentView, Layout&lt;View&gt; and ContentPage are descended into; any other
        /// element ends that branch.
        /// </summary>
        public static IEnumerable<T> GetAllChildren<T>(this VisualElement source) where T : View
        {
            if (source != null)
            {
                if (source is ContentView cntView)
                {
                    if (cntView.Content is T)
                        yield return (T)cntView.Content;
                    foreach (var item in cntView.Content.GetAllChildren<T>())
                       yield return item;
                }
                else if (source is Layout<View> layout)
                {
                    foreach(var child in layout.Children)
                    {
                        if (child is T)
                            yield return (T)child;
                        foreach (var item in child.GetAllChildren<T>())
                           yield return item;
                    }
                }
                else if (source is ContentPage cntPage)
                {
                    if (cntPage.Content is T)
                        yield return (T)cntPage.Content;
                    foreach (var item in cntPage.Content.GetAllChildren<T>())
                       yield return item;
                }
            }
        }

    }
}
