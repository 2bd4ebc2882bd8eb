using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// A dialog of command buttons: the button tapped completes the task with its command, and
    /// every other way out (back, a touch outside) completes it with Cancel.
    /// </summary>
    public abstract class CommandDialogFragment : DialogFragment
    {
        protected TaskCompletionSource<ViewCommandID> TaskSource { get; set; }

        protected void Wire(View view, int buttonId, ViewCommandID command, bool enabled)
        {
            Button button = view.FindViewById<Button>(buttonId);
            if (button == null)
                return;
            button.Enabled = enabled;
            button.Click += (s, e) =>
            {
                TaskSource.TrySetResult(command);
                Dismiss();
            };
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            TaskSource.TrySetResult(ViewCommandID.Cancel);
            base.OnDismiss(dialog);
        }
    }
}
