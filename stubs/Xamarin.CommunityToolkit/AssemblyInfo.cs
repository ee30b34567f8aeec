// Stand-in for Xamarin.CommunityToolkit: maps the xct: XAML namespace to the toolkit's views (must live in this separate assembly).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsPrefix("http://xamarin.com/schemas/2020/toolkit", "xct")]
