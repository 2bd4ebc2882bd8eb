/*
 * Opens the Setup activity and, once the base view is created, shows the Setup layout as its
 * content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Setup")]
    public class SetupView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Setup);
        }
    }
}
