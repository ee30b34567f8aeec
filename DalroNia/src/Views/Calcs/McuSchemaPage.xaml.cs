/*
 * Connects the view model's drawing to the canvas when the page appears and follows the view
 * model's property changes until the page disappears. When IsResetVisible becomes false, the tab
 * view returns to its first tab. Any change in the page size resets the view model and clears its
 * drawing.
 */
using System;
using System.ComponentModel;
using DalroNia.Controls;
using SkiaSharp.Views.Forms;
using DalroNia.ViewModels.Calcs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Calcs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class McuSchemaPage : CustomContentPage
    {
        /// <summary>
        /// Last allocated size. It starts at zero, so the first nonzero allocation causes a reset.
        /// </summary>
        double _width;
        double _height;

        McuSchemaPageViewModel _viewModel;

        public McuSchemaPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // BindingContext must already be a McuSchemaPageViewModel here; otherwise _viewModel
            // is null and the next line throws.
            _viewModel = BindingContext as McuSchemaPageViewModel;
            _viewModel.Drawing.CanvasView = canvas;
            canvas.InvalidateSurface();

            // Matched by the unsubscribe in OnDisappearing, so repeated appear and disappear
            // cycles keep only one handler attached.
            _viewModel.PropertyChanged += Vm_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            _viewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(McuSchemaPageViewModel.IsResetVisible) && !_viewModel.IsResetVisible)
            {
                tabView.SelectedIndex = 0;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A layout pass at the same size returns early, so the reset below runs only when the
            // width or height actually changes.
            if (Math.Abs(width - _width) < double.Epsilon && Math.Abs(height - _height) < double.Epsilon)
            {
                return;
            }

            _width = width;
            _height = height;

            (BindingContext as McuSchemaPageViewModel).OnReset();
            (BindingContext as McuSchemaPageViewModel).Drawing.ResetDrawing();
        }
    }
}
