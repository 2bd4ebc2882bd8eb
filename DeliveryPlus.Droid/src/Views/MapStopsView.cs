/*
 * Opens the Map Stops activity and, once the base view is created, shows the MapStops layout as
 * its content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Map Stops")]
    internal class MapStopsView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.MapStops);
        }
    }
}
