/*
 * Connects the page's canvas to the view model's drawing when shown, and resets both whenever the
 * page's allocated size really changes.
 */
using System;
using DalroNia.Controls;
using DalroNia.ViewModels.Calcs;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Calcs
{
	public partial class AdpSchemaPage : CustomContentPage
	{
		double _width;
		double _height;

		public AdpSchemaPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			((AdpSchemaPageViewModel)BindingContext).Drawing.CanvasView = canvas;
			// Forces a repaint once the drawing holds this canvas.
			canvas.InvalidateSurface();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Repeated layout passes with the same size return here, so the drawing isn't reset
			// needlessly.
			if (Math.Abs(width - _width) < Double.Epsilon && Math.Abs(height - _height) < Double.Epsilon)
				return;

			_width = width;
			_height = height;

			((AdpSchemaPageViewModel)BindingContext).OnReset();
			((AdpSchemaPageViewModel)BindingContext).Drawing.ResetDrawing();
		}
	}
}
