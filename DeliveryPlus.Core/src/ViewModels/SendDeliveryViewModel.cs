/*
 * Lets the user pick loaded deliveries and send them to the server as one command, while showing
 * progress and a timed, colored status message. Prepare stores the deliveries passed in.
 * Initialize wraps every loaded delivery from DeliveryPlusDB in a SendDeliveryItem, pre-selects
 * the ones that match, and keeps DeliveriesSelectedForSending current through each item's
 * PropertyChanged. VerifyAndSend re-reads each selected delivery, asks the user about resends,
 * incomplete stops and missing signatures, then runs one command through ActiveCommandRepository
 * and closes. The repository's static events, attached in the constructor and detached in
 * ViewDestroy, drive the activity flags, counters and status message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DeliveryPlus.Core.CommServer;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// Both the input and the return value use Parameters. Prepare reads Deliveries, and after a
    /// send the view closes with a Parameters whose Function is "SentData".
    /// </summary>
    internal class SendDeliveryViewModel : BaseViewModel<SendDeliveryViewModel.Parameters, SendDeliveryViewModel.Parameters>
    {
        #region Startup
        /// <summary>
        /// Deliveries handed in by Prepare. Initialize uses them only to decide which items start
        /// selected. This is null if Deliveries was never assigned.
        /// </summary>
        List<Delivery> _startupDeliveries;

        public class Parameters : BaseViewParameters
        {
            List<Delivery> _deliveries;
            public List<Delivery> Deliveries
            {
                get { return _deliveries; }
                // Assigning null stores an empty list, but the getter still returns null if the
                // setter never ran, so callers check for null.
                set
                {
                    if (value == null)
                        _deliveries = new List<Delivery>();
                    else
                        _deliveries = value;
                }
            }

            public string Function { get; set; }
        }
        #endregion

        #region Delivery List
        List<SendDeliveryItem> _deliveryList;
        /// <summary>
        /// Assigning the list recounts the selected items. Later toggles are counted by
        /// Itm_PropertyChanged. Example: three items with two SendRoute flags set give 2.
        /// </summary>
        public List<SendDeliveryItem> DeliveryList
        {
            get => _deliveryList;
            set
            {
                SetProperty(ref _deliveryList, value);
                DeliveriesSelectedForSending = value == null ? 0 : value.Count(x => x.SendRoute);
            }
        }

        /// <summary>
        /// One selectable row. SendRoute is its only mutable state. The other properties read
        /// through to the wrapped delivery, or return empty or default values when there is none.
        /// </summary>
        public class SendDeliveryItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(sender: this, new PropertyChangedEventArgs(v));
            }

            public SendDeliveryItem(Delivery delivery)
            {
                _delivery = delivery;
                // The command flips SendRoute, whose change notification makes the view model
                // recount the selection.
                _toogleSendStatus = new MvxCommand(() =>
                {
                    SendRoute = !SendRoute;
                });
            }

            readonly Delivery _delivery;

            bool _sendRoute;
            public bool SendRoute
            {
                get => _sendRoute;
                set
                {
                    // Notifications fire only on a real change. SendRouteString is raised too,
                    // because it is derived from SendRoute.
                    if (_sendRoute != value)
                    {
                        _sendRoute = value;
                        OnPropertyChanged(nameof(SendRoute));
                        OnPropertyChanged(nameof(SendRouteString));
                    }
                }
            }

            public string SendRouteString
            {
                get
                {
                    if (SendRoute)
                        return "Yes";
                    else
                        return "No";
                }
            }

            public ICommand ToggleSendStatus => _toogleSendStatus;
            readonly MvxCommand _toogleSendStatus;

            public string Company
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.Company;
                    else
                        return string.Empty;
                }
            }

            /// <summary>
            /// Only the date part is exposed, so the row shows and passes on the day without a time
            /// of day.
            /// </summary>
            public DateTime ShipDate
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.ShipDate.Date;
                    else
                        return DateTime.MinValue;
                }
            }

            public string Route
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.Route;
                    else
                        return string.Empty;
                }
            }

            public string Driver
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.Driver;
                    else
                        return string.Empty;
                }
            }

            /// <summary>
            /// Placeholder stands in for a missing delivery.
            /// </summary>
            public DeliveryStatus DeliveryStatus
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.DeliveryStatus;
                    else
                        return DeliveryStatus.Placeholder;
                }
            }

            /// <summary>
            /// Read from the delivery captured in Initialize, not from the record VerifyAndSend
            /// fetches again.
            /// </summary>
            public bool IsSent
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.IsSent;
                    else
                        return false;
                }
            }

            public string Location
            {
                get
                {
                    if (_delivery != null)
                        return _delivery.Location;
                    else
                        return string.Empty;
                }
            }
        }
        #endregion

        #region Activity Started/Canceled
        bool _isActivityRunning;
        public bool IsActivityRunning
        {
            get => _isActivityRunning;
            set
            {
                if (_isActivityRunning != value)
                {
                    // Starting an activity resets CancelActivity, so that a later cancel request
                    // is a change and takes effect. Stopping an activity hides the record counter.
                    if (value)
                        CancelActivity = false;
                    else
                        ShowRecordCount = false;

                    _isActivityRunning = value;
                    RaisePropertyChanged(() => IsActivityRunning);
                }
            }
        }

        bool _cancelActivity;
        public bool CancelActivity
        {
            get => _cancelActivity;
            set
            {
                if (_cancelActivity != value)
                {
                    _cancelActivity = value;
                    RaisePropertyChanged(() => CancelActivity);

                    if (_cancelActivity)
                    {
                        // Only a cancel request cancels the commands in the repository; clearing
                        // the flag when an activity starts leaves them running.
                        ActiveCommandRepository.CancelAllCommands();
                        // Marking the activity stopped here also hides the record count. A later
                        // CommStatusChanged(false) then finds no change and skips its display-time
                        // branch.
                        ActivityMessage = "Activity Canceled.";
                        IsActivityRunning = false;
                    }
                }
            }
        }

        bool _showRecordCount;
        public bool ShowRecordCount
        {
            get { return _showRecordCount; }
            set
            {
                if (_showRecordCount != value)
                {
                    _showRecordCount = value;
                    RaisePropertyChanged(() => ShowRecordCount);
                }
            }
        }

        #endregion

        #region Busy and Deliveries selected for sending

        private bool _isBusy;
        /// <summary>
        /// Guards VerifyAndSend against a second run while its dialogs and awaits are pending.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        int _deliveriesSelectedForSending;
        public int DeliveriesSelectedForSending
        {
            get => _deliveriesSelectedForSending;
            set => SetProperty(ref _deliveriesSelectedForSending, value);
        }

        /// <summary>
        /// ByteCount and RecordCount change only through the repository's ByteCountUpdate event.
        /// </summary>
        int _byteCount;
        public int ByteCount
        {
            get => _byteCount;
            private set => SetProperty(ref _byteCount, value);
        }

        int _recordCount;
        public int RecordCount
        {
            get => _recordCount;
            private set => SetProperty(ref _recordCount, value);
        }
        #endregion

        #region Error Messages and Status

        string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (ErrorMessage != value)
                {
                    _errorMessage = value;
                    RaisePropertyChanged(() => ErrorMessage);
                }

                // A non-empty message restarts the timer even when the text is unchanged, so
                // repeating a message extends its display. EndErrorMessageTimer clears
                // ShowErrorMessage before it empties the message, so the else branch does not call
                // it again.
                if (!string.IsNullOrEmpty(value))
                {
                    StartErrorMessageTimer();
                }
                else
                {
                    if (ShowErrorMessage)
                        EndErrorMessageTimer(null);
                }
            }
        }

        bool _showErrorMessage;
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                if (_showErrorMessage != value)
                {
                    _showErrorMessage = value;
                    RaisePropertyChanged(() => ShowErrorMessage);
                }
            }
        }

        /// <summary>
        /// Set by SetErrorMessage: green for NoError, orange for Canceled, red for anything else.
        /// </summary>
        MvxColor _errorMessageColor;
        public MvxColor ErrorMessageColor
        {
            get { return _errorMessageColor; }
            set
            {
                if (_errorMessageColor != value)
                {
                    _errorMessageColor = value;
                    RaisePropertyChanged(() => ErrorMessageColor);
                }
            }
        }

        /// <summary>
        /// Raises a change on every set, even for the same text. Connection status updates and
        /// cancel requests set it.
        /// </summary>
        public string ActivityMessage
        {
            get { return _activityMessage; }
            set
            {
                _activityMessage = value;
                RaisePropertyChanged(() => ActivityMessage);
            }
        }

        /// <summary>
        /// A new command is built on every read. Running it sets CancelActivity, which cancels all
        /// repository commands.
        /// </summary>
        public ICommand CancelAllCommands
        {
            get
            {
                return new MvxCommand(() =>
                {
                    CancelActivity = true;
                });
            }
        }

        /// <summary>
        /// Time in milliseconds. Zero or less keeps the message until it is replaced or cleared.
        /// Changing the value while a message is shown restarts the timer, so the new time counts
        /// from the change.
        /// </summary>
        public int ErrorMessageDisplayTime
        {
            get { return _errorMessageDisplayTime; }
            set
            {
                _errorMessageDisplayTime = value;
                RaisePropertyChanged(() => ErrorMessageDisplayTime);
                if (ShowErrorMessage)
                    StartErrorMessageTimer();
            }
        }

        /// <summary>
        /// Starts as NotSet. SetErrorMessage updates it, and CommStatusChanged uses it to choose
        /// how long the final message stays.
        /// </summary>
        ServerCommandError _lastCommandError = ServerCommandError.NotSet;
        public ServerCommandError LastCommandError
        {
            get => _lastCommandError;
            private set
            {
                if (_lastCommandError != value)
                {
                    _lastCommandError = value;
                    RaisePropertyChanged(() => LastCommandError);
                }
            }
        }

        int _errorMessageDisplayTime;

        /// <summary>
        /// One-shot timer: its period is always Infinite, and StartErrorMessageTimer sets only the
        /// due time.
        /// </summary>
        System.Threading.Timer _errTimer;
        string _activityMessage;
        #endregion

        #region Constructor and Destructor
        public SendDeliveryViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // Created disarmed, with both times Infinite. Its callback, EndErrorMessageTimer, runs
            // on a thread-pool thread when the due time passes.
            _errTimer = new Timer(EndErrorMessageTimer, state: null, Timeout.Infinite, Timeout.Infinite);

            // These are static events, so every handler added here is removed in ViewDestroy when
            // the view finishes.
            ActiveCommandRepository.ByteCountUpdate += ActiveCommandRepository_ByteCountUpdate;
            ActiveCommandRepository.CommandComplete += ActiveCommandRepository_CommandComplete;
            ActiveCommandRepository.CommStatusChanged += ActiveCommandRepository_CommStatusChanged;
            ActiveCommandRepository.ConnectionStatusUpdate += ActiveCommandRepository_ConnectionStatusUpdate;
        }

        /// <summary>
        /// The constructor attached the handlers to the static ActiveCommandRepository events, which
        /// keep this view model alive, so they are detached when the view is destroyed.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                ActiveCommandRepository.ByteCountUpdate -= ActiveCommandRepository_ByteCountUpdate;
                ActiveCommandRepository.CommandComplete -= ActiveCommandRepository_CommandComplete;
                ActiveCommandRepository.CommStatusChanged -= ActiveCommandRepository_CommStatusChanged;
                ActiveCommandRepository.ConnectionStatusUpdate -= ActiveCommandRepository_ConnectionStatusUpdate;
            }
            base.ViewDestroy(viewFinishing);
        }

        ~SendDeliveryViewModel()
        {
            ActiveCommandRepository.ByteCountUpdate -= ActiveCommandRepository_ByteCountUpdate;
            ActiveCommandRepository.CommandComplete -= ActiveCommandRepository_CommandComplete;
            ActiveCommandRepository.CommStatusChanged -= ActiveCommandRepository_CommStatusChanged;
            ActiveCommandRepository.ConnectionStatusUpdate -= ActiveCommandRepository_ConnectionStatusUpdate;
        }

        #endregion

        #region Activity Events
        /// <summary>
        /// A connection update appears both as the activity text and as the colored status message.
        /// </summary>
        void ActiveCommandRepository_ConnectionStatusUpdate(object sender, CommandResult commandStatus)
        {
            ActivityMessage = commandStatus.Message;
            SetErrorMessage(commandStatus.Message, commandStatus.ErrorCode);
        }

        /// <summary>
        /// Display-time work runs only on a transition. IsActivityRunning is assigned every time,
        /// and its setter ignores unchanged values. On stop, the last result picks the time:
        /// NoError keeps the message 2000 ms, and for example Canceled keeps it 7500 ms.
        /// </summary>
        void ActiveCommandRepository_CommStatusChanged(object sender, bool commsRunning)
        {
            if (commsRunning != IsActivityRunning)
            {
                if (commsRunning)
                {
                    SetErrorMessage(string.Empty, ServerCommandError.NoError);
                    // Zero display time while comms run keeps each status message on screen until
                    // the next one arrives. It is set after SetErrorMessage, which gives 2000 ms
                    // while no activity is running yet.
                    ErrorMessageDisplayTime = 0;
                    ShowRecordCount = true;
                }
                else
                {
                    ShowRecordCount = false;
                    ErrorMessageDisplayTime = LastCommandError == ServerCommandError.NoError ? 2000 : 7500;
                }
            }

            IsActivityRunning = commsRunning;
        }

        void ActiveCommandRepository_CommandComplete(object sender, CommandResult commandStatus)
        {
            SetErrorMessage(commandStatus.Message, commandStatus.ErrorCode);
        }

        /// <summary>
        /// The repository passes the record count before the byte count.
        /// </summary>
        void ActiveCommandRepository_ByteCountUpdate(object sender, int recordCnt, int byteCount)
        {
            ByteCount = byteCount;
            RecordCount = recordCnt;
        }

        /// <summary>
        /// The message is shown before the timer is armed. Example: a 2000 ms display time hides it
        /// two seconds later, while 0 maps to Infinite and leaves it shown.
        /// </summary>
        void StartErrorMessageTimer()
        {
            if (_errTimer != null)
            {
                ShowErrorMessage = true;
                _errTimer.Change(ErrorMessageDisplayTime > 0 ? ErrorMessageDisplayTime : Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Used both as the timer callback and to clear a shown message when an empty one is set.
        /// It disarms the timer so no further callback fires.
        /// </summary>
        void EndErrorMessageTimer(object state)
        {
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            if (_errTimer != null)
                _errTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// The display time is chosen only when no activity is running, so the zero set during
        /// comms is not overridden. The message is assigned last, so the timer starts with the
        /// chosen time. Example: Canceled while idle gives orange text for 7500 ms.
        /// </summary>
        public void SetErrorMessage(string message, ServerCommandError result)
        {
            if (result == ServerCommandError.NoError)
                ErrorMessageColor = MvxColors.Green;
            else if (result == ServerCommandError.Canceled)
                ErrorMessageColor = MvxColors.Orange;
            else
                ErrorMessageColor = MvxColors.Red;

            LastCommandError = result;
            if (!IsActivityRunning)
                ErrorMessageDisplayTime = LastCommandError == ServerCommandError.NoError ? 2000 : 7500;

            ErrorMessage = message;
        }
        #endregion

        #region ViewModel Method Overrides
        public override void Prepare(Parameters parameter)
        {
            // May store null. Initialize checks for it.
            _startupDeliveries = parameter.Deliveries;
        }

        public override async Task Initialize()
        {
            List<SendDeliveryItem> items = new List<SendDeliveryItem>();
            // Only deliveries whose IsLoaded flag is set are listed.
            IEnumerable<Delivery> toAdd = from x in (await DeliveryPlusDB.GetAllDeliveries()) where x.IsLoaded select x;
            foreach (Delivery dlv in toAdd)
            {
                SendDeliveryItem s = new SendDeliveryItem(dlv);
                // The handler is attached before SendRoute may be set below. DeliveryList is still
                // the old list at that point, so the count becomes correct when items is assigned
                // at the end.
                s.PropertyChanged += Itm_PropertyChanged;
                // A delivery is pre-selected when company, ship date (date part only) and route
                // all match. Other fields are ignored.
                if (_startupDeliveries != null && _startupDeliveries.FindIndex(x => x.Company == dlv.Company
                                                                                    && x.ShipDate.Date == dlv.ShipDate.Date
                                                                                    && x.Route == dlv.Route) >= 0)
                {
                    s.SendRoute = true;
                }

                items.Add(s);
            }

            // Assigning through the property recounts the selected items.
            DeliveryList = items;
        }

        /// <summary>
        /// Any SendRoute change on an item recounts the whole list rather than adjusting the count
        /// by one.
        /// </summary>
        void Itm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SendDeliveryItem.SendRoute))
            {
                DeliveriesSelectedForSending = DeliveryList == null ? 0 : DeliveryList.Count(x => x.SendRoute);
            }
        }
        #endregion

        #region Verify and available option selection.
        private MvxCommand _verifyAndSendCommand;
        public ICommand VerifyAndSendCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                _verifyAndSendCommand = _verifyAndSendCommand ?? new MvxCommand(() =>
                {
                    VerifyAndSend();
                });
                return _verifyAndSendCommand;
            }
        }

        /// <summary>
        /// Runs as async void from the command. IsBusy is set first, so taps during the awaited
        /// dialogs are ignored.
        /// </summary>
        async void VerifyAndSend()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                // The selection is copied before the loop, so the items unchecked below do not
                // change the loop.
                List<SendDeliveryItem> sendItems = DeliveryList.Where(x=>x.SendRoute).ToList();
                if (sendItems != null && sendItems.Count > 0)
                {
                    List<Delivery> deliveriesToSend = new List<Delivery>();
                    foreach (SendDeliveryItem itm in sendItems)
                    {
                        try
                        {
                            //Make sure all the stops have been done and this has not already been sent.
                            Delivery dlv = await DeliveryPlusDB.GetDelivery(itm.Company, itm.Route, itm.ShipDate);
                            bool sendThis = true;
                            if(dlv == null)
                            {
                                // A delivery that cannot be fetched is unchecked and skipped
                                // without further prompts.
                                await App.DisplayAlertAsync("Error", $"Unable to retrieve Delivery {itm.Route}.{System.Environment.NewLine}It will be skipped.", "OK");
                                itm.SendRoute = false;
                                sendThis = false;
                                continue;
                            }

                            // The user's answer counts as consent only when it equals
                            // DialogButton.OKButton. Any other answer drops the delivery.
                            if (itm.IsSent)
                            {
                                var toAsk = await App.DisplayAlertAsync("Already Sent", $"Delivery { itm.Route } already sent.{System.Environment.NewLine}Send it again?", "Yes", "No");
                                sendThis = toAsk == DialogButton.OKButton;
                            }

                            // A delivery with no completed stops is skipped even if the user
                            // agreed to resend it. The stops are read again below for the detailed
                            // checks.
                            if((await DeliveryPlusDB.GetStopsForDelivery(itm.Company, itm.ShipDate, itm.Route)).ToList().Count(x=>x.CurrentStopStatus == StopStatus.DeliveryCompleted) == 0)
                            {
                                sendThis = false;
                                await App.DisplayAlertAsync("Error", $"No stops completed on delivery {itm.Route}.{System.Environment.NewLine}It will be skipped.", "OK");
                            }

                            if (sendThis)
                            {
                                IEnumerable<Stop> stops = await DeliveryPlusDB.GetStopsForDelivery(itm.Company, itm.ShipDate, itm.Route);
                                foreach (Stop s in stops)
                                {
                                    // Each incomplete stop prompts separately. Declining drops the
                                    // whole delivery and ends the loop. Accepting moves on to the
                                    // next stop without checking the signature.
                                    if (s.CurrentStopStatus != StopStatus.DeliveryCompleted)
                                    {
                                        var toAsk = await App.DisplayAlertAsync("Undelivered Stop", $"Stop {s.StopNumber} for delivery {itm.Route} is incomplete.{System.Environment.NewLine}Send delivery anyway", "Yes", "No");
                                        if (toAsk != DialogButton.OKButton)
                                        {
                                            sendThis = false;
                                            break;
                                        }
                                        continue;
                                    }
                                    // An empty SignatureID or a null lookup result both count as a
                                    // missing signature and trigger the prompt.
                                    Signature stopSig = s.SignatureID == Guid.Empty ? null: (await DeliveryPlusDB.GetSignature(s.SignatureID));
                                    if (stopSig == null)
                                    {
                                        var toAsk = await App.DisplayAlertAsync("Missing Signature", $"Stop {s.StopNumber} for delivery {itm.Route} was not signed.{System.Environment.NewLine}Send delivery anyway", "Yes", "No");
                                        if (toAsk != DialogButton.OKButton)
                                        {
                                            sendThis = false;
                                            break;
                                        }
                                    }
                                }

                                // The fetched record is sent, not the snapshot held by the item. A
                                // dropped delivery is unchecked so the list shows what was left
                                // out.
                                if (sendThis)
                                    deliveriesToSend.Add(dlv);
                                else
                                    itm.SendRoute = false;
                            }
                            else
                            {
                                // Reached when the user declined a resend or no stop was
                                // completed.
                                itm.SendRoute = false;
                            }
                        }
                        catch
                        {
                            //Error. Ignore and continue.
                        }
                    }

                    if (deliveriesToSend.Count > 0)
                    {
                        string cmdString = string.Empty;
                        foreach (Delivery rtd in deliveriesToSend)
                        {
                            // Builds one line per delivery, joined by "\n": SendRteData, route,
                            // company and ship date as MM/dd/yyyy, separated by tabs. Example: two
                            // deliveries give
                            // "SendRteData\tR1\tC1\t01/02/2024\nSendRteData\tR2\tC1\t01/02/2024".
                            string dlString = $"{cmdString}{(string.IsNullOrEmpty(cmdString) ? string.Empty : "\n")}SendRteData\t{rtd.Route}\t{rtd.Company}\t{rtd.ShipDate.ToString("MM/dd/yyyy", App.USCultureFormat)}";
                            cmdString = dlString;
                        }

                        // All chosen deliveries go to the repository as a single command, so its
                        // events report progress for the whole batch.
                        Guid commandID = ActiveCommandRepository.CreateCommand(cmdString);
                        try
                        {
                            await App.ShowToast("Sending Route Data");
                            var result = await ActiveCommandRepository.RunCommand(commandID);
                            // A failed result is only reported to the user. The view still sets
                            // its return value and closes.
                            if (result.ErrorCode != ServerCommandError.NoError)
                            {
                                await App.DisplayAlertAsync("Comm Error", "Error sending deliveries" + Environment.NewLine + result.Message, "OK");

                            }

                            // The return value tells the caller that data was sent.
                            SetReturnValue(new Parameters() { Function = "SentData" });
                            await CallClose();
                        }
                        catch { };
                    }
                    else
                    {
                        // Reached when every selected delivery was skipped during verification.
                        await App.DisplayAlertAsync(string.Empty, "No deliveries selected for transmission", "OK");

                    }
                }
                else
                {
                    // Reached when no item had SendRoute set.
                    await App.DisplayAlertAsync(string.Empty, "No deliveries selected to transmit.", "OK");
                }
                // Reset after every branch inside the guard, so the command can run again.
                IsBusy = false;
            }
        }

        #endregion
    }
}
