/*
 * Code-behind for a popup page; constructing it loads its XAML-declared layout.
 */
using Rg.Plugins.Popup.Pages;

namespace DalroNia.Views.Popups
{
	public partial class LoggingPopup : PopupPage
	{
		public LoggingPopup()
		{
			InitializeComponent();
		}
	}
}
