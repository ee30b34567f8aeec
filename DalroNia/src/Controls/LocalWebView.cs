/*
 * Adds a bindable string Uri property to WebView; the class itself only stores and returns the
 * value and does nothing more with it.
 */
using System;
using Xamarin.Forms;

namespace DalroNia.Controls
{
    public class LocalWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(
                propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(LocalWebView),
                defaultValue: default);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}
