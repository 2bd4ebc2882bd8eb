/*
 * The Comm Log screen shows the CommLog layout; the menu, scanner pausing and Back handling come
 * from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Comm Log")]
    internal class CommLogView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CommLog);
        }
    }
}
