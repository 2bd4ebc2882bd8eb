/*
 * Shows a stop's saved signature on a read-only pad and answers the view model's requests for that
 * signature as an image. OnCreate sets the layout, then binds two view-model properties one way
 * into this view. Setting the interaction subscribes OnSignatureBitmapRequested to its Requested
 * event, and setting SignatureData loads the strokes onto the pad. Each request is answered
 * through the callback it carries, with an image of the width and height it asks for. OnDestroy
 * clears the interaction so that the handler is detached.
 */
using System.Drawing;
using Android.App;
using Android.OS;
using DeliveryPlus.Core.ViewModels;
using DeliveryPlus.Droid.CustomControls;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>The receipt: it shows the stop's saved signature and hands its image to the printer.</summary>
    [Activity(Label = "Print Receipt")]
    internal class PrintReceiptView : BaseView
    {
        private IMvxInteraction<PrintReceiptViewModel.GetSignatureBitmapParameters> _getSignatureBitmapInteraction;

        public IMvxInteraction<PrintReceiptViewModel.GetSignatureBitmapParameters> GetSignatureBitmapInteraction
        {
            get { return _getSignatureBitmapInteraction; }
            // The previous interaction is unsubscribed first, so a rebinding does not leave a
            // second handler attached.
            set
            {
                if (_getSignatureBitmapInteraction != null)
                    _getSignatureBitmapInteraction.Requested -= OnSignatureBitmapRequested;
                _getSignatureBitmapInteraction = value;
                if (_getSignatureBitmapInteraction != null)
                    _getSignatureBitmapInteraction.Requested += OnSignatureBitmapRequested;
            }
        }

        /// <summary>The saved signature, drawn on the read-only pad.</summary>
        public string SignatureData
        {
            get { return SignatureText.FromStrokes(Pad.Strokes); }
            set { Pad.LoadStrokes(SignatureText.ToStrokes(value)); }
        }

        private ReadOnlySignatureView Pad => FindViewById<ReadOnlySignatureView>(Resource.Id.spvSignature);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PrintReceipt);

            // The bindings are applied after SetContentView because setting SignatureData draws on
            // the pad, and Pad finds that pad in this layout.
            MvxFluentBindingDescriptionSet<PrintReceiptView, PrintReceiptViewModel> set = this.CreateBindingSet<PrintReceiptView, PrintReceiptViewModel>();
            set.Bind(this).For(view => view.GetSignatureBitmapInteraction).To(viewModel => viewModel.GetSignatureBitmapInteraction).OneWay();
            set.Bind(this).For(view => view.SignatureData).To(viewModel => viewModel.SignatureData).OneWay();
            set.Apply();
        }

        private void OnSignatureBitmapRequested(object sender, MvxValueEventArgs<PrintReceiptViewModel.GetSignatureBitmapParameters> e)
        {
            e.Value.SetSignatureBitmapCallback(Pad.GetImage(new Size(e.Value.BitmapWidth, e.Value.BitmapHeight)));
        }

        protected override void OnDestroy()
        {
            GetSignatureBitmapInteraction = null;
            base.OnDestroy();
        }
    }
}
