/*
 * A Xamarin.Forms content view whose layout comes from its XAML markup.
 */
using Xamarin.Forms;

namespace DalroNia.Controls
{
	public partial class GasHeader : ContentView
	{
		public GasHeader()
		{
			// Builds the XAML-declared child elements; nothing else is set up.
			InitializeComponent();
		}
	}
}
