/*
 * Code-behind for the report actions popup; it only loads the popup's XAML layout.
 */
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Device = Xamarin.Forms.Device;
namespace DalroNia.Views.Popups
{
	public partial class ReportPopup : PopupPage
	{
		public ReportPopup()
		{
			InitializeComponent();
		}
	}
}
