/*
 * Code-behind for the reports page that makes its menu groups act like an accordion. On appearing,
 * it collects every MenuGroup under Menu and subscribes to each group's selection event. When one
 * group reports a selection, all the other groups are deselected and closed. The subscriptions are
 * dropped on disappearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DalroNia.Controls;
using Device = Xamarin.Forms.Device;
namespace DalroNia.Views.Device
{
	public partial class ReportsPage : CustomContentPage
	{
		private readonly List<MenuGroup> _menuGroups = new List<MenuGroup>();
		public ReportsPage()
		{
			InitializeComponent();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Clearing first detaches any earlier subscriptions, so a group is never handled
			// twice.
			ClearMenuGroups();
			var groups = Menu.GetAllChildren<MenuGroup>().ToArray();
			foreach (var group in groups)
			{
				group.MenuSelected += Mg_MenuSelected;
				_menuGroups.Add(group);
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ClearMenuGroups();
		}
		private void ClearMenuGroups()
		{
			foreach (var group in _menuGroups)
			{
				group.MenuSelected -= Mg_MenuSelected;
			}
			_menuGroups.Clear();
		}
		private void Mg_MenuSelected(object sender, EventArgs e)
		{
			foreach (var group in _menuGroups)
			{
				// The sender keeps its own state; only the other groups are reset.
				if (sender != group)
				{
					group.IsSelected = false;
					group.IsOpen = false;
				}
			}
		}
	}
}
