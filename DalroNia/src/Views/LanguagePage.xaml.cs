/*
 * Xamarin.Forms page code-behind; the constructor only loads its XAML-defined layout.
 */
namespace DalroNia.Views
{
    public partial class LanguagePage : global::Xamarin.Forms.ContentPage
    {
        public LanguagePage()
        {
            InitializeComponent();
        }
    }
}
