/*
 * Opens the Send Deliveries activity and, once the base view is created, shows the SendDelivery
 * layout as its content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Send Deliveries")]
    internal class SendDeliveryView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SendDelivery);
        }
    }
}
