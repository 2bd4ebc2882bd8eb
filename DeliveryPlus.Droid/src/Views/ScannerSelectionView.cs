/*
 * Opens the Scanner Selection activity and, once the base view is created, shows the
 * ScannerSelection layout as its content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Scanner Selection")]
    internal class ScannerSelectionView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ScannerSelection);
        }
    }
}
