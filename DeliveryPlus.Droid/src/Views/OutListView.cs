/*
 * Opens the Outs activity and, once the base view is created, shows the OutList layout as its
 * content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Outs")]
    internal class OutListView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OutList);
        }
    }
}
