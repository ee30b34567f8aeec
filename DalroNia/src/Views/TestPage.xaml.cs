/*
 * Xamarin.Forms content page whose constructor builds its controls from the paired XAML.
 */
using Xamarin.Forms;

namespace DalroNia.Views
{
	public partial class TestPage : ContentPage
	{
		public TestPage()
		{
			InitializeComponent();
		}
	}
}
