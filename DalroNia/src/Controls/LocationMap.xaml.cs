/*
 * Code-behind for a map view that, once its XAML is loaded, centres the map on one fixed position
 * with a 300-mile radius and adds a single place pin there.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DalroNia.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationMap : ContentView
    {
        public LocationMap()
        {
            // Must run first, because it creates the map element used below.
            InitializeComponent();

            Position pos = new Position(53.798328, -1.768808);
            MapSpan span = MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(300));
            map.MoveToRegion(span);

            map.Pins.Add(new Pin()
            {
                Position = pos,
                Type = PinType.Place,
                Label = "Example Instruments Ltd",
                Address = "Address"
            });
        }
    }
}
