/*
 * Opens the Privacy Policy activity and, once the base view is created, shows the PrivacyPolicy
 * layout as its content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Privacy Policy")]
    public class PrivacyPolicyView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PrivacyPolicy);
        }
    }
}
