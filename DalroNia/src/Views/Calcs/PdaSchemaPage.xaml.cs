using DalroNia.Controls;
using DalroNia.ViewModels.Calcs;
using System;

namespace DalroNia.Views.Calcs
{
    public partial class PdaSchemaPage : CustomContentPage
    {
        private double _width;
        private double _height;
        public PdaSchemaPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The canvas is handed to the drawing here, not in the constructor, because BindingContext
        /// is only set after construction.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as PdaSchemaPageViewModel).Drawing.CanvasView = canvas;
            // Forces a PaintSurface so the diagram draws as soon as the page shows.
            canvas.InvalidateSurface();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can be called many times. The first time may be
            // with an "incorrect" size, like the entire screen, so we only
            // reset the drawing if the size _changes_, since we'll get a
            // second call (or third, or fourth) with the correct size.
            if (Math.Abs(width - _width) < double.Epsilon && Math.Abs(height - _height) < double.Epsilon)
                return;

            // Cache the new size so later calls with the same size return early; without it every
            // layout pass would reset the drawing and discard the user's edits.
            _width = width;
            _height = height;
            (BindingContext as PdaSchemaPageViewModel).OnReset();
            (BindingContext as PdaSchemaPageViewModel).Drawing.ResetDrawing();
        }
    }
}
