using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// The main screen. The activity is kept while it lives, so that scans from the built-in
    /// scanner can be handed to the app on its UI thread.
    /// </summary>
    [Activity(Label = "Delivery Plus")]
    public class MainView : BaseView
    {
        public static Activity LastMainViewActivity { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LastMainViewActivity = this;
            SetContentView(Resource.Layout.Main);
        }

        protected override void OnResume()
        {
            base.OnResume();
            LastMainViewActivity = this;
        }

        protected override void OnDestroy()
        {
            if (LastMainViewActivity == this)
                LastMainViewActivity = null;
            base.OnDestroy();
        }
    }
}
