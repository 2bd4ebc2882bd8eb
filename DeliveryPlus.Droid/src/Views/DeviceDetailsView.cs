/*
 * The Device Details screen shows the DeviceDetails layout; the menu, scanner pausing and Back
 * handling come from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Device Details")]
    internal class DeviceDetailsView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DeviceDetails);
        }
    }
}
