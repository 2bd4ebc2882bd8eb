/*
 * Activity for the ViewStops layout that asks the user, through a dialog, for a command on one
 * stop and hands the choice back to the view model. OnCreate binds the view model's
 * GetCommandInteraction one way to the view's property of the same name. OnCommandRequested awaits
 * GetCommand for the request's stop and passes the answer to the request's SetResultCallback.
 */
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.ViewModels;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace DeliveryPlus.Droid.Views
{	
	[Activity (Label = "View Stops")]	
	internal class ViewStopsView : BaseView
	{
		public new ViewStopsViewModel ViewModel
	    {
            		get { return base.ViewModel as ViewStopsViewModel; }
    	}
    	
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ViewStops);

			MvxFluentBindingDescriptionSet<ViewStopsView, ViewStopsViewModel> set = this.CreateBindingSet<ViewStopsView, ViewStopsViewModel>();
			set.Bind(this).For(view => view.GetCommandInteraction).To(viewModel => viewModel.GetCommandInteraction).OneWay();
			set.Apply();
        }

		protected override async void OnCommandRequested (object sender, MvxValueEventArgs<GetCommandQuestion> e)
		{
			var answer = await GetCommand (e.Value.Stop);

			e.Value.SetResultCallback.Invoke(answer);
		}

	    public Task<ViewCommandID> GetCommand(Stop Stop)
	    {
	        var taskSource = new TaskCompletionSource<ViewCommandID>();

	        try
	        {
	            var fragTrans = FragmentManager.BeginTransaction();

	            // Any earlier dialog with the same tag is removed in this transaction, so at most
	            // one stays open.
	            var prev = FragmentManager.FindFragmentByTag("getcommand_dialog");
	            if (prev != null)
	            {
		            fragTrans.Remove(prev);
	            }
	            fragTrans.AddToBackStack(null);

	            string stopHeader = $"Stop {Stop.StopNumber} to {Stop.Name}";
	            // taskSource goes to the dialog; GetCommand itself completes it only on the
	            // failure path below, so the returned task stays pending until the dialog
	            // completes it.
	            var dlg = StopActionFragment.NewInstance(null, stopHeader, Stop.CurrentStopStatus, taskSource);

	            dlg.Show(fragTrans, "getcommand_dialog");
            }
	        catch (System.Exception ex)
	        {
	            System.Console.WriteLine("Exception : " + ex.Message);
	            System.Console.WriteLine("Trace : " + ex.StackTrace);
	            // A failure to show the dialog faults the task, so the await in OnCommandRequested
	            // rethrows it and the result callback is not invoked.
	            taskSource.SetException(ex);
	        }

	        return taskSource.Task;
	    }
    }
}
