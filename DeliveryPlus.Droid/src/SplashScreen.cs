using Android.App;
using DeliveryPlus.Core;
using MvvmCross.Platforms.Android.Views;

namespace DeliveryPlus.Droid
{
    /// <summary>The launcher: shows the splash layout while the setup runs, then the app's first screen.</summary>
    [Activity(Label = "Delivery Plus", MainLauncher = true, NoHistory = true)]
    public class SplashScreen : MvxSplashScreenActivity<Setup, App>
    {
        public SplashScreen() : base(Resource.Layout.Splash)
        {
        }
    }
}
