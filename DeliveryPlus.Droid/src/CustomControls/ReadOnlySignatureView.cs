/*
 * Shows a signature pad that can display a signature but takes no input, because its touch events
 * are dropped or swallowed before the base pad can draw a stroke.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Controls;

namespace DeliveryPlus.Droid.CustomControls
{
    public class ReadOnlySignatureView : SignaturePadView
    {
        public ReadOnlySignatureView(Context context) : base(context)
        {
        }

        public ReadOnlySignatureView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ReadOnlySignatureView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override bool OnFilterTouchEventForSecurity(MotionEvent e)
        {
            // Returning false tells Android to drop the event rather than dispatch it to this
            // view.
            return false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Any event that still arrives is reported as handled without the base pad seeing it,
            // so no stroke is drawn.
            return true;
        }
    }
}
