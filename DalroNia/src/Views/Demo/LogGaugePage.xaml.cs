/*
 * Code-behind for a demo page whose constructor builds its XAML layout via InitializeComponent.
 */
using DalroNia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Demo
{
    public partial class LogGaugePage : CustomContentPage
    {
        public LogGaugePage() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty and without a base call, so appearing runs nothing here.
        /// </summary>
        protected override void OnAppearing()
        {
        }
    }
}
