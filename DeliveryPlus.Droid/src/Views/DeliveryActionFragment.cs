using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// The delivery action dialog of the Main screen: it offers what can be done with the route
    /// and completes the task with the choice; a dismiss without a choice gives Cancel.
    /// </summary>
    public class DeliveryActionFragment : CommandDialogFragment
    {
        private Delivery _delivery;

        public static DeliveryActionFragment NewInstance(Delivery delivery, TaskCompletionSource<ViewCommandID> taskSource)
        {
            return new DeliveryActionFragment { _delivery = delivery, TaskSource = taskSource };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.Fragment_DeliveryAction, container, false);
            view.FindViewById<TextView>(Resource.Id.tvHeader).Text = $"Route {_delivery.Route} shipping {_delivery.ShipDate:d}";

            // Download follows DeliveryActionViewModel.IsDownloadAvailable: nothing of the route sent.
            Wire(view, Resource.Id.btnDownload, ViewCommandID.DownloadDelivery, !_delivery.IsSent
                && _delivery.DeliveryStatus != DeliveryStatus.Sent && _delivery.DeliveryStatus != DeliveryStatus.PartialSent);
            Wire(view, Resource.Id.btnView, ViewCommandID.ViewStops, _delivery.IsLoaded);
            Wire(view, Resource.Id.btnMap, ViewCommandID.MapStops, _delivery.IsLoaded);
            Wire(view, Resource.Id.btnSendStop, ViewCommandID.SendDelivery, _delivery.IsLoaded);
            Wire(view, Resource.Id.btnDelete, ViewCommandID.DeleteDelivery, true);
            Wire(view, Resource.Id.btnCancel, ViewCommandID.Cancel, true);
            return view;
        }
    }
}
