using System.Threading.Tasks;
using Android.App;
using Android.OS;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.ViewModels;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// The main screen: the day's routes. The activity is kept while it lives, so that scans from
    /// the built-in scanner can be handed to the app on its UI thread.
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

            MvxFluentBindingDescriptionSet<MainView, MainViewModel> set = this.CreateBindingSet<MainView, MainViewModel>();
            set.Bind(this).For(view => view.GetCommandInteraction).To(viewModel => viewModel.GetCommandInteraction).OneWay();
            set.Apply();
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

        /// <summary>Asks what to do with the delivery and hands the choice back to the view model.</summary>
        protected override async void OnCommandRequested(object sender, MvxValueEventArgs<GetCommandQuestion> e)
        {
            var taskSource = new TaskCompletionSource<ViewCommandID>();
            DeliveryActionFragment.NewInstance(e.Value.Delivery, taskSource).Show(FragmentManager.BeginTransaction(), "deliveryaction_dialog");
            e.Value.SetResultCallback.Invoke(await taskSource.Task);
        }
    }
}
