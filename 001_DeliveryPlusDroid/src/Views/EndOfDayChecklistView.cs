using Android.App;
using Android.OS;
using DeliveryPlus.Core.ViewModels;
using DeliveryPlus.Droid.CustomControls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Xamarin.Controls;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>The end-of-day checklist: the view model asks for the pad's signature when it saves.</summary>
    [Activity(Label = "End of Day Checklist")]
    internal class EndOfDayChecklistView : BaseView
    {
        private IMvxInteraction<SignStopViewModel.GetSignatureDataParameters> _getSignatureDataInteraction;

        public IMvxInteraction<SignStopViewModel.GetSignatureDataParameters> GetSignatureDataInteraction
        {
            get { return _getSignatureDataInteraction; }
            set
            {
                if (_getSignatureDataInteraction != null)
                    _getSignatureDataInteraction.Requested -= OnSignatureRequested;
                _getSignatureDataInteraction = value;
                if (_getSignatureDataInteraction != null)
                    _getSignatureDataInteraction.Requested += OnSignatureRequested;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.EndOfDayChecklist);

            MvxFluentBindingDescriptionSet<EndOfDayChecklistView, EndOfDayChecklistViewModel> set = this.CreateBindingSet<EndOfDayChecklistView, EndOfDayChecklistViewModel>();
            set.Bind(this).For(view => view.GetSignatureDataInteraction).To(viewModel => viewModel.GetSignatureDataInteraction).OneWay();
            set.Apply();
        }

        private void OnSignatureRequested(object sender, MvxValueEventArgs<SignStopViewModel.GetSignatureDataParameters> e)
        {
            SignaturePadView pad = FindViewById<SignaturePadView>(Resource.Id.spvSignature);
            e.Value.SetSignatureDataCallback(SignatureText.FromStrokes(pad.Strokes));
        }

        protected override void OnDestroy()
        {
            GetSignatureDataInteraction = null;
            base.OnDestroy();
        }
    }
}
