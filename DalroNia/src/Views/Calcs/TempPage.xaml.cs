/*
 * Code-behind for the temp page; it only loads its XAML.
 */
namespace DalroNia.Views.Calcs
{
    public partial class TempPage
    {
        public TempPage()
        {
            InitializeComponent();
        }
    }
}
