/*
 * Opens the Printer Selection activity and, once the base view is created, shows the
 * PrinterSelection layout as its content.
 */
using Android.App;
using Android.OS;

namespace DeliveryPlus.Droid.Views
{
    [Activity(Label = "Printer Selection")]
    internal class PrinterSelectionView : BaseView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PrinterSelection);
        }
    }
}
