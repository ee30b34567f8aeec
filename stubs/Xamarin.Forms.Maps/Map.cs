// Stand-in for Xamarin.Forms.Maps: Map, a view holding a visible region and pins, shown by the host as text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// A map view without tiles: it keeps the region last moved to and its pins. The host shows it
    /// with <see cref="ToString"/> (one line for the region, then one line per pin) and can follow
    /// <see cref="MapChanged"/> to redraw.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        public Map()
        {
            _pins.CollectionChanged += OnPinsChanged;
        }

        /// <summary>Whether the phone's own location is shown (the host has none to show).</summary>
        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public IList<Pin> Pins => _pins;

        /// <summary>The region last given to MoveToRegion; null until then.</summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>Host-facing: raised when the region or the pins change.</summary>
        public event EventHandler MapChanged;

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
            MapChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Cast<Pin>().Any(p => p == null))
                throw new ArgumentException("A map pin cannot be null.");
            if (e.OldItems != null)
                foreach (Pin pin in e.OldItems)
                    if (pin.Parent == this)
                        pin.Parent = null;
            foreach (var pin in _pins)
            {
                if (pin.Parent != this)
                    pin.Parent = this;
                SetInheritedBindingContext(pin, BindingContext);
            }
            MapChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var pin in _pins)
                SetInheritedBindingContext(pin, BindingContext);
        }

        /// <summary>
        /// The map as text, e.g.
        /// "Map: centre 53.798328, -1.768808, radius 482.8 km (300 mi)" then
        /// "  Place pin 'Example Instruments Ltd' at 53.798328, -1.768808 (Address)".
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder("Map: ");
            text.Append(VisibleRegion == null ? "no region" : VisibleRegion.ToString());
            if (IsShowingUser)
                text.Append(", showing user");
            foreach (var pin in _pins)
                text.Append(Environment.NewLine).Append("  ").Append(pin);
            return text.ToString();
        }
    }
}
