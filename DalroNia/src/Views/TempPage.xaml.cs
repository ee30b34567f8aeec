/*
 * Xamarin.Forms content page code-behind whose constructor only loads its XAML markup.
 */
using Xamarin.Forms;

namespace DalroNia.Views
{
	public partial class TempPage : ContentPage
	{
		public TempPage()
		{
			InitializeComponent();
		}
	}
}
