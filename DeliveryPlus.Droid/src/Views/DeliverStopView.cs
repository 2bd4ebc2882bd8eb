/*
 * The Deliver Stop screen shows the DeliverStop layout; the menu, scanner pausing and Back
 * handling come from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Deliver Stop")]
    internal class DeliverStopView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DeliverStop);
        }
    }
}
