using DeliveryPlus.Core.ViewModels;
using DeliveryPlus.Droid.CustomControls;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using Xamarin.Controls;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// A screen with a signature pad (spvSignature): it shows the saved signature, and when its
    /// view model asks for the signature, the pad's strokes are handed back as text, empty when
    /// nothing was drawn.
    /// </summary>
    internal abstract class SignatureCaptureView : BaseView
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

        /// <summary>The signature that the view model loads when it opens, drawn on the pad.</summary>
        public string SignatureData
        {
            get { return SignatureText.FromStrokes(Pad.Strokes); }
            set { Pad.LoadStrokes(SignatureText.ToStrokes(value)); }
        }

        private SignaturePadView Pad => FindViewById<SignaturePadView>(Resource.Id.spvSignature);

        private void OnSignatureRequested(object sender, MvxValueEventArgs<SignStopViewModel.GetSignatureDataParameters> e)
        {
            e.Value.SetSignatureDataCallback(SignatureData);
        }

        protected override void OnDestroy()
        {
            GetSignatureDataInteraction = null;
            base.OnDestroy();
        }
    }
}
