/*
 * Code-behind for a XAML page, compiled at build time, that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Demo {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveGraphPage : Controls.CustomContentPage {
        public LiveGraphPage() {
            // Must run before any code touches elements named in the XAML.
            InitializeComponent();
        }
    }
}
