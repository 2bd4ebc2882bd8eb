/*
 * The Database Statistics screen shows the DBStatistics layout; the menu, scanner pausing and Back
 * handling come from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Database Statistics")]
    internal class DBStatisticsView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DBStatistics);
        }
    }
}
