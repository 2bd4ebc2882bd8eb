/*
 * Base class for the app's screens, with an input parameter type and a result type. It copies each
 * screen's scanner, voice and diagnostics flags into the static App settings when the view
 * appears. Between ViewCreated and ViewDestroy it answers App.CollectDiagnosticData with the lines
 * from GatherDiagnosticData. It gives the view two interactions to handle: a dialog request, and a
 * request to choose a command, which GetCommandAsync turns into an awaitable task. Closing first
 * runs ViewClosing, then hands the value last given to SetReturnValue to the navigation service.
 */
using DeliveryPlus.Core.Abstractions;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using Plugin.Geolocator;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.ViewModels
{
    public abstract class BaseViewModel<T,TReturn> : MvxViewModel<T, TReturn>, IBaseViewWithClose, IBaseViewWithScanAndVoiceSupport
        where T : class where TReturn : class
    {
        /// <summary>
        /// Interactions the view subscribes to; raising one asks the view to show UI and report
        /// back through the callback inside the request.
        /// </summary>
        private readonly MvxInteraction<DialogInteraction> _dialogInteraction = new MvxInteraction<DialogInteraction>();
        private MvxInteraction<GetCommandQuestion> _getCommandInteraction = new MvxInteraction<GetCommandQuestion>();

        protected readonly IMvxNavigationService _navigationService;

        public IMvxInteraction<DialogInteraction> DialogInteraction => _dialogInteraction;
        public IMvxInteraction<GetCommandQuestion> GetCommandInteraction => _getCommandInteraction;

        /// <summary>
        /// Stays null until SetReturnValue is called; both close paths pass it as the navigation
        /// result.
        /// </summary>
        private TReturn _viewResult;

        public BaseViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Adds this screen's data to the app-wide diagnostic report, but only when the screen opts
        /// in through ViewSupportsDiagnostics.
        /// </summary>
        private void App_CollectDiagnosticData(object sender, DiagnosticDataListEventArgs e)
        {
            if (ViewSupportsDiagnostics)
            {
                List<string> tmpStr = new List<string>();
                // We want to synchronously wait until GatherDiagnosticData has completed.
                Task.Factory.StartNew(async () =>
                {
                    // StartNew with an async lambda returns a Task<Task>; Unwrap makes Wait block
                    // until GatherDiagnosticData has actually finished, not just until its first
                    // await.
                    tmpStr.AddRange(await GatherDiagnosticData());
                }).Unwrap().Wait();

                DiagnosticData diagData = new DiagnosticData() { ScreenName = ViewName };
                diagData.DiagnosticText.AddRange(tmpStr);
                e.AddDiagnosticData(diagData);
            }
        }

        public virtual bool ViewSupportsVoice => false;
        public virtual bool ViewSupportsScanner => false;
        public virtual bool ViewSupportsDiagnostics => false;
        public virtual string ViewName => string.Empty;

        /// <summary>
        /// The returned task completes only when a handler of GetCommandInteraction invokes
        /// SetResultCallback, and that callback may be called only once, because a second SetResult
        /// throws; if Raise throws, the task is faulted instead of the exception escaping.
        /// </summary>
        protected Task<ViewCommandID> GetCommandAsync(Stop Stop, Delivery Delivery)
        {
            // Create a task that will be returned.
            TaskCompletionSource<ViewCommandID> tcs = new TaskCompletionSource<ViewCommandID>();
            try
            {
                // Create our question.
                GetCommandQuestion gc =  new GetCommandQuestion()
                {
                    SetResultCallback = new Action<ViewCommandID>((ViewCommandID resultCommand) =>
                   {
                       // Set the answer of this task.
                       tcs.SetResult(resultCommand);
                   }),
                    Stop = Stop,
                    Delivery = Delivery
                };

                // Now ask the question.
                _getCommandInteraction.Raise(gc);
            }
            catch (Exception e)
            {
                // Something bad happened.
                tcs.SetException(e);
            }
            return tcs.Task;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // We want local values in the app to
            // track scanner and voice enable based on current
            // screens capabilities.
            App.ViewSupportsScanner = ViewSupportsScanner;
            // These flags are only written here, so they always reflect the screen that appeared
            // most recently.
            App.ViewSupportsVoice = ViewSupportsVoice;
            App.ViewSupportsDiagnostics = ViewSupportsDiagnostics;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The scanner is turned on only when it is enabled app-wide and this screen declares
            // scanner support.
            if (App.EnableScanner && ViewSupportsScanner)
            {
                App.EnableScannerDelivery(true);
            }
        }

        /// <summary>
        /// The base version always returns an empty array, because retData is still null at the
        /// end; overrides call it first and append their own lines.
        /// </summary>
        protected virtual async Task<String[]> GatherDiagnosticData()
        {
            // Sub-classes can override this to provide more specific
            // diagnostic info.
            List<string> retData = null;
            await Task.Run(() =>
            {
                retData = null;
            });
            return (retData??new List<string>()).ToArray();
        }

        /// <summary>
        /// Hook that CallClose and CloseCommand both run before the navigation close.
        /// </summary>
        public virtual void ViewClosing()
        {
            // Subclass should override this method to perform any
            // necessary clean-up tasks.
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
        }

        #region MvvmCross interface events

        // This will be called after Prepare is called, and after the
        // context for the view has been filled.  It happens just before the
        // view is made visible.
        public override void ViewCreated()
        {
            base.ViewCreated();
            // Paired with the unsubscribe in ViewDestroy; without it the static App event would
            // keep this view model alive and still collect its data after the view is gone.
            App.CollectDiagnosticData += App_CollectDiagnosticData;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            App.CollectDiagnosticData -= App_CollectDiagnosticData;
        }

        #endregion


        public void SetReturnValue(TReturn retVal)
        {
            _viewResult = retVal;
        }

        /// <summary>
        /// A new command is built on every read; its action does not await the close, so close
        /// failures are not observed.
        /// </summary>
        public virtual System.Windows.Input.ICommand CloseCommand => new MvxCommand(pm);

        public Task<bool> CallClose()
        {
            ViewClosing();
            // Unlike pm, this returns the close task, so callers can await the navigation.
            return _navigationService.Close<TReturn>(this, _viewResult);
        }

        private void pm()
        {
            ViewClosing();
            _navigationService.Close<TReturn>(this, _viewResult);

        }
    }

    public class BaseViewParameters
    {
    }

    public class DialogInteraction
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OKButtonText { get; set; }
        public string CancelButtonText { get; set; }
        public string Button3Text { get; set; }

        /// <summary>
        /// Receives whichever button the user chose in the dialog.
        /// </summary>
        public Action<DialogButton> DialogButtonResultCallback { get; set; }
    }

    public class GetCommandQuestion
    {
        // Incoming parameters.
        public Stop Stop { get; set; }
        public Delivery Delivery { get; set; }

        /// <summary>
        /// The view calls this with the chosen command, which completes the task returned by
        /// GetCommandAsync.
        /// </summary>
        public Action<ViewCommandID> SetResultCallback { get; set; }
    }
}
