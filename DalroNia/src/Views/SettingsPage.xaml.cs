/*
 * Keeps the page's MenuGroup controls mutually exclusive: when one raises MenuSelected, every
 * other group is deselected and closed, except the group four parent levels above the sender,
 * which stays open. Groups are found and subscribed in OnAppearing and unsubscribed in
 * OnDisappearing. Back presses go to the bound view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using DalroNia.Controls;
using DalroNia.ViewModels.Base;

namespace DalroNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : CustomContentPage
    {
        private List<MenuGroup> _menuGroups = new List<MenuGroup>();

        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            foreach (var mg in OuterStack.GetAllChildren<MenuGroup>().ToArray())
            {
                mg.MenuSelected += Mg_MenuSelected;
                // Recorded so that OnDisappearing can detach exactly these handlers.
                _menuGroups.Add(mg);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // OnAppearing adds without checking, so clearing here stops the next appearance from
            // subscribing each group twice.
            ClearMenuGroups();
        }

        private void ClearMenuGroups()
        {
            foreach (var mg in _menuGroups)
            {
                mg.MenuSelected -= Mg_MenuSelected;
            }

            _menuGroups.Clear();
        }

        private void Mg_MenuSelected(object sender, EventArgs e)
        {
            foreach (var mg in _menuGroups)
            {
                if (sender != mg)
                {
                    mg.IsSelected = false;

                    // A sender nested inside a group is four Parent hops below it, so that group
                    // is left open.
                    if ((sender as Element).Parent?.Parent?.Parent?.Parent != mg)
                    {
                        mg.IsOpen = false;
                    }
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as BaseViewModel)?.OnBackButtonPressed();

            // Returning true suppresses default back navigation, leaving it to the view model.
            return true;
        }

    }
}
