/*
 * Code-behind for the results page; it only loads its XAML layout.
 */
using Prism;
using Prism.Ioc;
using DalroNia.ViewModels;
using Xamarin.Forms;

namespace DalroNia.Views.Calcs
{
    public partial class ResultsPage
    {
        public ResultsPage()
        {
            InitializeComponent();
        }
    }
}
