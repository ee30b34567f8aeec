// Stand-in for Xamarin.Forms.Maps: Pin and PinType, a marked place on a Map.

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Pin keeps its type, position, address and label as bindable properties, and ToString joins
    /// them into the one line the host prints for each pin on a map, leaving the address off when
    /// it is null or empty.
    /// </summary>
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult,
    }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), string.Empty);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>E.g. "Place pin 'Example Instruments Ltd' at 53.798328, -1.768808 (Address)".</summary>
        public override string ToString()
        {
            string text = $"{Type} pin '{Label}' at {Position}";
            return string.IsNullOrEmpty(Address) ? text : text + " (" + Address + ")";
        }
    }
}
