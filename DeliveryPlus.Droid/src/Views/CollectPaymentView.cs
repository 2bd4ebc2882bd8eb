/*
 * The Collect Payment screen shows the CollectPayment layout; the menu, scanner pausing and Back
 * handling come from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Collect Payment")]
    internal class CollectPaymentView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CollectPayment);
        }
    }
}
