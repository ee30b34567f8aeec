 /*
  * Base page that shows a toolbar icon while IsDeviceIconVisible is true and runs
  * DeviceBannerCommand when that icon is tapped. The constructor binds both properties to
  * same-named properties of the page's BindingContext, so a view model drives them. The visibility
  * callback adds or removes a single ToolbarItem, which is created lazily and reused, so its tap
  * handler is attached only once.
  */
 using Prism.Commands;
 using Xamarin.Forms;
 using Xamarin.Forms.Xaml;
 
 namespace DalroNia.Controls
 {
	[ContentProperty(nameof(Content))]
	public class CustomContentPage : ContentPage
	{

        public static readonly BindableProperty IsDeviceIconVisibleProperty = BindableProperty.Create(nameof(IsDeviceIconVisible),
            typeof(bool),
            typeof(CustomContentPage),
            false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnIsDeviceIconVisibleChanged);

        public bool IsDeviceIconVisible
        {
            get => (bool)GetValue(IsDeviceIconVisibleProperty);
            set => SetValue(IsDeviceIconVisibleProperty, value);
        }

        /// <summary>
        /// Runs only when the value actually changes, so a true arrives after a false that removed
        /// the icon, and the item is never added twice.
        /// </summary>
        static void OnIsDeviceIconVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (CustomContentPage)bindable;

            page.ShowDeviceIcon((bool)newValue);
        }


        public static readonly BindableProperty DeviceBannerCommandProperty = BindableProperty.Create(nameof(DeviceBannerCommand),
            typeof(DelegateCommand),
            typeof(CustomContentPage),
            null,
            defaultBindingMode: BindingMode.OneWay);

        public DelegateCommand DeviceBannerCommand
        {
            get => (DelegateCommand)GetValue(DeviceBannerCommandProperty);
            set => SetValue(DeviceBannerCommandProperty, value);
        }

        /// <summary>
        /// Null until the icon is first shown; it is kept after hiding so the next show reuses the
        /// same item.
        /// </summary>
        private ToolbarItem _deviceIcon;

        public CustomContentPage()
        {
            // Opts the page into Material visual rendering for its controls.
            Visual = VisualMarker.Material;

            // The binding paths resolve against the BindingContext, so the page's own properties
            // mirror the view model's.
            SetBinding(IsDeviceIconVisibleProperty, new Binding(nameof(IsDeviceIconVisible)));
            SetBinding(DeviceBannerCommandProperty, new Binding(nameof(DeviceBannerCommand)));
        }


        void ShowDeviceIcon(bool show)
        {
            if (show)
            {
                if (_deviceIcon == null)
                {
                    _deviceIcon = new ToolbarItem()
                    {
                        IconImageSource = ImageSource.FromFile("device_toolbar_icon.png"),
                        IsDestructive = true
                    };

                    // DeviceBannerCommand is read at tap time, so a command swapped in later
                    // through binding is the one run. A null command, or CanExecute returning
                    // false, makes the tap do nothing.
                    _deviceIcon.Clicked += (s, e) =>
                    {
                        if(DeviceBannerCommand?.CanExecute() == true)
                        {
                            DeviceBannerCommand.Execute();
                        }
                    }; 
                }

                ToolbarItems.Add(_deviceIcon);
            }
            else
            {
                // Covers hiding before the icon was ever created, as when false is set first.
                if(_deviceIcon != null)
                    ToolbarItems.Remove(_deviceIcon);
            }
        }

    }
 }
