/*
 * Backs a page whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage
    {
        public PrivacyPolicyPage()
        {
            // Loads the markup; named controls exist only after this call.
            InitializeComponent();
        }
    }
}
