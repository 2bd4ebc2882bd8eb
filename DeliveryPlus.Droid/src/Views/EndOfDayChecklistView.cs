/*
 * Shows the checklist layout and binds the signature request and the signature text from the view
 * model onto the SignatureCaptureView base.
 */
using Android.App;
using Android.OS;
using DeliveryPlus.Core.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>The end-of-day checklist: the view model asks for the pad's signature when it saves.</summary>
    [Activity(Label = "End of Day Checklist")]
    internal class EndOfDayChecklistView : SignatureCaptureView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.EndOfDayChecklist);

            // Both bindings are one-way, from the view model to the view, so what is drawn on the
            // pad does not flow back through SignatureData.
            MvxFluentBindingDescriptionSet<EndOfDayChecklistView, EndOfDayChecklistViewModel> set = this.CreateBindingSet<EndOfDayChecklistView, EndOfDayChecklistViewModel>();
            set.Bind(this).For(view => view.GetSignatureDataInteraction).To(viewModel => viewModel.GetSignatureDataInteraction).OneWay();
            set.Bind(this).For(view => view.SignatureData).To(viewModel => viewModel.SignatureData).OneWay();
            set.Apply();
        }
    }
}
