/*
 * Shows Android toasts, modal alert dialogs and short warning tones for the shared dialog service.
 * DisplayAlertAsync is the interface entry point: it moves onto the current top activity's UI
 * thread and awaits ShowAlertDialogAsync. That task is finished by a button click handler, or
 * faulted if building the dialog throws. The beep methods block the calling thread while each tone
 * plays.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using DeliveryPlus.Core.Services;
using Android.Media;
using System.Threading;

namespace DeliveryPlus.Droid.Services
{
    internal class DisplayAlert : IDialogService
    {
        /// <summary>
        /// The toast is fired and forgotten. The returned task is already complete and does not
        /// wait for the toast to disappear.
        /// </summary>
        public Task ShowToastAsync(string Message)
        {
            Android.Widget.Toast.MakeText(global::Android.App.Application.Context, Message, Android.Widget.ToastLength.Short).Show();

            return Task.FromResult<object>(null);
        }

        public Task<DialogButton?> ShowAlertDialogAsync(string Title, string Message, string OKButtonText, string CancelButtonText, string Button3Text)
        {
            // Completed later from a button's click handler, so the returned task stays pending
            // until the user taps a button.
            TaskCompletionSource<DialogButton?> tcs = new TaskCompletionSource<DialogButton?>();

            try
            {
                var builder = new Android.App.AlertDialog.Builder(Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity);

                // SetCancelable(false) stops a back press or an outside tap from closing the
                // dialog without any button setting a result.
                builder.SetTitle(Title)
                    .SetMessage(Message)
                    .SetCancelable(false)
                    .SetPositiveButton(OKButtonText, (s, args) =>
                    {
                        tcs.SetResult(DialogButton.OKButton);
                    });

                // A null or empty caption leaves the button out entirely, so a dialog without the
                // other two captions can only end with OKButton.
                if (!String.IsNullOrEmpty(CancelButtonText))
                {
                    builder.SetNegativeButton(CancelButtonText, (s, args) =>
                    {
                        tcs.SetResult(DialogButton.CancelButton);
                    });
                }

                if (!String.IsNullOrEmpty(Button3Text))
                {
                    builder.SetNeutralButton(Button3Text, (s, args) =>
                    {
                        tcs.SetResult(DialogButton.Button3);
                    });
                }

                builder.Create().Show();
            }
            catch (Exception exc)
            {
                tcs.SetException(exc);
            }

            return tcs.Task;
        }


        Task<DialogButton?> IDialogService.DisplayAlertAsync(string Title, string Message, string OKButtonText, string CancelButtonText, string Button3Text)
        {
            TaskCompletionSource<DialogButton?> tcs = new TaskCompletionSource<DialogButton?>();

            // The dialog is built on the UI thread. The returned task completes with whichever
            // button ends the inner dialog, or faults when the dialog cannot be shown.
            Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity.RunOnUiThread(async () =>
            {
                try
                {
                    // Awaiting inside the lambda passes the inner result or exception on to the
                    // task returned to the caller.
                    tcs.SetResult(await ShowAlertDialogAsync(Title, Message, OKButtonText, CancelButtonText, Button3Text));
                }
                catch (Exception exc)
                {
                    tcs.SetException(exc);
                }
            });

            return tcs.Task;
        }

        public void WarningBeep()
        {
            try
            {
                // Three tones are played back to back. Each call blocks for about 200 ms, so the
                // warning takes roughly 600 ms on the calling thread.
                ShortBeep();
                ShortBeep();
                ShortBeep();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WARNINGBEEP EXCEPTION : " + exc.Message);
            }
        }

        public void ShortBeep()
        {
            try
            {
                // Uses the notification stream at volume 100, the top of ToneGenerator's 0 to 100
                // range.
                ToneGenerator toneGen = new ToneGenerator(Stream.Notification, 100);
                toneGen.StartTone(Tone.CdmaAlertCallGuard, 200);
                // Sleeping for the tone's length keeps Release from cutting the tone off before it
                // has played.
                Thread.Sleep(200);
                toneGen.Release();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("ShortBeep EXCEPTION : " + exc.Message);
            }
        }
    }
}
