/*
 * Shows a bundled PDF in a LocalWebView by loading the PDF.js viewer from the app's assets and
 * passing the document path as its file parameter. The page loads when the element first attaches
 * while visible. It reloads whenever the element becomes visible, and whenever its Uri changes
 * while it is visible.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using DalroNia.Controls;
using System;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalroNia.Controls.LocalWebView), typeof(DalroNia.Droid.Renderers.LocalWebViewRenderer))]

namespace DalroNia.Droid.Renderers
{
    public class LocalWebViewRenderer : WebViewRenderer
    {
        public LocalWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            // A hidden element is skipped here and loads later, when IsVisible turns true.
            if (e.NewElement != null && Element.IsVisible)
            {
                LoadPdf();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                if (Element.IsVisible)
                {
                LoadPdf();
                }
            }
            else if (e.PropertyName == LocalWebView.UriProperty.PropertyName)
            {
                // A Uri change while the element is hidden is not loaded until the element is
                // shown.
                if (Element.IsVisible)
                LoadPdf();
            }
        }

        void LoadPdf()
        {
            var webView = Element as LocalWebView;

            // Universal file access lets the viewer page, which is itself a file URL, fetch the
            // PDF from another file URL.
            Control.Settings.AllowUniversalAccessFromFileURLs = true;
            Control.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            // The document path is percent-encoded (a space as %20, not '+') before it is nested as the
            // viewer's file parameter, so characters such as '&' or spaces do not break the query string.
            Control.LoadUrl($"file:///android_asset/pdfjs-1/web/viewer.html?file={$"file:///android_asset/Content/{Uri.EscapeDataString(webView.Uri)}"}&zoom=page-width");
        }
    }
}
