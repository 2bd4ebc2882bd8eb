/*
 * Opens the Select Weights activity and, once the base view is created, shows the SelectWeights
 * layout as its content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Select Weights")]
    internal class SelectWeightsView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SelectWeights);
        }
    }
}
