/*
 * The Adjust Price screen shows the AdjustPrice layout; the menu, scanner pausing and Back
 * handling come from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Adjust Price")]
    internal class AdjustPriceView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AdjustPrice);
        }
    }
}
