/*
 * Shows the documents and location labels of one stop that must be accounted for, and lets the
 * driver either scan each one or give it a no-scan reason. Prepare stores the stop and whether
 * documents are included. Initialize then loads the reasons, the documents (only when requested)
 * and the labels marked RequiredAtEnd, wrapping each in a list item whose setters write straight
 * into the wrapped record. Scans made elsewhere raise App.BarcodeScanCompleted, and the handler
 * rereads each item's scanned flag from the database. Next proceeds only when AllInvoicesScanned
 * is true; it writes newer flags and reasons back, then closes and returns the stop with Result
 * "Next".
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;
using LinkOS.Plugin.Abstractions;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// Takes and returns Parameters. The returned copy carries the same stop and IncludeInvoices
    /// value, with Result set to "Next" when the screen completes.
    /// </summary>
    class ConfirmInvoiceScanViewModel : BaseViewModel<ConfirmInvoiceScanViewModel.Parameters, ConfirmInvoiceScanViewModel.Parameters>
    {
        /// <summary>
        /// Declaring scanner support lets barcode scans run while this view is shown, and their
        /// completion is reported through App.BarcodeScanCompleted.
        /// </summary>
        public override bool ViewSupportsScanner { get { return true; } }

        public class Parameters : BaseViewParameters
        {
            public Stop Stop { get; set; }
            public bool IncludeInvoices { get; set; }
            public string Result { get; set; }
        }

        /// <summary>
        /// Wraps one record, either a document or a location label depending on the constructor,
        /// and exposes both through one set of properties. Setters change the wrapped object in
        /// memory; nothing reaches the database until SaveItem or the write-back in Next.
        /// </summary>
        public class ConfirmInvoiceScanListItem : INotifyPropertyChanged
        {
            public enum SourceTypes
            {
                Document,
                LocationLabel,
                Invalid
            }

            private readonly DeliveryDocument _document;
            private readonly DeliveryLocationLabel _locationLabel;

            /// <summary>
            /// This is the same list instance the view model holds, and _selectedReasonIndex is a
            /// position in it.
            /// </summary>
            private readonly List<NoScanReason> _validReasons;
            /// <summary>
            /// -1 means the current reason code matches no entry, for example an empty reason when
            /// no entry has an empty code.
            /// </summary>
            private int _selectedReasonIndex;

            public ConfirmInvoiceScanListItem(DeliveryDocument Document, List<NoScanReason> ValidReasons)
            {
                _document = Document;
                _locationLabel = null;
                _validReasons = ValidReasons;

                // With a null record, the index keeps the int default of 0 and DataSource reports
                // Invalid.
                if (_document != null)
                {
                    //Note the reason may have been changed by the app, so we need not directly look up the text that was in the SqlIte DB.
                    var foundIndex = ValidReasons.FindIndex(x => x.NoScanReasonCode == _document.NoScanReason);
                    _selectedReasonIndex = foundIndex;
                }
            }

            public ConfirmInvoiceScanListItem(DeliveryLocationLabel LocationLabel, List<NoScanReason> ValidReasons)
            {
                _document = null;
                _locationLabel = LocationLabel;
                _validReasons = ValidReasons;

                if (_locationLabel != null)
                {
                    //Note the reason may have been changed by the app, so we need not directly look up the text that was in the SqlIte DB.
                    var foundIndex = ValidReasons.FindIndex(x => x.NoScanReasonCode == _locationLabel.OverrideReason);
                    _selectedReasonIndex = foundIndex;
                }
            }

            public int SelectedReasonIndex
            {
                get
                {
                    return _selectedReasonIndex;
                }
                set
                {
                    if (_selectedReasonIndex != value)
                    {
                        _selectedReasonIndex = value;

                        // An out-of-range value such as -1 changes the index but leaves the reason
                        // as it was. Assigning NoScanReason runs its setter, which recomputes the
                        // index from the code with FindIndex; if two entries share a code, the
                        // index ends at the first of them.
                        if (_selectedReasonIndex >= 0 && _selectedReasonIndex < ValidReasons.Count)
                        {
                            NoScanReason = ValidReasons[value].NoScanReasonCode;
                        }

                        NotifyPropertyChanged("SelectedReasonIndex");
                        NotifyPropertyChanged("IsScannedStatus");
                        NotifyPropertyChanged("IsScannedColor");
                        NotifyPropertyChanged("NoScanReason");
                    }
                }
            }

            public List<NoScanReason> ValidReasons
            {
                get
                {
                    return _validReasons;
                }
            }

            /// <summary>
            /// For an item with no record, the getter returns false and the setter changes nothing.
            /// </summary>
            public bool IsScanned
            {
                get
                {
                    var result = false;
                    if (_document != null)
                    {
                        result = _document.IsScanned;
                    }
                    else if (_locationLabel != null)
                    {
                        result = _locationLabel.IsScanned;
                    }

                    return result;
                }
                set
                {
                    // Change events are raised only when the value actually differs, so repeated
                    // assignments from the scan handler cause no extra notifications.
                    if (_document != null && _document.IsScanned != value)
                    {
                        _document.IsScanned = value;
                        NotifyPropertyChanged("IsScanned");
                        NotifyPropertyChanged("IsScannedStatus");
                        NotifyPropertyChanged("IsScannedColor");
                    }
                    else if (_locationLabel != null && _locationLabel.IsScanned != value)
                    {
                        _locationLabel.IsScanned = value;
                        NotifyPropertyChanged("IsScanned");
                        NotifyPropertyChanged("IsScannedStatus");
                        NotifyPropertyChanged("IsScannedColor");
                    }
                }
            }

            /// <summary>
            /// For a label, the reason is stored in its OverrideReason field.
            /// </summary>
            public string NoScanReason
            {
                get
                {
                    var result = string.Empty;
                    if (_document != null)
                    {
                        result = _document.NoScanReason;
                    }
                    else if (_locationLabel != null)
                    {
                        result = _locationLabel.OverrideReason;
                    }

                    return result;
                }
                set
                {
                    if (_document != null && _document.NoScanReason != value)
                    {
                        _document.NoScanReason = value;

                        //Changing this text updates the index also
                        var foundIndex = ValidReasons.FindIndex(x => x.NoScanReasonCode == value);
                        _selectedReasonIndex = foundIndex;

                        NotifyPropertyChanged("NoScanReason");
                        NotifyPropertyChanged("SelectedReasonIndex");
                        NotifyPropertyChanged("IsScannedStatus");
                        NotifyPropertyChanged("IsScannedColor");
                    }
                    else if (_locationLabel != null && _locationLabel.OverrideReason != value)
                    {
                        _locationLabel.OverrideReason = value;
                        // Only labels record when the override was made; documents have no such
                        // timestamp.
                        _locationLabel.OverrideDTTM = DateTime.Now;

                        //Changing this text updates the index also
                        var foundIndex = ValidReasons.FindIndex(x => x.NoScanReasonCode == value);
                        _selectedReasonIndex = foundIndex;

                        NotifyPropertyChanged("NoScanReason");
                        NotifyPropertyChanged("SelectedReasonIndex");
                        NotifyPropertyChanged("IsScannedStatus");
                        NotifyPropertyChanged("IsScannedColor");
                    }
                }
            }

            /// <summary>
            /// Scanned wins over a reason: "Scn" if scanned, otherwise "Ovr" if a reason is set,
            /// otherwise "No". "ERR" is returned only for an item with no record.
            /// </summary>
            public string IsScannedStatus
            {
                get
                {
                    var result = "ERR";
                    if (_document != null)
                    {
                        result = (_document.IsScanned ? "Scn" : (string.IsNullOrEmpty(_document.NoScanReason) ? "No" : "Ovr"));
                    }
                    else if (_locationLabel != null)
                    {
                        result = (_locationLabel.IsScanned ? "Scn" : (string.IsNullOrEmpty(_locationLabel.OverrideReason) ? "No" : "Ovr"));
                    }

                    return result;
                }
            }

            /// <summary>
            /// The colour follows the same order as IsScannedStatus: green for scanned, orange for
            /// a reason, red for neither or for no record.
            /// </summary>
            public MvxColor IsScannedColor
            {
                get
                {
                    MvxColor result = MvxColors.Red;
                    if (_document != null)
                    {
                        result = (_document.IsScanned ? MvxColors.Green : (string.IsNullOrEmpty(_document.NoScanReason) ? MvxColors.Red : MvxColors.Orange));
                    }
                    else if (_locationLabel != null)
                    {
                        result = (_locationLabel.IsScanned ? MvxColors.Green : (string.IsNullOrEmpty(_locationLabel.OverrideReason) ? MvxColors.Red : MvxColors.Orange));
                    }

                    return result;
                }
            }

            /// <summary>
            /// For labels this returns LabelID. The scan handler and Next use this value as the key
            /// when rereading the record.
            /// </summary>
            public string DocumentID
            {
                get
                {
                    var result = string.Empty;
                    if (_document != null)
                    {
                        result = _document.DocumentID;
                    }
                    else if (_locationLabel != null)
                    {
                        result = _locationLabel.LabelID;
                    }

                    return result;
                }
            }

            public SourceTypes DataSource
            {
                get
                {
                    if (_document != null) { return SourceTypes.Document; }
                    if (_locationLabel != null) { return SourceTypes.LocationLabel; }
                    return SourceTypes.Invalid;
                }
            }

            /// <summary>
            /// Returns whatever SaveItemAsync returns, or 0 when the item wraps no record.
            /// </summary>
            public async Task<int> SaveItem()
            {
                var result = 0;

                if (_document != null)
                {
                    result = await DeliveryPlusDB.SaveItemAsync(_document);
                }
                else if (_locationLabel != null)
                {
                    result = await DeliveryPlusDB.SaveItemAsync(_locationLabel);
                }

                return result;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Every call in this class passes the property name explicitly, so the
            /// CallerMemberName default is not relied on.
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private Stop _stop;

        public Stop Stop
        {
            get { return _stop; }
            // HeaderText and CustomerName are built from Stop, so they are raised along with it.
            set
            {
                if (_stop != value)
                {
                    _stop = value;
                    RaisePropertyChanged(() => Stop);
                    RaisePropertyChanged(() => HeaderText);
                    RaisePropertyChanged(() => CustomerName);
                }
            }
        }

        private List<ConfirmInvoiceScanListItem> _invoices;
        public List<ConfirmInvoiceScanListItem> Invoices
        {
            get
            {
                return _invoices;
            }
            // AllInvoicesScanned depends on the list, so replacing the list also raises it.
            private set
            {
                SetProperty(ref _invoices, value);
                RaisePropertyChanged(() => AllInvoicesScanned);
            }
        }

        private List<NoScanReason> _noScanReasons;

        public List<NoScanReason> NoScanReasons
        {
            get
            {
                return _noScanReasons;
            }
            private set
            {
                SetProperty(ref _noScanReasons, value);
            }
        }

        /// <summary>
        /// -1 means nothing is selected in the bulk-reason picker when the view opens.
        /// </summary>
        private int _selectedNoScanReasonIndex = -1;

        public int SelectedNoScanReasonIndex
        {
            get
            {
                return _selectedNoScanReasonIndex;
            }
            set
            {
                if (_selectedNoScanReasonIndex != value)
                {
                    _selectedNoScanReasonIndex = value;
                    RaisePropertyChanged(() => SelectedNoScanReasonIndex);
                    RaisePropertyChanged(() => CurrentNoScanReason);
                    RaisePropertyChanged(() => AllInvoicesScanned);
                }
            }
        }

        public NoScanReason CurrentNoScanReason
        {
            get
            {
                // NoScanReasons.Count is read only when the index is non-negative, so with the
                // default -1 this is safe to call before the reasons load.
                if (SelectedNoScanReasonIndex < 0 || SelectedNoScanReasonIndex >= NoScanReasons.Count)
                {
                    return null;
                }

                return NoScanReasons[SelectedNoScanReasonIndex];
            }
        }

        /// <summary>
        /// True when every item is either scanned or has a non-empty reason. An empty list counts
        /// as complete, so Next is allowed; a list not yet loaded, or whose load failed, does not.
        /// </summary>
        public bool AllInvoicesScanned
        {
            get
            {
                if (Invoices != null)
                {
                    // An item is outstanding only if it is unscanned and has an empty reason. For
                    // example, with items scanned, reason "X", and unscanned with no reason,
                    // FindIndex returns 2 and the result is false.
                    var foundInvoice = Invoices.FindIndex(x => !x.IsScanned && string.IsNullOrEmpty(x.NoScanReason));
                    return (foundInvoice < 0);
                }

                return false;
            }
        }

        public string HeaderText
        {
            get
            {
                if (Stop != null)
                {
                    // Company, Route and Customer are trimmed, and Stop.Name is not.
                    return string.Format("Delivery {0}-{1}-{2}", Stop.Company.Trim(), Stop.Route.Trim(), Stop.StopNumber.ToString());
                }

                return string.Empty;
            }
        }

        public string CustomerName
        {
            get
            {
                if (Stop != null)
                {
                    return string.Format("{0} {1}", Stop.Customer.Trim(), Stop.Name);
                }

                return string.Empty;
            }
        }

        public ConfirmInvoiceScanViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // The handler is removed when the view is destroyed. The static event holds a
            // reference to this instance, so the finalizer will not run while it stays subscribed.
            App.BarcodeScanCompleted += App_OnBarcodeScanCompleted;
        }

        /// <summary>
        /// The handler is removed only when the view is finishing; a destroy that is not finishing
        /// leaves it subscribed.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
                App.BarcodeScanCompleted -= App_OnBarcodeScanCompleted;
            base.ViewDestroy(viewFinishing);
        }

        ~ConfirmInvoiceScanViewModel()
        {
            App.BarcodeScanCompleted -= App_OnBarcodeScanCompleted;
        }

        /// <summary>
        /// Runs after each scan completes. It refreshes only the scanned flags; reasons typed on
        /// this screen are left alone.
        /// </summary>
        private async Task App_OnBarcodeScanCompleted()
        {
            // foreach doc in the list, load it and update it...
            //    This is all that is necesssary to update the displayed info, since the DB call gets the data as written by the base app..
            foreach (ConfirmInvoiceScanListItem listItem in Invoices)
            {
                try
                {
                    if (listItem.DataSource == ConfirmInvoiceScanListItem.SourceTypes.Document)
                    {
                        // The document is reread by the stop's key plus DocumentID, and only its
                        // IsScanned value is copied into the item.
                        var doc = await DeliveryPlusDB.GetDeliveryDocument(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, listItem.DocumentID);
                        if ((doc != null) && (doc.IsScanned != listItem.IsScanned))
                        {
                            listItem.IsScanned = doc.IsScanned;
                        }
                    }
                    else if (listItem.DataSource == ConfirmInvoiceScanListItem.SourceTypes.LocationLabel)
                    {
                        // The full label list for the stop is fetched again for each label item.
                        // Every label with a matching LabelID is copied, so if there are
                        // duplicates the last one wins.
                        var locationLabels = await DeliveryPlusDB.GetDeliveryLocationLabelsForStop(Stop);
                        if (locationLabels != null)
                        {
                            foreach (var loc in locationLabels)
                            {
                                if (loc.LabelID == listItem.DocumentID)
                                {
                                    listItem.IsScanned = loc.IsScanned;
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // Item setters already trigger this through InvDetail_PropertyChanged. This final
            // raise also covers the case where nothing changed.
            await RaisePropertyChanged(() => AllInvoicesScanned);
        }

        public ICommand NextCommand
        {
            get
            {
                // Unlike the other commands, a new instance is built on every read.
                return new MvxCommand(async () =>
                {
                    await Next();
                });
            }
        }

        private async Task Next()
        {
            // When any item is still outstanding, Next silently does nothing.
            if (AllInvoicesScanned)
            {
                var outParams = new ConfirmInvoiceScanViewModel.Parameters() { Stop = Stop, IncludeInvoices = _invoiceScanRequired, Result = "Next" };

                foreach (ConfirmInvoiceScanListItem listItem in Invoices)
                {
                    try
                    {
                        if (listItem.DataSource == ConfirmInvoiceScanListItem.SourceTypes.Document)
                        {
                            var doc = await DeliveryPlusDB.GetDeliveryDocument(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, listItem.DocumentID);
                            // A document is written only when the item has newer data: it has
                            // become scanned, or it has a non-empty reason that differs from the
                            // stored one. A stored scanned flag is never cleared here. For
                            // example, if the stored document is scanned and the item has reason
                            // "DMG" while the stored reason is empty, only the reason is updated
                            // and saved.
                            if ((doc != null) && ((!doc.IsScanned && listItem.IsScanned) || (!string.IsNullOrEmpty(listItem.NoScanReason) && (doc.NoScanReason != listItem.NoScanReason))))
                            {
                                if (!doc.IsScanned)
                                {
                                    doc.IsScanned = listItem.IsScanned;
                                }

                                if (!string.IsNullOrEmpty(listItem.NoScanReason))
                                {
                                    doc.NoScanReason = listItem.NoScanReason;
                                }

                                await DeliveryPlusDB.SaveItemAsync(doc);
                            }
                        }
                        else if (listItem.DataSource == ConfirmInvoiceScanListItem.SourceTypes.LocationLabel)
                        {
                            // GetDeliveryLabel takes route before ship date, while
                            // GetDeliveryDocument takes ship date before route.
                            var loc = await DeliveryPlusDB.GetDeliveryLabel(Stop.Company, Stop.Route, Stop.ShipDate, Stop.StopNumber, listItem.DocumentID);
                            if (loc != null)
                            {
                                // The write-back uses the same rule as for documents: write only
                                // when the label has newly become scanned or has a differing
                                // non-empty reason.
                                if ((!loc.IsScanned && listItem.IsScanned) || (!string.IsNullOrEmpty(listItem.NoScanReason) && (loc.OverrideReason != listItem.NoScanReason)))
                                {
                                    if (!loc.IsScanned)
                                    {
                                        loc.IsScanned = listItem.IsScanned;
                                    }

                                    // Once a label is being written, its reason is synced even
                                    // when it is empty. For example, if the stored reason is "X"
                                    // and the item is newly scanned with an empty reason, the
                                    // reason is cleared and OverrideDTTM is set to
                                    // DateTime.MinValue.
                                    if (listItem.NoScanReason != loc.OverrideReason)
                                    {
                                        loc.OverrideReason = listItem.NoScanReason;
                                        loc.OverrideDTTM = !string.IsNullOrEmpty(listItem.NoScanReason) ? DateTime.Now : DateTime.MinValue;
                                    }

                                    await DeliveryPlusDB.SaveItemAsync(loc);
                                }
                            }
                        }
                    }
                    catch { }
                }

                // The return value must be set before CallClose so the caller receives it.
                SetReturnValue(outParams);
                await CallClose();
            }
        }

        private bool _invoiceScanRequired;

        public override void Prepare(Parameters parameter)
        {
            // Prepare runs before Initialize, so both the flag and Stop are in place when the
            // loads run.
            _invoiceScanRequired = parameter.IncludeInvoices;
            Stop = parameter.Stop;
        }

        public override async Task Initialize()
        {
            try
            {
                var invItems = new List<ConfirmInvoiceScanListItem>();

                // Reasons are loaded first because each item constructor looks up its index in
                // this list.
                NoScanReasons = (await DeliveryPlusDB.GetAllNoScanReasons()).ToList();

                if (_invoiceScanRequired)
                {
                    var documents = await DeliveryPlusDB.GetDocumentsForStop(Stop);
                    foreach (var invDetail in documents)
                    {
                        // A null reason is replaced with an empty string in the record itself, so
                        // the item's equality checks compare strings rather than null.
                        if (string.IsNullOrEmpty(invDetail.NoScanReason)) invDetail.NoScanReason = string.Empty;
                        var item = new ConfirmInvoiceScanListItem(invDetail, NoScanReasons);
                        // Any change to an item re-raises AllInvoicesScanned, which keeps the Next
                        // state current.
                        item.PropertyChanged += InvDetail_PropertyChanged;
                        invItems.Add(item);
                    }
                }

                var locationsWithLabelRequirements = await DeliveryPlusDB.GetDeliveryLocationLabelsForStop(Stop);
                if (locationsWithLabelRequirements != null)
                {
                    foreach (var locItem in locationsWithLabelRequirements)
                    {
                        // Only labels flagged RequiredAtEnd are added to the list. Other labels
                        // for the stop are ignored here.
                        if (locItem.RequiredAtEnd)
                        {
                            if (string.IsNullOrEmpty(locItem.OverrideReason)) locItem.OverrideReason = string.Empty;
                            var item = new ConfirmInvoiceScanListItem(locItem, NoScanReasons);
                            item.PropertyChanged += InvDetail_PropertyChanged;
                            invItems.Add(item);
                        }
                    }
                }

                // Invoices is assigned only after every load has succeeded, so a failure partway
                // through leaves the earlier value in place.
                Invoices = invItems;
            }
            catch { /* Just let it do what it can do... */ }
        }

        private void InvDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => AllInvoicesScanned);
        }

        public ICommand AssignToCommand
        {
            get
            {
                _assignToCommand = _assignToCommand ?? new MvxCommand(async () => { await AssignTo(); });
                return _assignToCommand;
            }
        }

        private MvxCommand _assignToCommand;

        private async Task AssignTo()
        {
            // A reason must be selected and must have a non-empty code before anything is
            // assigned.
            if ((CurrentNoScanReason == null) || (string.IsNullOrEmpty(CurrentNoScanReason.NoScanReasonCode)))
            {
                await App.DisplayAlertAsync("Select Reason", "You must select a reason to assign.", "OK", "", "");
            }
            else
            {
                foreach (var invDetail in Invoices)
                {
                    // Only items that are still outstanding get the bulk reason; existing reasons
                    // and scanned items are left untouched. Each changed item is saved at once,
                    // unlike single-item edits, which wait for Next.
                    if (invDetail.IsScanned || !string.IsNullOrEmpty(invDetail.NoScanReason)) continue;
                    invDetail.NoScanReason = CurrentNoScanReason.NoScanReasonCode;
                    await invDetail.SaveItem();
                }

                // Raised once after the loop, in addition to the per-item raises, so a bound Next
                // control reflects the final state.
                await RaisePropertyChanged(() => AllInvoicesScanned);
            }
        }
    }
}
