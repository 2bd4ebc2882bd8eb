/*
 * The Confirm Invoice Scan screen shows the ConfirmInvoiceScan layout; the menu, scanner pausing
 * and Back handling come from BaseView.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Confirm Invoice Scan")]
    internal class ConfirmInvoiceScanView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ConfirmInvoiceScan);
        }
    }
}
