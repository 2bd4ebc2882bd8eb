using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// The stop action dialog: it offers what can be done with the stop and completes the task
    /// with the choice. Every way out completes it; a dismiss without a choice gives Cancel.
    /// </summary>
    public class StopActionFragment : CommandDialogFragment
    {
        private string _header;
        private StopStatus _status;

        public static StopActionFragment NewInstance(Bundle bundle, string header, StopStatus status, TaskCompletionSource<ViewCommandID> taskSource)
        {
            return new StopActionFragment { _header = header, _status = status, TaskSource = taskSource };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.Fragment_StopAction, container, false);
            view.FindViewById<TextView>(Resource.Id.tvStopNum).Text = _header;

            // Signing and payment follow the start of the delivery.
            bool started = _status != StopStatus.Undelivered;
            Wire(view, Resource.Id.btnBeginDeliery, ViewCommandID.BeginDelivery, true);
            Wire(view, Resource.Id.btnSignStop, ViewCommandID.SignStop, started);
            Wire(view, Resource.Id.btnMakePayment, ViewCommandID.MakePayment, started);
            Wire(view, Resource.Id.btnMap, ViewCommandID.MapStops, true);
            Wire(view, Resource.Id.btnCancel, ViewCommandID.Cancel, true);
            return view;
        }
    }
}
