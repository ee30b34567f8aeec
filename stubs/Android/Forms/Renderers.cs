// Stand-in for Xamarin.Forms.Platform.Android: ExportRendererAttribute, FormsAppCompatActivity, the renderer bases the head derives from (WebViewRenderer, AppCompat.MasterDetailPageRenderer) and renderer creation by the Registrar.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>[assembly: ExportRenderer(typeof(element), typeof(renderer))]: Forms.Init registers it.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Shows the Forms application in this activity and starts it (Application.OnStart). Every element that joins the
        /// application's tree gets its platform (IsPlatformEnabled), as Android's renderers give it; alerts wait for that.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.DescendantAdded += (sender, e) => { if (e.Element is VisualElement v) v.IsPlatformEnabled = true; };
            foreach (var v in application.Descendants().OfType<VisualElement>()) v.IsPlatformEnabled = true;
            PhoneSystem.Post(application.SendStart);
            PhoneSystem.RaiseChanged();
        }

        /// <summary>Back goes to the Forms pages first (modal page, then the page's own handling); the activity finishes only if they do not take it.</summary>
        public override void OnBackPressed()
        {
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                var modal = main.Navigation.ModalStack;
                if (modal.Count > 0)
                {
                    if (!modal[modal.Count - 1].SendBackButtonPressed()) _ = main.Navigation.PopModalAsync();
                    return;
                }

                if (main.SendBackButtonPressed()) return;
            }

            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        /// <summary>The renderer registered (by [ExportRenderer], at Forms.Init) for the element's type or nearest base type, attached to the element; null if none is.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        /// <summary>Attaches the element: OnElementChanged, then OnElementPropertyChanged for each of its property changes.</summary>
        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChanged;
            Element = (TView)element;
            if (Element != null) Element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>Creates the native WebView and loads the element's Source when it is a URL.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.NewElement?.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url)) Control.LoadUrl(source.Url);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName && Element.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Control.LoadUrl(source.Url);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>The flyout (master-detail) page's drawer: closing the drawer hides the flyout (IsPresented = false).</summary>
    public class MasterDetailPageRenderer : global::AndroidX.DrawerLayout.Widget.DrawerLayout, IVisualElementRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element) => Element = element;

        private protected override void DrawersClosed()
        {
            if (Element is FlyoutPage page) PhoneSystem.RunOnMain(() => page.IsPresented = false);
        }
    }
}
