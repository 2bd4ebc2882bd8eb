/*
 * Activity titled Please Stretch that only shows the StretchReminder layout, with everything else
 * inherited from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Please Stretch")]
    class StretchReminderView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.StretchReminder);
        }
    }
}
