// Stand-in for Rg.Plugins.Popup (Pages): a ContentPage shown over the current page through PopupNavigation.
using System.Linq;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty BackgroundInputTransparentProperty =
            BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        /// <summary>True: taps outside the popup's content reach the page below.</summary>
        public bool BackgroundInputTransparent
        {
            get => (bool)GetValue(BackgroundInputTransparentProperty);
            set => SetValue(BackgroundInputTransparentProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>
        /// Called by the host when the user taps outside the popup's content. Closes the popup when
        /// CloseWhenBackgroundIsClicked, through the same stack removal as going back.
        /// Returns true when the popup was closed.
        /// </summary>
        public bool SendBackgroundClicked()
        {
            if (!CloseWhenBackgroundIsClicked)
                return false;

            var navigation = PopupNavigation.Instance;
            if (!navigation.PopupStack.Contains(this))
                return false;

            navigation.RemovePageAsync(this);
            return true;
        }

        /// <summary>
        /// Back on a popup is not handled by the page itself, so Popup.SendBackPressed closes it.
        /// (The Page default would try a modal pop on the page's parent.)
        /// </summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
