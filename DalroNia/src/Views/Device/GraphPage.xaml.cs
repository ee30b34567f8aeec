/*
 * Code-behind for the graph page that calls its GraphPageViewModel's OnNavigatingTo on appearing
 * and OnNavigatingFrom on disappearing; back presses keep the default handling.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DalroNia.Controls;
using DalroNia.ViewModels.Device;
using Device = Xamarin.Forms.Device;
namespace DalroNia.Views.Device
{
	public partial class GraphPage : CustomContentPage
	{
		public GraphPage()
		{
			InitializeComponent();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			(BindingContext as GraphPageViewModel)?.OnNavigatingTo();
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(BindingContext as GraphPageViewModel)?.OnNavigatingFrom();
		}
	}
}
