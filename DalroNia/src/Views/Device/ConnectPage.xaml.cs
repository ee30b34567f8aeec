/*
 * Code-behind for the connect page that forwards page lifecycle to its view model: appearing calls
 * OnNavigatingTo, disappearing calls OnNavigatingFrom, and the hardware back button goes to the
 * view model's handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DalroNia.Controls;
using Device = Xamarin.Forms.Device;
namespace DalroNia.Views.Device
{
	public partial class ConnectPage : CustomContentPage
	{
		public ConnectPage()
		{
			InitializeComponent();
		}
		protected override bool OnBackButtonPressed()
		{
			(BindingContext as DalroNia.ViewModels.Base.BaseViewModel)?.OnBackButtonPressed();
			// Returning true marks the back press as handled, so Xamarin.Forms does not pop the
			// page itself.
			return true;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			(BindingContext as DalroNia.ViewModels.Base.BaseViewModel)?.OnNavigatingTo();
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(BindingContext as DalroNia.ViewModels.Base.BaseViewModel)?.OnNavigatingFrom();
		}
	}
}
