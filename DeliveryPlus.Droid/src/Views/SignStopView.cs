/*
 * Shows the SignStop layout and binds the view model's signature request interaction and its saved
 * signature one way into the pad-handling properties this view inherits from SignatureCaptureView.
 */
using Android.App;
using Android.OS;
using DeliveryPlus.Core.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>Signing the stop: the view model asks for the pad's signature when it saves.</summary>
    [Activity(Label = "Sign Stop")]
    internal class SignStopView : SignatureCaptureView
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SignStop);

            // The binding follows SetContentView because setting SignatureData draws on the pad
            // found in this layout.
            MvxFluentBindingDescriptionSet<SignStopView, SignStopViewModel> set = this.CreateBindingSet<SignStopView, SignStopViewModel>();
            set.Bind(this).For(view => view.GetSignatureDataInteraction).To(viewModel => viewModel.GetSignatureDataInteraction).OneWay();
            set.Bind(this).For(view => view.SignatureData).To(viewModel => viewModel.SignatureData).OneWay();
            set.Apply();
        }
    }
}
