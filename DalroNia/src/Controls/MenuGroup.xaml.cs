/*
 * Builds a tappable menu row that swaps between a default view and a selected view, and can expand
 * a content area beneath it. A tap works out the next state from IsOpen alone and writes
 * IsSelected, whose change handler swaps the views and runs Command. Only when the content
 * presenter holds children does it also write IsOpen, whose handler shows the presenter and
 * rotates the right icons; then it raises MenuSelected. The other bindable properties copy their
 * values onto paired named elements from the XAML, so both views show the same text and font while
 * each keeps its own icons. IsSelected and IsOpen bind two-way, so changes made by a tap flow back
 * to a bound source.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalroNia.Controls;

namespace DalroNia.Controls
{
    public partial class MenuGroup : Grid
    {
        /// <summary>
        /// Raised after every tap, once IsSelected and IsOpen have been written. It carries no
        /// state, so handlers read IsSelected or IsOpen from the sender.
        /// </summary>
        public event EventHandler MenuSelected;

        public MenuGroup()
        {
            InitializeComponent();

            // The default and selected views both route taps to one handler, so which view is
            // visible does not change how a tap is handled.
            TapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            SelectedTapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            bool isOpen = false;
            bool isSelected = false;
            // Captured before any property changes. When the presenter has no children the group
            // acts as a plain selectable item, and IsOpen is left alone here.
            bool hasSelectedContent = OpenContentPresenter.Children.Count > 0;

            // The four branches reduce to one rule: a closed group becomes open and selected, and
            // an open group becomes closed and unselected. IsSelected plays no part; for example,
            // IsOpen false with IsSelected true gives true and true.
            if (!IsOpen && !IsSelected)
            {
                //   Opening - current tapped menu
                isOpen = true;
                isSelected = true;
            }
            else if (!IsOpen && IsSelected)
            {
                //   Opening - single menu
                isOpen = true;
                isSelected = true;
            }
            else if (IsOpen && !IsSelected)
            {
                //   Closing - current tapped menu
                isOpen = false;
                isSelected = false;
            }
            else if (IsOpen && IsSelected)
            {
                //   Closing - single menu
                isOpen = false;
                isSelected = false;
            }

            // Written before IsOpen, so Command runs from OnIsSelectedChanged before the content
            // expands. Without content IsOpen stays false, so every tap sets IsSelected to true.
            IsSelected = isSelected;

            if (hasSelectedContent)
            {
                IsOpen = isOpen;
            }

            // Raised on every tap, whether or not either property actually changed value.
            OnMenuSelected();
        }

        void OnMenuSelected()
        {
            MenuSelected?.Invoke(this, new EventArgs());
        }

        #region Bindable properties

        /// <summary>
        /// IsSelected bindable property
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create("IsSelected", typeof(Boolean), typeof(Grid), default(Boolean), propertyChanged: OnIsSelectedChanged, defaultBindingMode: BindingMode.TwoWay);
        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Keeps exactly one of DefaultView and SelectedView visible. Command runs only when the
        /// group becomes selected, never when it is deselected.
        /// </summary>
        static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            Boolean isSelected = (Boolean)newValue;

            view.DefaultView.IsVisible = !isSelected;
            view.SelectedView.IsVisible = isSelected;

            if (isSelected && view.Command != null)
            {
                view.Command.Execute(view.CommandParameter);
            }
        }


        /// <summary>
        /// IsOpen bindable property
        /// </summary>
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create("IsOpen", typeof(Boolean), typeof(Grid), default(Boolean), propertyChanged: OnIsOpenChanged, defaultBindingMode: BindingMode.TwoWay);
        public Boolean IsOpen
        {
            get { return (Boolean)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Does nothing when the presenter is empty, so a binding that sets IsOpen on a group
        /// without content changes the property value but leaves the presenter and icons as they
        /// were.
        /// </summary>
        static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            var isOpen = (Boolean)newValue;

            int contentCount = view.OpenContentPresenter.Children.Count;

            if (contentCount > 0)
            {
                view.OpenContentPresenter.IsVisible = isOpen;
                // Both right icons rotate so the arrow matches whichever of the two views is
                // visible. With the default OpenRotation of -90, an open group shows its icons at
                // -90 degrees and a closed one at 0.
                view.RightIcon.Rotation = isOpen ? view.OpenRotation : 0;
                view.SelectedRightIcon.Rotation = isOpen ? view.OpenRotation : 0;
            }
        }


        /// <summary>
        /// OpenRotation bindable property
        /// </summary>
        public static readonly BindableProperty OpenRotationProperty = BindableProperty.Create("OpenRotation", typeof(int), typeof(Grid), -90, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Has no change handler, so a new value only shows up on the next IsOpen change.
        /// </summary>
        public int OpenRotation
        {
            get { return (int)GetValue(OpenRotationProperty); }
            set { SetValue(OpenRotationProperty, value); }
        }


        /// <summary>
        /// Command property
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(Grid), default(ICommand), defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Executed with CommandParameter only from OnIsSelectedChanged, and CanExecute is not
        /// checked first.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        /// <summary>
        /// CommandParameter property
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(string), typeof(Grid), default(string), defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Passed as-is to Command.Execute when the group becomes selected.
        /// </summary>
        public string CommandParameter
        {
            get { return (string)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }


        /// <summary>
        /// Text bindable property
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(String), typeof(Grid), default(String), propertyChanged: OnTextChanged, defaultBindingMode: BindingMode.OneWay);
        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The same text goes to both labels, so switching between the default and selected views
        /// keeps the caption.
        /// </summary>
        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            String text = (String)newValue;

            view.LabelText.Text = text;
            view.SelectedLabelText.Text = text;
        }


        /// <summary>
        /// FontAttributes bindable property
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Grid), default(FontAttributes), propertyChanged: OnFontAttributesChanged, defaultBindingMode: BindingMode.OneWay);
        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        /// <summary>
        /// Like Text, the font is copied to both labels so the two views look alike apart from
        /// their icons.
        /// </summary>
        static void OnFontAttributesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            FontAttributes font = (FontAttributes)newValue;

            view.LabelText.FontAttributes = font;
            view.SelectedLabelText.FontAttributes = font;
        }


        /// <summary>
        /// LeftIconSource bindable property
        /// </summary>
        public static readonly BindableProperty LeftIconSourceProperty = BindableProperty.Create("LeftIconSource", typeof(String), typeof(Grid), default(String), propertyChanged: OnLeftIconSourcePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public String LeftIconSource
        {
            get { return (String)GetValue(LeftIconSourceProperty); }
            set { SetValue(LeftIconSourceProperty, value); }
        }

        static void OnLeftIconSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            var leftIconSource = newValue as String;

            // The string is turned into an ImageSource through the implicit conversion from string
            // that Xamarin.Forms provides.
            view.LeftIcon.Source = (ImageSource)leftIconSource;
        }


        /// <summary>
        /// SelectedLeftIconSource bindable property
        /// </summary>
        public static readonly BindableProperty SelectedLeftIconSourceProperty = BindableProperty.Create("SelectedLeftIconSource", typeof(String), typeof(Grid), default(String), propertyChanged: OnSelectedLeftIconSourcePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public String SelectedLeftIconSource
        {
            get { return (String)GetValue(SelectedLeftIconSourceProperty); }
            set { SetValue(SelectedLeftIconSourceProperty, value); }
        }

        static void OnSelectedLeftIconSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            var selectedLeftIconSource = newValue as String;

            // The selected view has its own left icon, so it can show a different image from the
            // default view.
            view.SelectedLeftIcon.Source = (ImageSource)selectedLeftIconSource;
        }


        /// <summary>
        /// RightIconSource bindable property
        /// </summary>
        public static readonly BindableProperty RightIconSourceProperty = BindableProperty.Create("RightIconSource", typeof(String), typeof(Grid), default(String), propertyChanged: OnRightIconSourcePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public String RightIconSource
        {
            get { return (String)GetValue(RightIconSourceProperty); }
            set { SetValue(RightIconSourceProperty, value); }
        }

        static void OnRightIconSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            var rightIconSource = newValue as String;

            // Only the default view's right icon; its rotation is driven separately by
            // OnIsOpenChanged.
            view.RightIcon.Source = (ImageSource)rightIconSource;
        }


        /// <summary>
        /// SelectedRightIconSource bindable property
        /// </summary>
        public static readonly BindableProperty SelectedRightIconSourceProperty = BindableProperty.Create("SelectedRightIconSource", typeof(String), typeof(Grid), default(String), propertyChanged: OnSelectedRightIconSourcePropertyChanged, defaultBindingMode: BindingMode.OneWay);
        public String SelectedRightIconSource
        {
            get { return (String)GetValue(SelectedRightIconSourceProperty); }
            set { SetValue(SelectedRightIconSourceProperty, value); }
        }

        static void OnSelectedRightIconSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            var selectedRightIconSource = newValue as String;

            view.SelectedRightIcon.Source = (ImageSource)selectedRightIconSource;
        }


        /// <summary>
        /// SelectedContent bindable property
        /// </summary>
        public static readonly BindableProperty SelectedContentProperty = BindableProperty.Create("SelectedContent", typeof(Object), typeof(Grid), default(Object), propertyChanged: OnSelectedContentChanged, defaultBindingMode: BindingMode.OneWay);
        public Object SelectedContent
        {
            get { return GetValue(SelectedContentProperty); }
            set { SetValue(SelectedContentProperty, value); }
        }

        /// <summary>
        /// The value must be a View or null. Any other object throws InvalidCastException at this
        /// cast, even though the property is typed Object.
        /// </summary>
        static void OnSelectedContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as MenuGroup;
            var selectedContent = (View)newValue;

            // Setting content does not change IsOpen or visibility. The tap handler and
            // OnIsOpenChanged check the presenter's children only when they run.
            view.OpenContentPresenter.Content = selectedContent;
        }

        #endregion
    }
}
