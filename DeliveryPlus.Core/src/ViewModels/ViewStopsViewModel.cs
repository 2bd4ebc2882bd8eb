/*
 * Lists the stops of one delivery, keyed by company, route and ship date, and lets the user act on
 * each stop. Prepare stores the key, Initialize loads the Delivery and builds StopList, and each
 * StopListItem's click command calls back into RunCommandForStop, which picks an action, runs it
 * and rebuilds the list. OnBarcodeScanned matches a scanned label to exactly one stop on the route
 * and, after a confirm dialog, starts delivery for it. BeginDelivery marks the stop as started,
 * navigates to DeliverStopViewModel and clears App.DeliveryInProgress when that view returns; that
 * flag and _processingBarcode keep a scan from starting a second delivery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace DeliveryPlus.Core.ViewModels
{
    public class ViewStopsViewModel : BaseViewModel<ViewStopsViewModel.Parameters, string>
    {
        /// <summary>
        /// Set while a scan is being matched, so a second scan that arrives during the awaits is
        /// discarded rather than processed in parallel.
        /// </summary>
        private bool _processingBarcode;

        public string Company { get; private set; }

        public string Route { get; private set; }

        public DateTime ShipDate { get; private set; }

        private Delivery _currentDelivery;
        public Delivery CurrentDelivery
        {
            get => _currentDelivery;
            // Setting a different non-null delivery also rewrites MainText; setting null raises
            // the change but leaves MainText as it was.
            private set
            {
                if (_currentDelivery != value)
                {
                    _currentDelivery = value;
                    RaisePropertyChanged(() => CurrentDelivery);
                    if (value != null)
                    {
                        // Route 12 with location Depot gives "Delivery:12 Depot", a line break,
                        // "For Date: " followed by the culture's short date, and a trailing line
                        // break.
                        MainText = $"Delivery:{value.Route} {CurrentDelivery.Location}" + Environment.NewLine + $"For Date: {(value.ShipDate.ToString("d") + Environment.NewLine)}";
                    }
                }
            }
        }

        private string _mainText;
        public string MainText
        {
            get => _mainText;
            set => SetProperty(ref _mainText, value);
        }

        public override bool ViewSupportsVoice => true;

        public override bool ViewSupportsScanner => false;

        public override string ViewName
        {
            get
            {
                return "View Stops View";
            }
        }

        public override bool ViewSupportsDiagnostics
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// RebuildStopList replaces the whole list instead of editing it, so each rebuild is a new
        /// reference and SetProperty always raises a change.
        /// </summary>
        private List<StopListItem> _stopList;
        public List<StopListItem> StopList
        {
            get => _stopList;
            set => SetProperty(ref _stopList, value);
        }
        /// <summary>
        /// Wraps one Stop for a list row, exposing flags and text derived from it and a click
        /// command that hands the stop back to the owning view model.
        /// </summary>
        public class StopListItem : INotifyPropertyChanged
        {
            public StopListItem(ViewStopsViewModel parent, Stop stop)
            {
                Stop = stop;
                // The lambda reads the Stop property when the row is clicked, and it keeps a
                // reference to the parent view model for as long as the item lives.
                _clickedCommand = new MvxCommand( () =>
                {
                    parent.RunCommandForStop(Stop);
                });
            }

            private Stop _stop;
            public Stop Stop
            {
                get => _stop;
                private set
                {
                    _stop = value;
                    OnPropertyChanged(nameof(Stop));
                }
            }

            /// <summary>
            /// True only when there is a stop and its Instructions are non-empty.
            /// </summary>
            public bool IsInstructionAvail
            {
                get => _stop != null && !string.IsNullOrEmpty(_stop.Instructions);
            }

            /// <summary>
            /// Computed on each read; only the Stop setter raises PropertyChanged, and it runs once
            /// in the constructor, so bindings show these values as they were when the row was
            /// built.
            /// </summary>
            public bool ShowExtraStatus
            {
                get => _stop != null && _stop.CurrentStopStatus == StopStatus.DeliveryCompleted;
            }

            public string ExtraStatus
            {
                get
                {
                    string extraStatus = string.Empty;
                    if (Stop != null)
                    {
                        // In a US culture, a posted payment of 25 on a signed stop gives "Payment
                        // of $25.00 posted. Stop signed."; without a posted payment only the
                        // signed or NOT signed part appears.
                        extraStatus = (Stop.IsPaymentPosted ? $"Payment of {Stop.TtlPayment.ToString("C")} posted. " : string.Empty) + (Stop.IsSigned ? "Stop signed." : "Stop NOT signed.");
                    }
                    return extraStatus;
                }  
            }

            private readonly MvxCommand _clickedCommand;
            public ICommand ClickedCommand => _clickedCommand;

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }
        }

        /// <summary>
        /// Prepare copies Company, Route and ShipDate from these parameters to form the key used to
        /// look up the delivery.
        /// </summary>
        public class Parameters : BaseViewParameters
        {
            public string Company { get; set; }

            public string Route { get; set; }

            public DateTime ShipDate { get; set; }

            public string Action { get; set; }
        }
        public ViewStopsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            _processingBarcode = false;
        }

        ~ViewStopsViewModel()
        {
        }

        /// <summary>
        /// Appends to the base diagnostics a summary of the current delivery, then every row held
        /// in StopList, then the same stops read fresh from the database, so the in-memory and
        /// stored states can be compared line by line.
        /// </summary>
        protected override async Task<string[]> GatherDiagnosticData()
        {
            var diagData = new List<string>(await base.GatherDiagnosticData());

            if (this.CurrentDelivery != null)
            {
                diagData.Add("Route : " + CurrentDelivery.Route + " DT: " + CurrentDelivery.ShipDate.ToShortDateString() + " - " + CurrentDelivery.Location + " Stops: " + CurrentDelivery.NumStops.ToString() + " Status: " + CurrentDelivery.DeliveryStatus.ToString());
                diagData.Add("Stop Data Local Storage:");
                // StopList is assigned by RebuildStopList right after Initialize loads
                // CurrentDelivery.
                foreach (var s in StopList)
                {
                    diagData.Add("Stop : " + s.Stop.StopNumber.ToString() + " Name: " + s.Stop.Name + "Sts : " + s.Stop.DeliveryStatusStr + " Signed? " + s.Stop.IsSigned.ToString());

                }
                // A blank entry separates the in-memory snapshot from the database snapshot.
                diagData.Add(string.Empty);

                diagData.Add("Current Database Info:");
                foreach (var s in await DeliveryPlusDB.GetStopsForDelivery(this.CurrentDelivery.Company, this.CurrentDelivery.ShipDate, this.CurrentDelivery.Route))
                {
                    diagData.Add("Stop : " + s.StopNumber.ToString() + " Name: " + s.Name + "Sts : " + s.DeliveryStatusStr + " Signed? " + s.IsSigned.ToString());

                }


            }
            else
            {
                diagData.Add("NO CURRENT DELIVERY - CurrentDelivery is NULL.");
            }


            return diagData.ToArray();
        }


        /// <summary>
        /// Returns true when the scan was consumed and removed from BarcodeList. Returns false when
        /// the item is missing, already processing or empty, or when a delivery is in progress; in
        /// those cases the item stays in the list. It also returns false when matching throws, but
        /// the item is still removed in that case.
        /// </summary>
        private async Task<bool> OnBarcodeScanned(Guid barcodeId)
        {
            bool processed = false;
            var barcodeItem = BarcodeList.GetBarcodeItem(barcodeId) ;
            if (barcodeItem != null && !barcodeItem.IsProcessing && !string.IsNullOrEmpty(barcodeItem.BarcodeData))
            {
                // All matching below uses the uppercased scan text.
                string barcodeData = barcodeItem.BarcodeData.ToUpper();
                if (!_processingBarcode && !App.DeliveryInProgress)
                {
                    // Reset after the try/catch, so it is cleared whether matching succeeds or
                    // throws.
                    _processingBarcode = true;

                    try
                    {
                        LabelDetail foundLabel = null;
                        Stop foundStop = null;
                        var labels = await DeliverStopViewModel.GetPotentialLabels(barcodeData, CurrentDelivery.Company, CurrentDelivery.ShipDate);
                        // A label counts only if it is on this route and has a positive stop
                        // number. Labels that point to two different stops make the scan
                        // ambiguous, so no match is kept: labels for stops 3 and 3 keep stop 3,
                        // while labels for stops 3 and 5 leave none.
                        foreach (var label in labels)
                        {
                            if (label.Route == CurrentDelivery.Route && label.StopNumber > 0)
                            {
                                if (foundLabel == null)
                                {
                                    foundLabel = label;
                                }
                                else if (foundLabel.StopNumber != label.StopNumber)
                                {
                                    foundLabel = null;
                                    break;
                                }
                            }
                        }
                        if (foundLabel != null)
                        {
                            foundStop = await DeliveryPlusDB.GetStop(CurrentDelivery.Company, CurrentDelivery.ShipDate, CurrentDelivery.Route, foundLabel.StopNumber);
                        }

                        if (foundStop != null)
                        {
                            var dlgResult = await App.DisplayAlertAsync("Begin Delivery", $"Do you want to start delivery of:{Environment.NewLine}{Environment.NewLine}" +
                                $"Route: {foundStop.Route}{Environment.NewLine}Stop: {foundStop.StopNumber}{Environment.NewLine}Date: {foundStop.ShipDate.Date.ToString("d")}", "Yes", "No", "");

                            await Task.Delay(100);
                            // Only the Yes button, reported as OKButton, starts the delivery; the
                            // scan is removed either way.
                            if (dlgResult == Core.Services.DialogButton.OKButton)
                            {
                                await BeginDelivery(foundStop, barcodeId);
                            }
                        }
                        else
                        {
                            // No single stop on this route matched, so the scan is rejected with a
                            // beep and is still removed below.
                            App.WarningBeep();
                        }
                        BarcodeList.RemoveBarcodeItem(barcodeId);
                        processed = true;
                    }
                    catch (Exception)
                    {
                        BarcodeList.RemoveBarcodeItem(barcodeId);
                    }
                    _processingBarcode = false;
                }
                else if (!App.DeliveryInProgress)
                {
                    // Reached when another scan is already being matched: this one is discarded
                    // and reported as handled. While a delivery is running, the item is instead
                    // left in the list.
                    BarcodeList.RemoveBarcodeItem(barcodeId);
                    processed = true;
                }
            }
            return processed;
        }

        /// <summary>
        /// Runs before Initialize and only stores the lookup key; no data is loaded here.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            Company = parameter.Company;
            Route = parameter.Route;
            ShipDate = parameter.ShipDate;
        }

        /// <summary>
        /// Errors from either step are swallowed, so the view still opens; a failed delivery lookup
        /// leaves CurrentDelivery null and StopList unset.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                CurrentDelivery = await DeliveryPlusDB.GetDelivery(Company, Route, ShipDate);
                await RebuildStopList();
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {

            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        /// <summary>
        /// Builds a new list and assigns it in one step, so a missing delivery gives an empty list
        /// rather than null. Each item gets this view model as its parent for the click command.
        /// </summary>
        async Task RebuildStopList()
        {
            var _stops = new List<StopListItem>();
            if (CurrentDelivery != null)
            {
                var allStops = await DeliveryPlusDB.GetStopsForDelivery(CurrentDelivery.Company, CurrentDelivery.ShipDate, CurrentDelivery.Route);
                foreach (var s in allStops)
                {
                    _stops.Add(new StopListItem(this, s));
                }
            }
            StopList = _stops;
        }

        /// <summary>
        /// Entry point for a row click. A stop that was already sent only triggers a warning and
        /// the flow continues. The user then picks a command through GetCommandAsync, and the list
        /// is rebuilt afterwards whatever was chosen, so the row flags reflect any changes saved by
        /// the child views.
        /// </summary>
        public async void RunCommandForStop(Stop Stop)
        {
            if( Stop.IsSent )
            {
                await App.DisplayAlertAsync("WARNING", $"Stop { Stop.StopNumber } has already been transmitted.{Environment.NewLine}Changes to stop may cause issues with credits", "OK", "", "");
            }

            var command = await GetCommandAsync(Stop, null);

            // Any other command ID skips straight to the rebuild.
            switch (command)
            {
                case ViewCommandID.BeginDelivery:
                    await ConfirmBeginDelivery(Stop);
                    break;

                case ViewCommandID.SignStop:
                    await SignStop(Stop);
                    break;

                case ViewCommandID.MakePayment:
                    await CollectPayment(Stop);
                    break;
                case ViewCommandID.MapStops:
                    await MapStops(Stop);
                    break;
            }

            await RebuildStopList();
        }

        /// <summary>
        /// Opens the map for the whole route of the given stop with the view button turned off. A
        /// navigation exception is shown to the user in an alert instead of being passed to the
        /// caller.
        /// </summary>
        private async Task MapStops(Stop stop)
        {
            var mapParams = new MapStopsViewModel.Parameters() { Company = stop.Company, Route = stop.Route, ShipDate = stop.ShipDate, AllowViewButton = false, Action = "ShowMap" };
            try
            {
                await _navigationService.Navigate<MapStopsViewModel, MapStopsViewModel.Parameters, MapStopsViewModel.Parameters>(mapParams).ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                await App.DisplayAlertAsync("Map Failure", "Exception openting map:" +  Environment.NewLine + exc.ToString(), "OK", "", "");
            }
        }

        /// <summary>
        /// Sets App.DeliveryInProgress for the whole call so scans are held back, and clears it
        /// only at the end. Status is written only for a stop that is still Undelivered and has no
        /// start time, so restarting a stop that was started or completed goes straight to
        /// navigation.
        /// </summary>
        async Task<string> BeginDelivery(Stop stop, Guid startingBarcodeId)
        {
            App.DeliveryInProgress = true;

            if (stop.CurrentStopStatus == StopStatus.Undelivered && stop.DeliveryStartTime == DateTime.MinValue)
            {
                try
                {
                    stop.CurrentStopStatus = StopStatus.DeliveryStarted;
                    stop.DeliveryStartTime = DateTime.Now;
                    // The stop is saved first, then a "Start" StopStatusUpdate marked as not sent
                    // is stored alongside it.
                    await DeliveryPlusDB.SaveItemAsync(stop);
                    await DeliveryPlusDB.SaveItemAsync(new StopStatusUpdate()
                    {
                        Company = stop.Company,
                        Invoice = string.Empty,
                        IsSent = false,
                        LineNumber = 0,
                        Route = stop.Route,
                        ShipDate = stop.ShipDate,
                        StopNumber = stop.StopNumber,
                        StatusUpdateText = "Delivery started at " + DateTime.Now.ToString(),
                        StatusUpdateTime = DateTime.Now,
                        StatusUpdateType = "Start"
                    });
                    try
                    {
                        // check to see if we need to change delivery status
                        var currDelivery = await DeliveryPlusDB.GetDelivery(stop.Company, stop.Route, stop.ShipDate);
                        if (currDelivery != null && currDelivery.DeliveryStatus == DeliveryStatus.Downloaded)
                        {
                            // Only a Downloaded delivery moves to InProcess; any other status
                            // stays as it is. Errors here are ignored, so the stop start that was
                            // already saved stands.
                            currDelivery.DeliveryStatus = DeliveryStatus.InProcess;
                            await DeliveryPlusDB.SaveItemAsync(currDelivery);
                        }
                    }
#pragma warning disable CA1031 // Do not catch general exception types
                    catch
                    {

                    }
#pragma warning restore CA1031 // Do not catch general exception types

                    // send status now
                    App.RunCommandInBackground("SendRteData NONE XX " + DateTime.Today.ToString("MM/dd/yyyy", App.USCultureFormat));
                }
#pragma warning disable CA1031 // Do not catch general exception types
                catch
#pragma warning restore CA1031 // Do not catch general exception types
                {

                }
            }

            // Awaits the result string from DeliverStopViewModel, passing the id of the scan that
            // triggered it, or Guid.Empty when delivery was started from the list.
            var displayResult = await _navigationService.Navigate<DeliverStopViewModel, DeliverStopViewModel.Parameters, string>(    new DeliverStopViewModel.Parameters() { Stop = stop, BarcodeId = startingBarcodeId}).ConfigureAwait(true);

            try
            {
                // Re-reads the stop from the database rather than using the passed object, then
                // warns when the stored stop is completed but its SignatureID is empty.
                var checkStop = await DeliveryPlusDB.GetStop(stop.Company, stop.ShipDate, stop.Route, stop.StopNumber);
                if (checkStop != null && checkStop.CurrentStopStatus == StopStatus.DeliveryCompleted)
                {
                    if (checkStop == null || checkStop.SignatureID == Guid.Empty)
                    {
                        await App.DisplayAlertAsync("WARNING", $"Stop {stop.StopNumber} is marked as complete but has not been signed.", "OK", "", "");
                    }
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
            }
#pragma warning restore CA1031 // Do not catch general exception types

            if (!string.IsNullOrEmpty(displayResult))
            {
                // Only a "COMPLETED" result, compared in upper case, rebuilds here; when the call
                // comes from a row, RunCommandForStop rebuilds again after this returns.
                if (displayResult.ToUpper() == "COMPLETED")
                {
                    await RebuildStopList();
                }
            }
            // Cleared after navigation returns, which lets OnBarcodeScanned process queued scans
            // again.
            App.DeliveryInProgress = false;
            return displayResult;
        }

        /// <summary>
        /// Asks for confirmation only when the stop is already marked complete; otherwise delivery
        /// starts right away. Pending barcodes are cleared before starting, and Guid.Empty is
        /// passed because no scan started this delivery.
        /// </summary>
        public async Task ConfirmBeginDelivery(Stop stop)
        {
            string textMessage = string.Empty;

            if ( stop.CurrentStopStatus == StopStatus.DeliveryCompleted )
            {
                textMessage = $"WARNING: Stop was already marked as complete.{Environment.NewLine}{Environment.NewLine}Are you sure that you want to begin delivery for stop {stop.StopNumber.ToString( )} to {stop.Name}";
            }

            bool action = string.IsNullOrEmpty(textMessage);
            if (!action)
            {
                var displayResult = await App.DisplayAlertAsync(string.Empty, textMessage, "Yes", "No", "");
                action = displayResult == DeliveryPlus.Core.Services.DialogButton.OKButton;
            }

            if ( action )
            {
                BarcodeList.ClearAllBarcodes();
                await BeginDelivery(stop, Guid.Empty);
            }
        }

        /// <summary>
        /// Navigates to payment collection for the stop and returns that view's result parameters;
        /// RunCommandForStop ignores the result and relies on its list rebuild.
        /// </summary>
        public async Task<CollectPaymentViewModel.Parameters> CollectPayment(Stop stop)
        {
            var param = new CollectPaymentViewModel.Parameters() { Stop = stop };
            var result = await _navigationService.Navigate<CollectPaymentViewModel, CollectPaymentViewModel.Parameters, CollectPaymentViewModel.Parameters>(param).ConfigureAwait(true);
            return result;
        }

        /// <summary>
        /// Navigates to signature capture for the stop and returns that view's result parameters;
        /// RunCommandForStop ignores the result and relies on its list rebuild.
        /// </summary>
        public async Task<SignStopViewModel.Parameters> SignStop(Stop stop)
        {
            var param = new SignStopViewModel.Parameters() { Stop = stop };
            var result = await _navigationService.Navigate<SignStopViewModel, SignStopViewModel.Parameters, SignStopViewModel.Parameters>(param).ConfigureAwait(true);
            return result;
        }
    }
}
