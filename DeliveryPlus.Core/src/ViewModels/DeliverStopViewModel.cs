/*
 * Runs the delivery screen for one stop. It loads the stop's documents and detail lines into list
 * items and tallies shipped and delivered quantities into four area columns plus a total. The
 * driver counts product either by scanning barcodes or by stepping a quantity counter. Scans
 * arrive through App.BarcodeScanned and are matched against location labels, label records, a
 * document id derived from the barcode, or the lines' own barcodes; every claimed scan is logged
 * as a ScanEvent. When the location-label control is on, a timer demands a fresh location scan
 * once the idle timeout runs out. Prepare must run before Initialize, which loads the data and
 * replays any initial barcode. NextScreen then reconciles weights, walks the out-list,
 * invoice-confirmation and signature screens, and marks the stop, and possibly the whole delivery,
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;
using Plugin.Geolocator;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Enums;
using Plugin.Messaging;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// View model that takes Parameters in and returns a string; NextScreen sets the return value
    /// to "Completed" just before it closes a finished stop, and that is the only place here that
    /// sets one.
    /// </summary>
    public class DeliverStopViewModel : BaseViewModel<DeliverStopViewModel.Parameters, String>
    {
        /// <summary>
        ///  A parameter passing class to our Delivery Stop View
        /// </summary>
        public class Parameters : BaseViewParameters
        {
            /// <summary>
            /// The stop whose documents are shown; Prepare copies it into the Stop property, and
            /// every database query in Initialize, the scan handler and NextScreen is keyed on it.
            /// </summary>
            public Stop Stop { get; set; }
            /// <summary>
            /// When this is not Guid.Empty, Initialize passes it to App_OnBarcodeScanned after the
            /// lines are loaded, so the scan that opened this screen is counted here like any later
            /// scan.
            /// </summary>
            public Guid BarcodeId { get; set; }
        }

        /// <summary>
        ///  Consolidate the line funcitonality, to be passed to the UI
        /// </summary>
        public class DeliveryDocumentDetailListItem : INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Leaves the wrapped detail null, so getters that test for null return empty strings,
            /// zero, DateTime.MinValue or a PriceFactor of 1. ItemUnitName, QtyDelivered and
            /// ReloadFromDatabase read the detail directly, so they need one to be wrapped.
            /// </summary>
            public DeliveryDocumentDetailListItem() : base() { }

            /// <summary>
            /// Setters write straight into the stored detail, and Saveitem persists that same
            /// stored object, so edits made through this item reach the database only when Saveitem
            /// runs.
            /// </summary>
            public DeliveryDocumentDetailListItem(DeliveryDocumentDetail dtl)
            {
                _documentDetail = dtl;
            }

            /// <summary>
            /// The wrapped database record. ReloadFromDatabase replaces it with a freshly read
            /// record and raises no change event when it does.
            /// </summary>
            private DeliveryDocumentDetail _documentDetail = null;

            /// <summary>
            /// Same text as this item's ToString, taken from the detail's own ToString.
            /// </summary>
            public String Caption
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.ToString();
                    }
                    return String.Empty;
                }
            }

            public string AdjustmentEmailTo
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.AdjustmentEmailTo;
                    }
                    return String.Empty;
                }
            }

            /// <summary>
            /// True only when an email is requested, a recipient is filled in and the email has not
            /// been sent yet. At completion NextScreen uses it to choose the lines whose adjustment
            /// email still has to go out.
            /// </summary>
            public bool SendAdjustmentEmail
            {
                get
                {
                    return (_documentDetail != null) && 
                           (_documentDetail.SendAdjustmentEmail) &&
                           (!String.IsNullOrEmpty(_documentDetail.AdjustmentEmailTo)) &&
                           (!_documentDetail.IsAdjustmentEmailSent);
                }
            }

            public String Reason
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Reason;
                    }
                    return String.Empty;
                }
            }

            public String CreditNote
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.CreditNote;
                    }
                    return String.Empty;
                }
            }

            public double Price
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Price;
                    }
                    return 0;
                }
            }

            public double Tax
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Tax;
                    }
                    return 0;
                }
            }

            public String AdjustReason
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.AdjustReason;
                    }
                    return String.Empty;
                }
            }

            public double AdjustQty
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.AdjustQty;
                    }
                    return 0;
                }
            }

            public double AdjustAmount
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.AdjustAmount;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Per-unit AdjustAmount times AdjustWeight for per-pound lines, or times AdjustQty
            /// otherwise. For example, amount 2.5 with weight 4 gives 10 on a per-pound line, while
            /// amount 2.5 with quantity 3 gives 7.5 on a unit-priced line.
            /// </summary>
            public double AdjustmentExtend
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.AdjustAmount * (_documentDetail.IsPricedPerLB ? _documentDetail.AdjustWeight : _documentDetail.AdjustQty);
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Controls weight handling: BuildWeightMessage loads weights, and NextScreen
            /// reconciles them, only for lines where this is true.
            /// </summary>
            public bool IsPricedPerLB
            {
                get
                {
                    return  (_documentDetail != null) && _documentDetail.IsPricedPerLB;
                }
            }

            public String Company
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.Company;
                    }
                    return String.Empty;
                }
            }
            public String Route
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Route;
                    }
                    return String.Empty;

                }
            }
            public DateTime ShipDate
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.ShipDate;
                    }
                    return DateTime.MinValue;
                }
            }
            public int StopNumber
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.StopNumber;
                    }
                    return 0;
                }
            }

            public String DocumentID
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.DocumentID;
                    }
                    return String.Empty;
                }
            }
            public int LineNumber
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.LineNumber;
                    }
                    return 0;
                }
            }

            public String Description
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.Description;
                    }
                    return String.Empty;
                }
            }
            public String Unit
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Unit;
                    }
                    return String.Empty;
                }
            }

            /// <summary>
            /// Joins the trimmed item and the trimmed unit, so item "1234 " with unit "CS" gives
            /// "1234/CS". It has no null test and needs a wrapped detail.
            /// </summary>
            public String ItemUnitName
            {
                get
                {
                    return String.Format("{0}/{1}", _documentDetail.Item.Trim(), _documentDetail.Unit.Trim());
                }
            }

            public String PieceType
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.PieceType;
                    }
                    return String.Empty;
                }
            }

            /// <summary>
            /// The setter raises QtyDelivered and DeliveryDetails only when the value really
            /// changes. The view model listens for QtyDelivered to save the line and rebuild the
            /// area totals, so writing the current value again triggers neither.
            /// </summary>
            public int QtyDelivered
            {
                get { return _documentDetail.QtyDelivered; }
                set
                {
                    if (_documentDetail.QtyDelivered != value)
                    {
                        _documentDetail.QtyDelivered = value;
                        OnPropertyChanged("QtyDelivered");
                        OnPropertyChanged("DeliveryDetails");
                    }
                }
            }

            /// <summary>
            /// Writes are ignored when no detail is wrapped, and the event fires only on a change.
            /// The scan handler stamps the time on each accepted line scan.
            /// </summary>
            public DateTime LastScanTime
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.LastScanTime;
                    }
                    return DateTime.MinValue;
                }
                set
                {
                    if(_documentDetail != null)
                    {
                        if(_documentDetail.LastScanTime != value)
                        {
                            _documentDetail.LastScanTime = value;
                            OnPropertyChanged("LastScanTime");
                        }
                    }
                }
            }

            /// <summary>
            /// Same guard as LastScanTime. A change raises WeightCount but saves nothing;
            /// NextScreen persists the value later through Saveitem.
            /// </summary>
            public int WeightCount
            {
                get {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.WeightCount;
                    }
                    return 0;
                }
                set {
                    if (_documentDetail != null)
                    {
                        if(_documentDetail.WeightCount != value)
                        {
                            _documentDetail.WeightCount = value;
                            OnPropertyChanged("WeightCount");
                        }
                    }
                }
            }

            /// <summary>
            /// Delivered weight for the line. NextScreen and SelectWeights set it from the summed
            /// weight records or from estimates; this setter only stores the value and raises the
            /// event.
            /// </summary>
            public double WeightDelivered
            {
                get {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.WeightDelivered;
                    }
                    return 0;
                }
                set {
                    if (_documentDetail != null)
                    {
                        if (_documentDetail.WeightDelivered != value)
                        {
                            _documentDetail.WeightDelivered = value;
                            OnPropertyChanged("WeightDelivered");
                        }
                    }
                }
            }

            /// <summary>
            /// Shows the shipped quantity as stored, not rounded like the QtyShipped property, so
            /// 2.5 shipped in unit "CS" reads "of 2.5 CS".
            /// </summary>
            public String QtyShipStr
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return String.Format("of {0} {1}" , _documentDetail.QtyShipped, _documentDetail.Unit);
                    }
                    return String.Empty;
                }
            }

            /// <summary>
            /// Rounds up to whole units so the counters and area totals can work in ints: 2.5
            /// shipped becomes 3, and 3.0 stays 3.
            /// </summary>
            public int QtyShipped
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return (int)Math.Ceiling(_documentDetail.QtyShipped);
                    }
                    return 0;
                }
            }
            public String Pack
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.Pack;
                    }
                    return String.Empty;
                }
            }
            public String Brand
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Brand;
                    }
                    return String.Empty;
                }
            }
            public String Barcode
            {
                get
                {
                    if (_documentDetail != null)
                    {
                        return _documentDetail.Barcode;
                    }
                    return String.Empty;
                }
            }

            public string DeliveryDetails
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return String.Format("{0} {1} on {2} line {3} @ {4}/{5}", _documentDetail.QtyShipped, _documentDetail.Unit.Trim(),
                                                                        _documentDetail.DocumentID.Trim() , _documentDetail.LineNumber,
                                                                        _documentDetail.Price.ToString("C") , _documentDetail.IsPricedPerLB ? "LB" : _documentDetail.Unit.Trim());
                    }
                    return String.Empty;
                }
            }

            /// <summary>
            /// When false, RebuildAreaTotals can leave the line out of the totals. NextScreen also
            /// sets such a line's delivered quantity to its shipped quantity, unless its document
            /// is of type "C".
            /// </summary>
            public bool IsStocked
            {
                get
                {
                    return (_documentDetail != null) && _documentDetail.IsStocked;
                }
            }

            public double WeightShipped
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.WeightShipped;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Defaults to 1 when no detail is wrapped. NextScreen multiplies it by the delivered
            /// quantity to estimate delivered weight when a per-pound line has no weight records
            /// and no recorded weight.
            /// </summary>
            public double PriceFactor
            {
                get
                {
                    if(_documentDetail != null)
                    {
                        return _documentDetail.PriceFactor;
                    }
                    return 1;
                }
            }

            /// <summary>
            /// Returns an empty list when no detail is wrapped, so callers can iterate without a
            /// null check. Otherwise it loads the weight records tied to the wrapped detail.
            /// </summary>
            public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Weight>> GetWeights()
            {
                if (_documentDetail == null)
                {
                    return new List<Weight>();
                }
                return await DeliveryPlusDB.GetWeightsForDocumentDetails(_documentDetail);
            }

            public override string ToString()
            {
                if (_documentDetail != null)
                {
                    return _documentDetail.ToString();
                }
                return String.Empty;
            }

            /// <summary>
            /// Persists the wrapped detail and returns the database call's int result, or 0 when no
            /// detail is wrapped. NextScreen adds these results together to decide whether to pause
            /// before moving on.
            /// </summary>
            public async System.Threading.Tasks.Task<int> Saveitem()
            {
                if (_documentDetail == null)
                {
                    return 0;
                }
                return await DeliveryPlusDB.SaveItemAsync(_documentDetail);
            }


            /// <summary>
            /// Two items are equal when their wrapped details have the same ID. Any other object
            /// type, or an item with no detail, compares unequal; the item on the left needs a
            /// wrapped detail.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is DeliveryDocumentDetailListItem bdd)
                {
                    if (bdd._documentDetail != null)
                    {
                        return (bdd._documentDetail.ID == this._documentDetail.ID);
                    }
                }
                return false;
            }

            /// <summary>
            /// Hashes the wrapped detail object itself, or returns 0 when none is wrapped.
            /// </summary>
            public override int GetHashCode()
            {
                if(_documentDetail == null)
                {
                    return 0;
                }
                return _documentDetail.GetHashCode();
            }


            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }

            /// <summary>
            /// Re-reads the line by its full key (company, ship date, route, stop, document, line)
            /// and swaps the record in only when one is found. Exceptions are swallowed and
            /// reported as false. The swap raises no PropertyChanged, so callers refresh dependent
            /// UI themselves, as SelectWeights, PartialAdjustment and NextScreen do through
            /// SelectedIndex or the message builders.
            /// </summary>
            public async System.Threading.Tasks.Task<bool> ReloadFromDatabase()
            {
                bool retVal = false;
                try
                {
                    var tmp = await DeliveryPlusDB.GetDeliveryDocumentDetail(this._documentDetail.Company, this._documentDetail.ShipDate, this._documentDetail.Route, this._documentDetail.StopNumber, this._documentDetail.DocumentID, this._documentDetail.LineNumber);
                    if (tmp != null)
                    {
                        _documentDetail = tmp;
                        retVal = true;
                    }
                }
                catch
                {
                }
                return retVal;
            }
        }

        /// <summary>
        /// States of NextScreen's completion loop. It runs OutScreen first, then PayStopScreen
        /// (which only passes through), then SignatureScreen, then Done, which the switch's default
        /// branch handles.
        /// </summary>
        public enum CurrentScreen { OutScreen, SignatureScreen, PayStopScreen, Done };

        /// <summary>
        ///  Details of the area columns
        /// </summary>
        public class AreaColumn : System.ComponentModel.INotifyPropertyChanged
        {
            string _header = String.Empty;
            public string Header
            {
                get { return _header; }
                set { if(_header != value) { _header = value; OnPropertyChanged("Header"); } }
            }
            int _qtyShipped = 0;
            public int QtyShipped
            {
                get { return _qtyShipped; }
                // Also raises Color, because Color depends on both counts; QtyDelivered's setter
                // does the same.
                set { if (_qtyShipped != value) { _qtyShipped = value; OnPropertyChanged("QtyShipped"); OnPropertyChanged("Color");  } }
            }
            int _qtyDelivered = 0;
            public int QtyDelivered
            {
                get { return _qtyDelivered; }
                set { if(_qtyDelivered != value) { _qtyDelivered = value; OnPropertyChanged("QtyDelivered"); OnPropertyChanged("Color"); } }
            }

            /// <summary>
            /// Red whenever the delivered and shipped counts differ, whether over or under; green
            /// when they match, including 0 of 0.
            /// </summary>
            public MvxColor Color
            {
                get {
                    if (QtyDelivered != QtyShipped)
                    {
                        return MvxColors.Red;
                    }
                    return MvxColors.Green;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }
        }
        /// <summary>
        /// Static, so all instances of this view model share it. It makes the check and set of
        /// _processingBarcode in BeginBarcodeProcessing a single step, so two scans cannot both be
        /// claimed.
        /// </summary>
        private static readonly Object beginBarcodeLockObject = new object();
        /// <summary>
        /// Static and held while an accepted scan selects its line, bumps the label count and
        /// increments the quantity, so those steps happen together.
        /// </summary>
        private static readonly Object scanQtyUpdateLockerObject = new object();

        /// <summary>
        /// Flags read by the base view model: this screen accepts voice, scanner input and
        /// diagnostics.
        /// </summary>
        public override bool ViewSupportsVoice { get => true ; }
        public override bool ViewSupportsScanner { get => true ; }
        public override string ViewName { get => "Delivery Stop"; }

        public override bool ViewSupportsDiagnostics { get => true; }

        /// <summary>
        /// Company "01 ", route "R5" and stop 7 give "Delivery 01-R5-7"; company and route are
        /// trimmed.
        /// </summary>
        public String HeaderText
        {
            get {
                if (Stop != null)
                {
                    return String.Format("Delivery {0}-{1}-{2}", Stop.Company.Trim(), Stop.Route.Trim(), Stop.StopNumber.ToString());
                }
                return String.Empty;
            }
        }

        public String CustomerName
        {
            get {
                if (Stop != null)
                {
                    return String.Format("{0} {1}", Stop.Customer.Trim(), Stop.Name);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Seconds left before the idle-scan deadline, shown only while no location scan is
        /// required and the idle timeout is positive. Otherwise, or once the deadline has passed,
        /// it is an empty string. A deadline 12.7 seconds away shows "12" because the cast
        /// truncates. With a zero timeout the deadline is DateTime.MaxValue, and the timeout test
        /// gives an empty string before any subtraction happens.
        /// </summary>
        public String ScanTimeRemaining
        {
            get
            {
                int idleTimeRemainingSeconds = ((_maxScanDTTM > DateTime.Now) && (!IsLocationScanRequired) && (_maxScannerIdleTime > 0)) ? Math.Max((int)(_maxScanDTTM - DateTime.Now).TotalSeconds, 0) : 0;
                if (idleTimeRemainingSeconds <= 0)
                {
                    return "";
                }
                return idleTimeRemainingSeconds.ToString();
            }
        }

        /// <summary>
        /// Forwards from the selected line; SelectedIndex raises this property and the display
        /// properties below whenever the selection changes.
        /// </summary>
        public String ItemUnitName
        {
            get
            {
                if(CurrentLine != null)
                {
                    return CurrentLine.ItemUnitName;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Pack is trimmed and Brand is not; two tabs separate the pair.
        /// </summary>
        public String PackBrand
        {
            get
            {
                if (CurrentLine != null)
                {
                    return String.Format("Pack : {0}\t\tBrand: {1}" , CurrentLine.Pack.Trim(), CurrentLine.Brand);
                }
                return String.Empty;
            }
        }

        public String Description
        {
            get
            {
                if (CurrentLine != null)
                {
                    return CurrentLine.Description;
                }
                return String.Empty;
            }
        }
        public String QtyShipStr
        {
            get {
                if(CurrentLine != null)
                {
                    return CurrentLine.QtyShipStr;
                }
                return String.Empty;
            }
        }

        public String DeliveryDetails
        {
            get
            {
                if(CurrentLine != null)
                {
                    return CurrentLine.DeliveryDetails;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Set by BuildWeightMessage: true only when the selected line is priced per pound and has
        /// at least one weight record.
        /// </summary>
        private bool _isSelectWeightsAvailable = false;
        public bool IsSelectWeightsAvail
        {
            get { return _isSelectWeightsAvailable; }
            set { SetProperty(ref _isSelectWeightsAvailable, value); }
        }

        private bool _isLocationScanRequired = false;
        /// <summary>
        /// While true, the scan handler refuses every scan except a begin-delivery location label.
        /// The setter also refreshes the countdown and the prompt, because both read this flag.
        /// </summary>
        public bool IsLocationScanRequired
        {
            get { return _isLocationScanRequired; }
            set { SetProperty(ref _isLocationScanRequired, value);
                RaisePropertyChanged("ScanTimeRemaining");
                RaisePropertyChanged("LocationScanText");
            }
        }

        /// <summary>
        /// Picks the prompt from the deadline. DateTime.MinValue means no qualifying scan has been
        /// made yet (Initialize resets it to that), a past deadline means the idle timeout ran out,
        /// and anything else gives the plain prompt.
        /// </summary>
        public string LocationScanText
        {
            get
            {
                if (_maxScanDTTM == DateTime.MinValue)
                {
                    return "LOCATION LABEL SCAN IS REQUIRED TO BEGIN DELIVERY";
                }
                else if (_maxScanDTTM <= DateTime.Now)
                {
                    return "MAXIMUM IDLE SCAN TIMEOUT REACHED.  LOCATION LABEL SCAN IS REQUIRED TO CONTINUE DELIVERY";
                }
                return "LOCATION LABEL SCAN IS REQUIRED";
            }
        }

        public bool IsDocumentInstructionAvail
        {
            get
            {
                return CurrentDocument != null && !String.IsNullOrEmpty(CurrentDocument.Instructions);
            }
        }

        public bool IsStopInstructonAvail
        {
            get
            {
                return Stop != null && !String.IsNullOrEmpty(Stop.Instructions);
            }
        }

        DeliveryDocument _currentDocument = null;
        /// <summary>
        /// Set asynchronously by FindCurrentDocument after each selection change; the setter raises
        /// the three properties that depend on the document.
        /// </summary>
        public DeliveryDocument CurrentDocument
        {
            get
            {
                return _currentDocument;
            }
            set
            {
                if(CurrentDocument != value)
                {
                    _currentDocument = value;
                    RaisePropertyChanged("CurrentDocument");
                    RaisePropertyChanged("IsDocumentInstructionAvail");
                    RaisePropertyChanged("DocumentTypeLong");
                    RaisePropertyChanged("ShowDocumentType");
                }
            }
        }

        /// <summary>
        /// Static. It guards the test and set of CompleteDeliveryRunning in NextScreen and the read
        /// of it in GatherDiagnosticData.
        /// </summary>
        private static readonly object completeDeliveryLockerObject = new object();
        /// <summary>
        /// False while NextScreen is running, so the screen can disable the button that starts
        /// completion.
        /// </summary>
        public bool IsCompleteDeliveryAvailable
        {
            get
            {
                return !CompleteDeliveryRunning;
            }
        }

        bool _completeDeliveryRunning = false;
        /// <summary>
        /// The setter raises its events on every assignment, not only on a change.
        /// </summary>
        private bool CompleteDeliveryRunning
        {
            get
            {
                return _completeDeliveryRunning;
            }
            set
            {
                _completeDeliveryRunning = value;
                RaisePropertyChanged("CompleteDeliveryRunning");
                RaisePropertyChanged("IsCompleteDeliveryAvailable");
                RaisePropertyChanged("IsLocationScanRequired");
            }
        }

        public bool ShowDocumentType
        {
            get
            {
                return !String.IsNullOrEmpty(DocumentTypeLong);
            }
        }

        /// <summary>
        /// The stop's documents. Initialize loads them, and NextScreen reloads them after invoice
        /// confirmation. NextScreen uses them to find each line's document type and to recalculate
        /// delivered totals.
        /// </summary>
        List<DeliveryDocument> _documents = null;

        /// <summary>
        /// Declared async void, so SelectedIndex returns before the lookup ends and CurrentDocument
        /// keeps the previous document until it does. A failed lookup leaves it unchanged, and with
        /// no selected line it is not cleared.
        /// </summary>
        private async void FindCurrentDocument()
        {
            if (CurrentLine != null)
            {
                try
                {
                    CurrentDocument = await DeliveryPlusDB.GetDeliveryDocument(this.CurrentLine.Company, this.CurrentLine.ShipDate, this.CurrentLine.Route, this.CurrentLine.StopNumber, this.CurrentLine.DocumentID);
                }
                catch
                {

                }
            }
        }

        private String _weightMessgae;
        public String WeightMessage
        {
            get { return _weightMessgae; }
            set { SetProperty(ref _weightMessgae, value); }
        }

        private String _partialCreditMessage;
        public String PartialCreditMessage
        {
            get { return _partialCreditMessage; }
            set { SetProperty(ref _partialCreditMessage, value); }
        }

        /// <summary>
        /// Maps the type code without regard to case, so "v" gives "BACKHAUL". Any other code gives
        /// an empty string, and ShowDocumentType then hides the type.
        /// </summary>
        public String DocumentTypeLong
        {
            get
            {
                String retString = String.Empty;
                if (CurrentDocument != null)
                {
                    switch (CurrentDocument.DocumentType.ToUpper())
                    {
                        case "V": retString = "BACKHAUL"; break;
                        case "R": retString = "VENDOR RETURN"; break;
                        case "C": retString = "CUSTOMER PICKUP";break;
                        default: retString = String.Empty;break;
                    }
                }
                return retString;
            }
        }

        int _currentItemQtyDelivered;
        /// <summary>
        /// The counter bound to the screen for the selected line. A change writes through to
        /// CurrentLine.QtyDelivered, whose event makes DetailItem_PropertChanged save the line and
        /// rebuild totals; RebuildAreaTotals also runs here. When SelectedIndex loads this counter
        /// from a line, it copies the line's own value, so the line sees no change and nothing is
        /// saved.
        /// </summary>
        public int CurrentItemQtyDelivered
        {
            get {
                return _currentItemQtyDelivered;
            }
            set {
                if(_currentItemQtyDelivered != value)
                {
                    _currentItemQtyDelivered = value;
                    RaisePropertyChanged("CurrentItemQtyDelivered");
                    if(CurrentLine != null)
                    {
                        CurrentLine.QtyDelivered = value;
                    }
                    RebuildAreaTotals();
                }
            }
        }

        /// <summary>
        /// Upper bound for the counter, set from the selected line's rounded shipped quantity.
        /// </summary>
        int _maxQtyDelivered;

        public int MaxQtyDelivered
        {
            get { return _maxQtyDelivered; }
            set { SetProperty(ref _maxQtyDelivered, value); }
        }
        /// <summary>
        /// Initialize replaces all four of these starting headers with its own defaults and any
        /// ship type descriptions.
        /// </summary>
        AreaColumn _area1 = new AreaColumn() { Header = "CLR" };
        public AreaColumn Area1
        {
            get { return _area1; }
            set { SetProperty(ref _area1, value); }
        }
        AreaColumn _area2 = new AreaColumn() { Header = "DRY" };
        public AreaColumn Area2
        {
            get { return _area2; }
            set { SetProperty(ref _area2, value); }
        }
        AreaColumn _area3 = new AreaColumn() { Header = "FRZ" };
        public AreaColumn Area3
        {
            get { return _area3; }
            set { SetProperty(ref _area3, value); }
        }
        AreaColumn _area4 = new AreaColumn() { Header = "OTH" };
        public AreaColumn Area4
        {
            get { return _area4; }
            set { SetProperty(ref _area4, value); }
        }

        /// <summary>
        /// Total column. RebuildAreaTotals sets it to the sum of the four area columns, and its
        /// header stays "TTL".
        /// </summary>
        AreaColumn _areaTtl = new AreaColumn() { Header = "TTL" };
        public AreaColumn AreaTtl
        {
            get { return _areaTtl; }
            set { SetProperty(ref _areaTtl, value); }
        }

        Stop _stop = null;
        public Stop Stop
        {
            get
            {
                return _stop;
            }
            set
            {
                if(Stop != value)
                {
                    _stop = value;
                    RaisePropertyChanged("Stop");
                    RaisePropertyChanged("HeaderText");
                    RaisePropertyChanged("CustomerName");
                    RaisePropertyChanged("IsStopInstructonAvail");
                }
            }
        }

        /// <summary>
        /// Initialize replaces the whole list. Lines are ordered by document as returned, then by
        /// line within each document, and SelectedIndex and FindLineIndex both index into this
        /// order.
        /// </summary>
        List<DeliveryDocumentDetailListItem> _lines = new List<DeliveryDocumentDetailListItem>();

        public List<DeliveryDocumentDetailListItem> Lines
        {
            get { return _lines; }
            set { SetProperty(ref _lines, value); }
        }

        /// <summary>
        /// Entries of reason code, a tab and the description, rebuilt by Initialize from every
        /// stored reason.
        /// </summary>
        public List<String> _reasonDescriptions = new List<string>();

        /// <summary>
        /// Maps an area index to the column (0 to 3) that receives its totals. Area 0 covers piece
        /// types "D" and "1", area 1 covers "C" and "2", area 2 covers "F" and "3", and area 3
        /// covers the rest. The mapping stays one-to-one until Initialize applies the ship type
        /// display positions.
        /// </summary>
        readonly int[] _colDispPos = new int[4] { 0, 1, 2, 3 };

        /// <summary>
        /// Taken from the "ExcludeNonStocked" control, and true when that control is missing. While
        /// it is true, lines that are not stocked stay out of the area totals.
        /// </summary>
        bool _excludeNonStocked = true;

        /// <summary>
        /// -1 means no line is selected.
        /// </summary>
        int _selectedIndex = -1;

        /// <summary>
        /// Starts as true; a "DisableCreditAdjustment" control with a true value turns it off in
        /// Initialize.
        /// </summary>
        bool _enableCreditAdjustment = true;

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (_selectedIndex != value && value >= -1 && value < Lines.Count)
                {
                    _selectedIndex = value;
                    RaisePropertyChanged("SelectedIndex");
                    RaisePropertyChanged("CurrentLine");

                    RaisePropertyChanged("ItemUnitName");
                    RaisePropertyChanged("PackBrand");
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("QtyShipStr");
                    RaisePropertyChanged("DeliveryDetails");

                    if (CurrentLine != null)
                    {
                        CurrentItemQtyDelivered = CurrentLine.QtyDelivered;
                        MaxQtyDelivered = CurrentLine.QtyShipped;
                    }
                    BuildWeightMessage();
                    BuildPartialCreditMessage();
                    FindCurrentDocument();
                }
            }
        }

        /// <summary>
        /// Null for index -1, or when the index is past the end of the list.
        /// </summary>
        public DeliveryDocumentDetailListItem CurrentLine
        {
            get
            {
                if (SelectedIndex >= 0 && SelectedIndex < Lines.Count && Lines.Count > 0)
                {
                    return Lines[SelectedIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// Gates PartialAdjustment. The private setter raises its event only on a change.
        /// </summary>
        public bool EnableCreditAdjustment
        {
            get { return _enableCreditAdjustment; }
            private set
            {
                if (_enableCreditAdjustment != value)
                {
                    _enableCreditAdjustment = value;
                    RaisePropertyChanged("EnableCreditAdjustment");

                }
            }
        }


        System.Guid _initialBarcodeID = System.Guid.Empty;

        /// <summary>
        /// Subscribes to App.BarcodeScanned at once; StopBarcodeProcessing removes the handler on
        /// close or on completion. Scans that arrive before Prepare sets Stop are refused by
        /// BeginBarcodeProcessing.
        /// </summary>
        public DeliverStopViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            _selectedIndex = -1;
            _barcodeScanCallbackEnabled = true;
            App.BarcodeScanned += App_OnBarcodeScanned;
        }

        /// <summary>
        /// Queries label records for the company and ship date that match the upper-cased barcode.
        /// If none come back and the barcode is 12 characters long and starts with '0', it retries
        /// with "0" plus the first ten characters, so "012345678905" retries as "00123456789". An
        /// exception is logged, or shown to the driver if logging also fails, and an empty list is
        /// returned instead of null.
        /// </summary>
        public static async Task<List<LabelDetail>> GetPotentialLabels(string barcode, string company, DateTime shipDate)
        {
            List<LabelDetail> barcodeLabels = null;
            try
            {
                barcodeLabels = (await DeliveryPlusDB.GetBarcodeBeginsForDate(barcode.ToUpper(), company, shipDate)).ToList();
                if (barcodeLabels == null || barcodeLabels.Count == 0)
                {
                    if ((barcode.Length == 12) && (barcode[0] == '0'))
                    {
                        barcodeLabels = (await DeliveryPlusDB.GetBarcodeBeginsForDate("0" + barcode.Substring(0, 10), company, shipDate)).ToList();
                    }
                }
            }
            catch (Exception eErr)
            {
                // Logging comes first; the alert appears only if writing to the comm log itself
                // throws.
                try
                {
                    await DeliveryPlusDB.AddToCommLogAsync(System.Guid.Empty, "DeliverStopViewModel.GetPotentialLabels", "Exception : " + eErr.Message);
                }
                catch {
                    await App.DisplayAlertAsync("Error", "Exception: " + eErr.Message, "OK", "", "");
                }
            }
            return (barcodeLabels ?? new List<LabelDetail>());
        }

        /// <summary>
        /// Under the static lock, it claims the scan only when callbacks are enabled, no other scan
        /// is in progress, and the stop has a company and a route.
        /// BarcodeList.StartProcessingBarcode must also report that the id needs work, and its data
        /// must be non-empty. On success it sets _processingBarcode, so any scan arriving meanwhile
        /// gets null. Every refusal returns null and leaves the flag alone.
        /// </summary>
        private BarcodeListItem BeginBarcodeProcessing(System.Guid barcodeId)
        {
            BarcodeListItem barcodeItem = null;
            bool needToProcessId = false;
            lock (beginBarcodeLockObject)
            {

                if (_barcodeScanCallbackEnabled)
                {
                    if (!_processingBarcode && (Stop != null) && !String.IsNullOrEmpty(Stop.Company) && !String.IsNullOrEmpty(Stop.Route))
                    {
                        needToProcessId = BarcodeList.StartProcessingBarcode(barcodeId, out barcodeItem);
                        if (needToProcessId && !String.IsNullOrEmpty(barcodeItem.BarcodeData))
                        {
                            _processingBarcode = true;
                        }
                        else
                        {
                            barcodeItem = null;
                        }
                    }
                }
            }
            return barcodeItem;
        }

        /// <summary>
        /// Handles one scan from start to end: claim it, mark matching location labels, otherwise
        /// resolve it to a document or a line, classify the result, update the counts and save a
        /// ScanEvent. It returns true only when the stop branch runs to the end without an
        /// exception. After a successful claim the barcode is always removed from BarcodeList and
        /// the processing flag is cleared; a refused claim returns false and leaves the barcode in
        /// place.
        /// </summary>
        private async Task<bool> App_OnBarcodeScanned(System.Guid barcodeId)
        {
            bool foundLocationLabel = false, foundStartLocationLabel = false;
            BarcodeListItem barcodeItem = BeginBarcodeProcessing(barcodeId);
            bool barcodeProcessed = false;
            if ((barcodeItem != null) && !String.IsNullOrEmpty(barcodeItem.BarcodeData))
            {
                String barcode = barcodeItem.BarcodeData.ToUpper();
                _processingBarcode = true;

                /// Check for Location Label First
                if (_locationLabels != null)
                {
                    // A location label matches only if it begins delivery or no location scan is
                    // required right now. While a scan is required, a label that does not begin
                    // delivery falls through to the lookups below and ends as "Not Location
                    // Label". Every matching label is marked and saved, duplicates included.
                    foreach (var locationLabelItem in _locationLabels)
                    {
                        if ((barcode == locationLabelItem.LabelID) && (locationLabelItem.BeginsDelivery || !IsLocationScanRequired))
                        {
                            foundLocationLabel = true;
                            if (locationLabelItem.BeginsDelivery)
                            {
                                foundStartLocationLabel = true;
                            }
                            // Marking a label scanned also clears any override stamp it carried.
                            locationLabelItem.ScanDTTM = DateTime.Now;
                            locationLabelItem.IsScanned = true;
                            locationLabelItem.OverrideReason = String.Empty;
                            locationLabelItem.OverrideDTTM = DateTime.MinValue;
                            await DeliveryPlusDB.SaveItemAsync(locationLabelItem);
                        }
                    }

                }

                if (Stop != null)
                {
                    try
                    {
                        // An empty ScanResult after classification means an accepted line scan;
                        // LineNumber -1 means no document or line was tied to the scan.
                        ScanEvent scanEvent = new ScanEvent();
                        LabelDetail foundLabel = null;
                        DeliveryDocument foundDocument = null;
                        DeliveryDocumentDetail foundLine = null;
                        String docId = String.Empty;
                        scanEvent.ScanID = System.Guid.NewGuid();
                        scanEvent.IsSent = false;
                        scanEvent.Company = Stop.Company;
                        scanEvent.ShipDate = Stop.ShipDate;
                        scanEvent.Route = Stop.Route;
                        scanEvent.StopNumber = Stop.StopNumber;
                        scanEvent.ScanData = barcode;
                        scanEvent.ScanDate = DateTime.Now;
                        scanEvent.ScanResult = String.Empty;
                        scanEvent.DocumentID = String.Empty;
                        scanEvent.BarcodeID = barcodeItem.BarcodeId;
                        scanEvent.LineNumber = -1;

                        // Only scans that are not location labels are resolved. The lookups run in
                        // order: label records first, then an id derived from the barcode, then
                        // the loaded lines' own barcodes. Each later lookup runs only while
                        // nothing has been found.
                        if (!foundLocationLabel)
                        {
                            var barcodeLabels = await GetPotentialLabels(barcode, Stop.Company, Stop.ShipDate);
                            // The loop keeps the last label unless one matches this stop's route
                            // (trimmed, any case) and number with a positive line number, which
                            // ends the loop early. If the labels belong only to stop 3 while this
                            // is stop 7, foundLabel is a stop 3 label, and the stop check below
                            // refuses the scan.
                            foreach (var bl in barcodeLabels)
                            {
                                foundLabel = bl;
                                if (!String.IsNullOrEmpty(bl.Route) && !String.IsNullOrEmpty(Stop.Route) && bl.Route.ToUpper().Trim() == Stop.Route.ToUpper().Trim() &&
                                    bl.StopNumber == Stop.StopNumber && bl.LineNumber > 0)
                                {
                                    break;
                                }
                            }
                            foundLine = null;
                            if (foundLabel != null)
                            {
                                foundLine = await DeliveryPlusDB.GetDeliveryDocumentDetail(foundLabel.Company, foundLabel.ShipDate, foundLabel.Route, foundLabel.StopNumber, foundLabel.DocumentID, foundLabel.LineNumber);
                                // A label with line number 0 and a document id stands for a whole
                                // invoice, so the document is loaded only when no line matched.
                                if ((foundLine == null) && !String.IsNullOrEmpty(foundLabel.DocumentID) && (foundLabel.LineNumber == 0))
                                {
                                    foundDocument = await DeliveryPlusDB.GetDeliveryDocument(foundLabel.Company, foundLabel.ShipDate, foundLabel.Route, foundLabel.StopNumber, foundLabel.DocumentID);
                                }
                            }

                            // Used when no label resolved the scan and the barcode is longer than
                            // 6 characters. The first two characters must parse as a byte below
                            // 36, and characters 8 to 10 must parse as a non-negative line number.
                            // A failed parse sets a value that skips this path; a barcode shorter
                            // than 10 characters fails the second parse.
                            if ((foundLine == null) && (foundDocument == null) && (barcode.Length > 6))
                            {
                                /// Hack to support Integrated scanning barcodes
                                byte b1 = 0;
                                int intPart = 0;
                                try
                                {
                                    b1 = System.Convert.ToByte(barcode.Substring(0, 2));
                                }
                                catch
                                {
                                    // 255 cannot come from parsing two digits, so it marks a
                                    // failed parse without colliding with a real value.
                                    b1 = 255;
                                }
                                try
                                {
                                    intPart = System.Convert.ToInt32(barcode.Substring(7, 3));
                                }
                                catch
                                {
                                    intPart = -1;
                                }
                                if ((b1 < 36) && (b1 != 255) && (intPart >= 0))
                                {
                                    docId = ((b1 <= 9) ? barcode.Substring(1, 6) : System.Convert.ToChar(55 + b1).ToString()
                                                                                    + barcode.Substring(2, 5)) + "-00";
                                    // The lookup is keyed on the current stop, so an id derived
                                    // from another stop's barcode is not found and the scan ends
                                    // as "Invalid Barcode".
                                    foundLine = await DeliveryPlusDB.GetDeliveryDocumentDetail(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, docId, intPart);
                                }
                            }

                            // The last resort compares the upper-cased barcode exactly with each
                            // loaded line's Barcode, so a stored barcode with lower-case letters
                            // never matches. A matching line is re-read from the database so the
                            // checks below use stored quantities, and the loop stops at the first
                            // match.
                            if (foundLine == null)
                            {
                                int iPos = 0;
                                while ((iPos < Lines.Count) && (foundLine == null))
                                {
                                    if ((Lines[iPos] != null) && !String.IsNullOrEmpty(Lines[iPos].Barcode) && (Lines[iPos].Barcode == barcode))
                                    {
                                        foundLine = await DeliveryPlusDB.GetDeliveryDocumentDetail(Lines[iPos].Company, Lines[iPos].ShipDate, Lines[iPos].Route, Lines[iPos].StopNumber,
                                                                                                    Lines[iPos].DocumentID, Lines[iPos].LineNumber);

                                    }
                                    iPos++;
                                }
                            }
                        }


                        // The order of the checks matters. A begin-delivery label comes first,
                        // then any scan made while a location scan is required is refused, then
                        // other location labels, then unresolved scans, then whole-document scans
                        // and line scans. Each refusal beeps, shows an alert and sets a
                        // ScanResult, and a non-empty ScanResult is what keeps the count from
                        // changing.
                        if (foundStartLocationLabel)
                        {
                            scanEvent.ScanResult = "Begin Stop Scan";
                        }
                        else if (IsLocationScanRequired)
                        {
                            scanEvent.ScanResult = "Not Location Label";
                            App.WarningBeep();
                            await App.DisplayAlertAsync("Not Location Barcode", "Invalid Barcode Scanned: " + barcode + Environment.NewLine +
                                                                                            "SCAN IGNORED. Scanned barcode is not correct location label.", "OK", "", "");
                        }
                        else if (foundLocationLabel)
                        {
                            scanEvent.ScanResult = "Location Scan";
                        }
                        else if ((foundLine == null) && (foundDocument == null))
                        {
                            scanEvent.ScanResult = "Invalid Barcode";
                            App.WarningBeep();
                            await App.DisplayAlertAsync("Invalid Barcode", "Invalid Barcode Label Scanned: " + barcode + Environment.NewLine +
                                                                                        "SCAN IGNORED. Verify product and count by hand.", "OK", "", "");

                        }
                        else if (foundLine == null)
                        {
                            // A whole-document scan must match the stop's route (trimmed, any
                            // case), ship date and stop number. A matching document is marked
                            // scanned and saved once; later scans of it change nothing.
                            scanEvent.DocumentID = foundDocument.DocumentID;
                            scanEvent.LineNumber = 0;

                            if ((foundDocument.Route.ToUpper().Trim() != Stop.Route.ToUpper().Trim()) || (foundDocument.ShipDate.Date != Stop.ShipDate.Date)
                                || (foundDocument.StopNumber != Stop.StopNumber))
                            {
                                scanEvent.ScanResult = "Wrong Route";
                                App.WarningBeep();
                                await App.DisplayAlertAsync("Wrong Route/Stop", "Scanned Invoice is from different stop." + Environment.NewLine +
                                                                                                 "SCAN IGNORED. Please replace with correct invoice.", "OK", "", "");
                            }
                            else if (!foundDocument.IsScanned)
                            {
                                foundDocument.IsScanned = true;
                                await DeliveryPlusDB.SaveItemAsync(foundDocument);
                            }
                        }
                        else
                        {
                            scanEvent.DocumentID = foundLine.DocumentID;
                            scanEvent.LineNumber = foundLine.LineNumber;
                            // A line scan must have a route. Its company must match when one is
                            // set, and its ship date, route (trimmed, any case) and stop number
                            // must all match the stop.
                            if (String.IsNullOrEmpty(foundLine.Route) || ((!String.IsNullOrEmpty(foundLine.Company)) && (foundLine.Company != Stop.Company)) ||
                                (foundLine.ShipDate.Date != Stop.ShipDate.Date) || (foundLine.Route.ToUpper().Trim() != Stop.Route.ToUpper().Trim()) ||
                                (foundLine.StopNumber != Stop.StopNumber))
                            {
                                scanEvent.ScanResult = "Wrong Route";
                                App.WarningBeep();
                                await App.DisplayAlertAsync("Wrong Route/Stop", "Scanned Barcode is from different stop." + Environment.NewLine +
                                                                                                "SCAN IGNORED. Please return product to truck.", "OK", "", "");
                            }
                            else if (((foundLabel != null) && (foundLabel.QtyPick > 0) && (foundLabel.QtyPick <= foundLabel.QtyDelivered)) ||
                                        ((foundLine.QtyShipped > 0) && (foundLine.QtyShipped <= foundLine.QtyDelivered)))
                            {
                                // Refused once the label's pick quantity is already met, or the
                                // line's shipped quantity is. A pick or shipped quantity of zero
                                // never blocks, so with QtyShipped 4 and QtyDelivered 4 a fifth
                                // scan is refused.
                                scanEvent.ScanResult = "Max Delivered";
                                App.WarningBeep();
                                await App.DisplayAlertAsync("Max Delivered", "Maximum delivery quantity already reached." + Environment.NewLine +
                                                                                            "SCAN IGNORED:  Please verify quantity by hand.", "OK", "", "");
                            }
                            // Only a line that passed every check changes the count. A valid line
                            // that is not in Lines, where FindLineIndex returns -1, is still
                            // logged as accepted but adds nothing.
                            if (String.IsNullOrEmpty(scanEvent.ScanResult))
                            {
                                int newIndex = FindLineIndex(foundLine.DocumentID, foundLine.LineNumber);
                                if (newIndex >= 0)
                                {
                                    lock (scanQtyUpdateLockerObject)
                                    {
                                        // Selecting the line first makes CurrentLine and the
                                        // counter point at the scanned line, so IncrementQty adds
                                        // one to that line and stops at its rounded shipped
                                        // quantity.
                                        SelectedIndex = newIndex;
                                        // The label count rises by one, capped at the pick
                                        // quantity, or at 1 when the pick is zero or less. Pick 3
                                        // with 2 delivered becomes 3; pick 3 with 3 delivered
                                        // stays 3.
                                        if (foundLabel != null)
                                        {
                                            /// If Custom Label had a QtyPick of > 1 there is more than one product
                                            foundLabel.QtyDelivered = Math.Min((foundLabel.QtyPick <= 0) ? 1 : foundLabel.QtyPick, foundLabel.QtyDelivered + 1);
                                        }
                                        if (CurrentLine != null)
                                        {
                                            CurrentLine.LastScanTime = DateTime.Now;
                                        }
                                        IncrementQty();

                                    }
                                    if (foundLabel != null)
                                    {
                                        // Saved after the lock is released, because C# does not
                                        // allow await inside a lock statement.
                                        await DeliveryPlusDB.SaveItemAsync(foundLabel);
                                    }
                                }
                            }
                        }

                        // Set before the ScanEvent is saved, so if that save throws, the error is
                        // logged and the method still returns true.
                        barcodeProcessed = true;

                        await DeliveryPlusDB.SaveItemAsync(scanEvent);
                    }
                    catch (Exception eErr)
                    {
                        try
                        {
                            await DeliveryPlusDB.AddToCommLogAsync(System.Guid.Empty, "DeliverStopViewModel.App_OnBarcodeScanned", "Exception : " + eErr.Message);
                        }
                        catch
                        {
                            await App.DisplayAlertAsync("Error", "Barcode Processing Exception: " + eErr.Message, "OK", "", "");
                        }
                    }

                }
                // This runs after every claimed scan, accepted or refused, including one whose
                // processing threw.
                BarcodeList.RemoveBarcodeItem(barcodeId);
                // Each claimed scan restarts the idle countdown while location scanning is
                // enabled. A zero timeout sets the deadline to DateTime.MaxValue, so the timer
                // never expires it. Only a begin-delivery label clears the requirement here.
                if (_enableLocationScan)
                {
                    if (_maxScannerIdleTime > 0)
                    {
                        _maxScanDTTM = DateTime.Now.AddSeconds(_maxScannerIdleTime);
                    }
                    else
                    {
                        _maxScanDTTM = DateTime.MaxValue;
                    }
                    if (foundStartLocationLabel)
                    {
                        IsLocationScanRequired = false;
                    }
                    await RaisePropertyChanged("ScanTimeRemaining");
                }
                _processingBarcode = false;
            }
            return barcodeProcessed;
        }

        /// <summary>
        /// Linear search for the first line whose document id matches exactly (case and spaces
        /// included) and whose line number matches; returns -1 when none does.
        /// </summary>
        private int FindLineIndex(String documentID, int lineNumber)
        {
            int foundPos = -1;
            for(int ix = 0; ((ix < Lines.Count) && (foundPos == -1)); ix++)
            {
                if((Lines[ix] != null) && (Lines[ix].DocumentID == documentID) && (Lines[ix].LineNumber == lineNumber))
                {
                    foundPos = ix;
                }
            }
            return foundPos;
        }

        /// <summary>
        /// Only stores the parameters; Initialize, which runs afterwards, relies on Stop being set
        /// here.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            Stop = parameter.Stop;
            _initialBarcodeID = parameter.BarcodeId;
        }

        /// <summary>
        /// True only when the "LocationLabelRequired" control is on and the stop has a
        /// begin-delivery label. OverrideLocationLabel turns it off for the rest of this visit.
        /// </summary>
        private bool _enableLocationScan = false;
        /// <summary>
        /// Set while one scan is being handled. It blocks new claims, delays the idle expiry, and
        /// is the flag NextScreen waits on.
        /// </summary>
        private bool _processingBarcode = false;
        /// <summary>
        /// Cleared by StopBarcodeProcessing, so scans arriving later are refused and the handler is
        /// removed only once.
        /// </summary>
        private bool _barcodeScanCallbackEnabled = false;
        private Timer _locationScanTimer = null;

        /// <summary>
        /// The stop's location labels, loaded by Initialize and updated in place by scans and
        /// overrides.
        /// </summary>
        readonly List<DeliveryLocationLabel> _locationLabels = new List<DeliveryLocationLabel>();

        /// <summary>
        /// In seconds. Defaults to 30 and is replaced by the "ScannerIdleTimeout" control, clamped
        /// at 0; 0 means scans never time out.
        /// </summary>
        int _maxScannerIdleTime = 30;
        /// <summary>
        /// Deadline for the next scan. DateTime.MinValue means none has been set yet, and
        /// DateTime.MaxValue means it never expires.
        /// </summary>
        DateTime _maxScanDTTM = DateTime.MinValue;

        public override async Task Initialize()
        {
            bool foundBeginStopLocationLabel = false;
            // Cleared first so that running Initialize again does not duplicate the labels.
            _locationLabels.Clear();
            if (Stop != null)
            {
                var locationLabels = await DeliveryPlusDB.GetDeliveryLocationLabelsForStop(Stop);
                foreach (var locationLabelItem in locationLabels)
                {
                    if (locationLabelItem.BeginsDelivery)
                    {
                        foundBeginStopLocationLabel = true;
                    }
                    _locationLabels.Add(locationLabelItem);
                    // Any scan or override left from an earlier visit is wiped and saved, so each
                    // opening of the stop needs a fresh begin-delivery scan or a new override.
                    if ((locationLabelItem.OverrideDTTM != DateTime.MinValue) || (locationLabelItem.IsScanned) || 
                        !String.IsNullOrEmpty(locationLabelItem.OverrideReason))
                    {
                        locationLabelItem.OverrideDTTM = DateTime.MinValue;
                        locationLabelItem.OverrideReason = String.Empty;
                        locationLabelItem.IsScanned = false;
                        await DeliveryPlusDB.SaveItemAsync(locationLabelItem);
                    }
                }
            }
            var ctlVal = await DeliveryPlusDB.GetControl("ExcludeNonStocked");
            if (ctlVal != null)
            {
                _excludeNonStocked = ctlVal.bValue;
            }
            ctlVal = await DeliveryPlusDB.GetControl("DisableCreditAdjustment");
            if (ctlVal != null)
            {
                EnableCreditAdjustment = !ctlVal.bValue;
            }

            ctlVal = await DeliveryPlusDB.GetControl("LocationLabelRequired");
            if (ctlVal != null)
            {
                // Location scanning is enabled only when the control is on and the stop has at
                // least one begin-delivery label. When the control is missing, both flags stay
                // false.
                _enableLocationScan = ctlVal.bValue & foundBeginStopLocationLabel;
                IsLocationScanRequired = _enableLocationScan;
            }

            ctlVal = await DeliveryPlusDB.GetControl("ScannerIdleTimeout");
            if (ctlVal != null)
            {
                _maxScannerIdleTime = Math.Max(ctlVal.iValue, 0);
            }

            if (_enableLocationScan)
            {
                // Ticks every 500 ms. System.Timers.Timer raises Elapsed on a thread-pool thread,
                // so the property-change events from OnLocationScanTimerEvent come from that
                // thread.
                _locationScanTimer = new Timer(500);
                _locationScanTimer.Elapsed += OnLocationScanTimerEvent;
                _locationScanTimer.AutoReset = true;
                _locationScanTimer.Enabled = true;
            }

            List<DeliveryDocumentDetailListItem> tmpList = new List<DeliveryDocumentDetailListItem>();
            _documents = (await DeliveryPlusDB.GetDocumentsForStop(Stop)).ToList();
            foreach (var doc in _documents)
            {
                var docLines = await DeliveryPlusDB.GetDetailsForDocument(doc);
                foreach (var line in docLines)
                {
                    var tmpItem = new DeliveryDocumentDetailListItem(line);
                    // Each item is hooked so that quantity edits save the line and rebuild the
                    // totals.
                    tmpItem.PropertyChanged += DetailItem_PropertChanged;
                    tmpList.Add(tmpItem);
                }
            }
            // Default column headers. Pass areaIndex i reads the ship type configured for area i +
            // 1.
            String[] colHdr = new String[] { "DRY", "CLR", "FRZ", "OTH" };
            for (int areaIndex = 0; areaIndex < 4; areaIndex++)
            {
                var shipType = await DeliveryPlusDB.GetShipTypeForArea(areaIndex + 1);
                if (shipType != null)
                {
                    // The area's ship type may move its totals to another column. Positions
                    // outside 1 to 4 keep the defaults. Two areas configured to the same position
                    // share one column.
                    if ((shipType.DisplayPosition > 0) && (shipType.DisplayPosition <= 4))
                    {
                        // If the ship type for area 2 has DisplayPosition 1, its short description
                        // becomes column 0's header, and piece types "C" and "2" are totalled in
                        // column 0.
                        colHdr[shipType.DisplayPosition - 1] = shipType.ShortDescription;
                        _colDispPos[areaIndex] = shipType.DisplayPosition - 1;
                    }
                }
            }
            Area1.Header = colHdr[0];
            Area2.Header = colHdr[1];
            Area3.Header = colHdr[2];
            Area4.Header = colHdr[3];

            _reasonDescriptions.Clear();
            var reasons = await DeliveryPlusDB.GetAllReasons();
            foreach (var reason1 in reasons)
            {
                _reasonDescriptions.Add(reason1.ReasonCode + "\t" + reason1.Description);
            }

            // Lines is assigned only after all items are built. With no lines, SelectedIndex = 0
            // fails the range check and the selection stays at -1.
            Lines = tmpList;
            RebuildAreaTotals();
            BuildWeightMessage();
            BuildPartialCreditMessage();
            SelectedIndex = 0;
            if (_initialBarcodeID != System.Guid.Empty)
            {
                // Replays the opening scan through the same handler as live scans, so it follows
                // the same checks and is logged as a ScanEvent.
                await App_OnBarcodeScanned(_initialBarcodeID);
            }
            // The deadline is reset after an initial scan that left the location scan required,
            // so LocationScanText shows the "begin delivery" message, not a timeout.
            if (IsLocationScanRequired)
                _maxScanDTTM = DateTime.MinValue;

        }

        /// <summary>
        /// Acts only while no location scan is required. It refreshes the countdown while the
        /// deadline is ahead; once the deadline has passed and no scan is in progress, it requires
        /// a location scan again. A DateTime.MaxValue deadline never passes, and while a scan is
        /// required each tick does nothing.
        /// </summary>
        private void OnLocationScanTimerEvent (Object sender, ElapsedEventArgs e)
        {
            if (!IsLocationScanRequired)
            {
                if (_maxScanDTTM > DateTime.Now)
                {
                    RaisePropertyChanged("ScanTimeRemaining");
                }
                /// Reset Delivery Screen to Show BLS
                if (!_processingBarcode && (_maxScanDTTM < DateTime.Now))
                {
                    IsLocationScanRequired = true;
                    RaisePropertyChanged("LocationScanText");
                }
            }
        }

        /// <summary>
        /// Save failures are swallowed and the totals are rebuilt anyway. NextScreen's automatic
        /// quantity corrections fire this too, so those lines are saved here and again by
        /// NextScreen's Saveitem.
        /// </summary>
        private async void DetailItem_PropertChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "QtyDelivered")
            {
                try
                {
                    await ((DeliveryDocumentDetailListItem)sender).Saveitem();
                }
                catch
                {

                }
                RebuildAreaTotals();
            }
        }

        /// <summary>
        /// Expects an upper-cased code. "F" and "3" map through _colDispPos[2], while empty or
        /// unknown codes fall to the last area's column.
        /// </summary>
        private int GetAreaColumn(String pieceType)
        {
            int retIndex;
            switch (pieceType)
            {
                case "D":
                case "1":
                    retIndex = _colDispPos[0];
                    break;
                case "C":
                case "2":
                    retIndex = _colDispPos[1];
                    break;
                case "F":
                case "3":
                    retIndex = _colDispPos[2];
                    break;
                default:
                    retIndex = _colDispPos[3];
                    break;
            }
            return retIndex;
        }

        /// <summary>
        /// Recomputes everything from scratch on each call. Two stocked "D" lines shipping 3 and 2,
        /// with 1 and 2 delivered, give column 0 (under the default mapping) 5 shipped and 3
        /// delivered, shown red. The area setters raise events only for values that change.
        /// </summary>
        private void RebuildAreaTotals()
        {
            int[] qtyShipped = new int[4] { 0, 0, 0, 0 };
            int[] qtyDelivered = new int[4] { 0, 0, 0, 0 };

            foreach (var line in Lines)
            {
                if (!_excludeNonStocked || line.IsStocked )
                {
                    int iPos = GetAreaColumn(line.PieceType.ToUpper());
                    qtyShipped[iPos] += line.QtyShipped;
                    qtyDelivered[iPos] += line.QtyDelivered;
                }
            }
            Area1.QtyShipped = qtyShipped[0];
            Area2.QtyShipped = qtyShipped[1];
            Area3.QtyShipped = qtyShipped[2];
            Area4.QtyShipped = qtyShipped[3];
            AreaTtl.QtyShipped = qtyShipped[0] + qtyShipped[1] + qtyShipped[2] + qtyShipped[3];

            Area1.QtyDelivered = qtyDelivered[0];
            Area2.QtyDelivered = qtyDelivered[1];
            Area3.QtyDelivered = qtyDelivered[2];
            Area4.QtyDelivered = qtyDelivered[3];
            AreaTtl.QtyDelivered = qtyDelivered[0] + qtyDelivered[1] + qtyDelivered[2] + qtyDelivered[3];

            RaisePropertyChanged("DeliveryDetails");
        }

        /// <summary>
        /// Declared async void, so callers continue before the message is set. For a selected
        /// per-pound line it counts weight records by delivered flag: two delivered records of 10.5
        /// and 12 plus one undelivered of 9 give "2/22.5# selected" and "1/9# unselected". Lines
        /// that are not per pound, or have no records, give "No weights." and disable weight
        /// selection.
        /// </summary>
        public async void BuildWeightMessage()
        {
            int undlvCnt = 0;
            int dlvCnt = 0;
            double undlvWt = 0;
            double dlvWt = 0;

            if ((CurrentLine != null) && CurrentLine.IsPricedPerLB)
            {
                var weights = await DeliveryPlusDB.GetWeightsForDocumentDetails(CurrentLine.Company, CurrentLine.ShipDate, CurrentLine.Route,
                                                        CurrentLine.StopNumber, CurrentLine.DocumentID, CurrentLine.LineNumber);
                foreach (var wt in weights)
                {
                    if (wt.IsDelivered)
                    {
                        dlvCnt += 1;
                        dlvWt += wt.WeightShip;
                    }
                    else
                    {
                        undlvCnt += 1;
                        undlvWt += wt.WeightShip;
                    }
                }
            }
            String tmpMsg;
            if ((undlvCnt + dlvCnt) > 0)
            {
                IsSelectWeightsAvail = true;
                tmpMsg = String.Format("{0}/{1}# selected", dlvCnt, dlvWt) + Environment.NewLine +
                            String.Format("{0}/{1}# unselected", undlvCnt, undlvWt);
            }
            else
            {
                IsSelectWeightsAvail = false;
                tmpMsg = "No weights.";
            }
            WeightMessage = tmpMsg;
        }

        /// <summary>
        /// Shows an adjustment when the line has a reason code or a non-zero adjustment quantity.
        /// Quantity 2, amount 1.5 and reason "R1" give "Adjust 2 @ &lt;1.5 in currency&gt;"
        /// followed by "Reason: R1 &lt;description&gt;"; the description is blank if the reason is
        /// not found. With no selected line the message is empty rather than "No Adjustment".
        /// </summary>
        public async void BuildPartialCreditMessage()
        {
            string tmpMsg = String.Empty;
            if (CurrentLine != null)
            {
                if (!String.IsNullOrEmpty(CurrentLine.AdjustReason) || CurrentLine.AdjustQty != 0)
                {
                    var adjustReason = await DeliveryPlusDB.GetReason(CurrentLine.AdjustReason);
                    tmpMsg = String.Format("Adjust {0} @ {1}", CurrentLine.AdjustQty, CurrentLine.AdjustAmount.ToString("C")) + Environment.NewLine +
                            String.Format("Reason: {0} {1}", CurrentLine.AdjustReason, (adjustReason == null)? string.Empty: adjustReason.Description);
                }
                else
                {
                    tmpMsg = "No Adjustment";
                }
            }
            PartialCreditMessage = tmpMsg;
        }

        ICommand _selectWeightsCommand = null;
        public ICommand SelectWeightsComamnd
        {
            // The command is created on first use and then reused.
            get => _selectWeightsCommand = _selectWeightsCommand ?? new MvxCommand(() => SelectWeights());
        }

        /// <summary>
        /// Before opening the weight screen, it brings the stored records in line with the two
        /// simple cases. A fully delivered line gets every weight marked delivered and its shipped
        /// weight copied across; a line with nothing delivered gets every flag and its delivered
        /// weight cleared. Partial counts are left for the driver to select. A failure skips this
        /// step but still opens the screen.
        /// </summary>
        private async void SelectWeights()
        {
            if (CurrentLine != null)
            {
                try
                {
                    var line = await DeliveryPlusDB.GetDeliveryDocumentDetail(CurrentLine.Company, CurrentLine.ShipDate, CurrentLine.Route, CurrentLine.StopNumber,
                                                                        CurrentLine.DocumentID, CurrentLine.LineNumber);
                    if (line != null)
                    {
                        if (CurrentLine.QtyDelivered == CurrentLine.QtyShipped)
                        {
                            var weights = await DeliveryPlusDB.GetWeightsForDocumentDetails(line);
                            foreach (var wt in weights)
                            {
                                if (!wt.IsDelivered)
                                {
                                    wt.IsDelivered = true;
                                    await DeliveryPlusDB.SaveItemAsync(wt);
                                }
                            }
                            if (line.WeightShipped != line.WeightDelivered)
                            {
                                line.WeightDelivered = line.WeightShipped;
                                // Written to the freshly read record, not to the list item; the
                                // list item picks up the change only when it is reloaded after an
                                // updated return.
                                line.WeightCount = line.QtyDelivered;
                                await DeliveryPlusDB.SaveItemAsync(line);
                            }
                        }
                        else if (CurrentLine.QtyDelivered == 0)
                        {
                            var weights = await DeliveryPlusDB.GetWeightsForDocumentDetails(line);
                            foreach (var wt in weights)
                            {
                                if (wt.IsDelivered)
                                {
                                    wt.IsDelivered = false;
                                    await DeliveryPlusDB.SaveItemAsync(wt);
                                }
                            }
                            if (line.WeightDelivered != 0)
                            {
                                line.WeightDelivered = 0;
                                line.WeightCount = 0;
                                await DeliveryPlusDB.SaveItemAsync(line);
                            }
                        }
                    }
                } catch
                {

                }
                /// Continue to Selection Screen
                SelectWeightsViewModel.Parameters parameters = new SelectWeightsViewModel.Parameters()
                {
                    Stop = this.Stop,
                    DocumentID = CurrentLine.DocumentID,
                    LineNumber = CurrentLine.LineNumber,
                    Result = SelectWeightsViewModel.SelectWeightsReturnType.Unknown
                };
                // Waits until the weight screen closes and returns its parameters.
                var retVal = await _navigationService.Navigate<SelectWeightsViewModel, SelectWeightsViewModel.Parameters, SelectWeightsViewModel.Parameters>(parameters);
                if ((retVal != null) && (retVal.Result == SelectWeightsViewModel.SelectWeightsReturnType.Updated))
                {
                    int newIndex = FindLineIndex(retVal.DocumentID, retVal.LineNumber);
                    if (newIndex >= 0)
                    {
                        if(Lines[newIndex] != null)
                        {
                            await Lines[newIndex].ReloadFromDatabase();
                        }
                        // When the line is already selected, setting SelectedIndex again would be
                        // ignored, so the weight message is rebuilt directly; otherwise selecting
                        // the line rebuilds both messages.
                        if (SelectedIndex == newIndex)
                        {
                            BuildWeightMessage();
                        }
                        else
                        {
                            SelectedIndex = newIndex;
                        }
                    }
                }
            }
        }

        ICommand _partialCreditCommand = null;
        public ICommand PartialCreditCommand
        {
            get => _partialCreditCommand = _partialCreditCommand ?? new MvxCommand(()=> PartialAdjustment());
        }

        /// <summary>
        /// Does nothing when credit adjustment is disabled by control. On an updated return it
        /// reloads the line and refreshes the credit message, using the same selection rule as
        /// SelectWeights.
        /// </summary>
        private async void PartialAdjustment()
        {
            if (CurrentLine != null && EnableCreditAdjustment)
            {
                AdjustPriceViewModel.Parameters parameters = new AdjustPriceViewModel.Parameters()
                {
                    Stop = this.Stop,
                    DocumentID = CurrentLine.DocumentID,
                    LineNumber = CurrentLine.LineNumber,
                    Result = AdjustPriceViewModel.AdjustPriceReturnType.Unknown
                };
                var retVal = await _navigationService.Navigate<AdjustPriceViewModel, AdjustPriceViewModel.Parameters, AdjustPriceViewModel.Parameters>(parameters);
                if ((retVal != null) && (retVal.Result == AdjustPriceViewModel.AdjustPriceReturnType.Updated))
                {
                    int newIndex = FindLineIndex(retVal.DocumentID, retVal.LineNumber);
                    if (newIndex >= 0)
                    {
                        if(Lines[newIndex] != null)
                        {
                            await Lines[newIndex].ReloadFromDatabase();
                        }
                        if (SelectedIndex == newIndex)
                        {
                            BuildPartialCreditMessage();
                        }
                        else
                        {
                            SelectedIndex = newIndex;
                        }
                    }
                }
            }
        }


        ICommand _incrQtyCommand = null;
        public ICommand IncrementQtyCommand
        {
            get => _incrQtyCommand = _incrQtyCommand ?? new MvxCommand(() => IncrementQty());
        }

        /// <summary>
        /// Capped at the line's rounded shipped quantity, so a line shipping 2.5 can be counted up
        /// to 3.
        /// </summary>
        private void IncrementQty()
        {
            if(CurrentLine != null)
            {
                if(CurrentItemQtyDelivered < CurrentLine.QtyShipped)
                {
                    CurrentItemQtyDelivered++;
                }
            }
        }

        ICommand _decrQtyCommand = null;
        public ICommand DecrementQtyCommand
        {
            get => _decrQtyCommand = _decrQtyCommand ?? new MvxCommand(() => DecrementQty());
        }
        /// <summary>
        /// Floor at zero; each step writes through CurrentItemQtyDelivered, which saves the line
        /// and rebuilds the totals.
        /// </summary>
        private void DecrementQty()
        {
            if (CurrentLine != null)
            {
                if (CurrentItemQtyDelivered > 0)
                {
                    CurrentItemQtyDelivered--;
                }
            }
        }

        /// <summary>
        /// The flag makes repeated calls harmless, so the handler is removed only once; NextScreen
        /// calls this before closing, and ViewClosing calls it again.
        /// </summary>
        private void StopBarcodeProcessing()
        {
            if (_barcodeScanCallbackEnabled)
            {
                _barcodeScanCallbackEnabled = false;
                App.BarcodeScanned -= App_OnBarcodeScanned;
            }
        }

        public override void ViewClosing()
        {
            StopBarcodeProcessing();
            // The location scan timer would go on firing, and holding this view model, after
            // the screen closes.
            _locationScanTimer?.Dispose();
            BarcodeList.ClearAllBarcodes();
            base.ViewClosing();
        }

        ICommand _overrideLocationLabelCommand = null;
        public ICommand OverrideLocationLabelCommand
        {
            get => _overrideLocationLabelCommand = _overrideLocationLabelCommand ?? new MvxCommand(() => OverrideLocationLabel());
        }

        /// <summary>
        /// After the driver confirms, it logs a ScanEvent with data "OVERRIDE", stamps every
        /// begin-delivery label with the current time and reason "OVR", and turns location scanning
        /// off for this visit, stopping the timer. Initialize wipes these stamps the next time the
        /// stop opens. An exception partway through leaves the scan required, although some labels
        /// may already have been saved.
        /// </summary>
        private async void OverrideLocationLabel()
        {
            var resp = await App.DisplayAlertAsync("Override Scan", "Are you sure you want to override the location scan?" + Environment.NewLine +
                                                Environment.NewLine + "This action will be recorded and maintained for entire delivery.", "Yes", "No", "");
            if(resp == DialogButton.OKButton)
            {
                try
                {
                    await DeliveryPlusDB.SaveItemAsync(new ScanEvent()
                    {
                        ScanID = System.Guid.NewGuid(),
                        IsSent = false,
                        Company = Stop.Company,
                        ShipDate = Stop.ShipDate,
                        Route = Stop.Route,
                        StopNumber = Stop.StopNumber,
                        ScanData = "OVERRIDE",
                        ScanDate = DateTime.Now,
                        ScanResult = "Override Begin Stop Scan",
                        DocumentID = String.Empty,
                        BarcodeID = System.Guid.Empty,
                        LineNumber = -1
                    });
                    foreach (var locationLabelItem in _locationLabels)
                    {
                        if (locationLabelItem.BeginsDelivery)
                        {
                            locationLabelItem.OverrideDTTM = DateTime.Now;
                            locationLabelItem.OverrideReason = "OVR";
                            locationLabelItem.IsScanned = false;
                            await DeliveryPlusDB.SaveItemAsync(locationLabelItem);
                        }
                    }
                    _enableLocationScan = false;
                    IsLocationScanRequired = false;
                    if(_locationScanTimer != null)
                    {
                        _locationScanTimer.Stop();
                    }
                }
                catch
                {
                }

            }
        }

        ICommand _nextScreenCommand = null;
        public ICommand NextScreenCommand
        {
            get => _nextScreenCommand = _nextScreenCommand??new MvxCommand(()=>NextScreen());
        }

        /// <summary>
        /// One completion pass. It guards against a second concurrent run and waits up to about two
        /// seconds for pending scans. It then reconciles quantities and weights line by line,
        /// halting at the first per-pound line whose selected weights disagree with its count. Only
        /// when every line passes does it walk the screens toward completion;
        /// CompleteDeliveryRunning is released when the pass ends.
        /// </summary>
        private async void NextScreen()
        {
            bool done = false;
            bool proceedWithComplete = false;
            String problemDesc = String.Empty;
            int newIndex = -1;
            int recordsUpdated = 0;
            // Test and set under the lock, so a second tap while a pass is running does nothing.
            lock (completeDeliveryLockerObject)
            {
                if (!CompleteDeliveryRunning)
                {
                    proceedWithComplete = true;
                    CompleteDeliveryRunning = true;
                }
            }
            if (proceedWithComplete)
            {
                // Polls every 100 ms, at most 20 times (about two seconds), then warns the driver
                // and continues anyway.
                if (_processingBarcode || (BarcodeList.UnprocessedBarcodeCount > 0))
                {
                    int iCnt = 0;
                    await App.ShowToast("Processing pending barcodes.");
                    do
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                        iCnt += 1;
                        if (!_processingBarcode && (BarcodeList.UnprocessedBarcodeCount <= 0))
                        {
                            break;
                        }
                    } while (iCnt < 20);
                }
                if (_processingBarcode || (BarcodeList.UnprocessedBarcodeCount > 0))
                {
                    await App.ShowToast("Barcode processing still pending.  Invoice totals may be incorrect.");
                }
                int iCnt2 = 0;
                // The loop stops at the first problem line, once newIndex is set, so lines after
                // it are not reconciled in this pass.
                while ((iCnt2 < Lines.Count) && (newIndex == -1))
                {
                    var itm = Lines[iCnt2];
                    bool itemModified = false;

                    // Lines that are not stocked are delivered in full automatically, unless their
                    // document is of type "C"; a line with no matching document is treated as not
                    // type "C".
                    var tmpDoc = _documents.Find(x => x.DocumentID == itm.DocumentID);
                    if ((tmpDoc == null) || (tmpDoc.DocumentType != "C"))
                    {
                        if (!itm.IsStocked && (itm.QtyShipped != itm.QtyDelivered))
                        {
                            itm.QtyDelivered = itm.QtyShipped;
                            itemModified = true;
                        }
                    }
                    if (itm.IsPricedPerLB)
                    {
                        double ttlWtDelivered = 0;
                        int iWtDeliv = 0, iWtAvail = 0;

                        var weights = await itm.GetWeights();
                        // Weight flags follow all-or-nothing counts: nothing delivered clears
                        // every flag, everything delivered sets every flag, and a partial count
                        // keeps the driver's choices. The loop then counts the delivered records
                        // and adds up their weight.
                        foreach (var wt in weights)
                        {
                            if (wt.IsDelivered && (itm.QtyDelivered == 0))
                            {
                                wt.IsDelivered = false;
                                await DeliveryPlusDB.SaveItemAsync(wt);
                            }
                            else if (!wt.IsDelivered && (itm.QtyDelivered == itm.QtyShipped))
                            {
                                wt.IsDelivered = true;
                                await DeliveryPlusDB.SaveItemAsync(wt);
                            }
                            if (wt.IsDelivered)
                            {
                                iWtDeliv += 1;
                                ttlWtDelivered += wt.WeightShip;
                            }
                            iWtAvail += 1;
                        }
                        // A single weight record stands for the whole line. With one record and at
                        // least one unit delivered, the delivered count is taken from
                        // QtyDelivered, so quantity 4 of 4 with one record counts 4.
                        if ((iWtAvail == 1) && (itm.QtyShipped >= 1) && (itm.QtyDelivered >= 1))
                        {
                            iWtDeliv = itm.QtyDelivered;
                        }
                        // No weight records and everything delivered: the shipped weight becomes
                        // the delivered weight.
                        if ((iWtAvail == 0) && (itm.QtyShipped == itm.QtyDelivered))
                        {
                            iWtDeliv = itm.QtyDelivered;
                            ttlWtDelivered = itm.WeightShipped;
                            itm.WeightCount = itm.QtyDelivered;
                            itm.WeightDelivered = itm.WeightShipped;
                            itemModified = true;
                        }
                        else if ((iWtAvail == 0) && (itm.QtyDelivered > 0))
                        {
                            // No weight records and a partial count: a recorded delivered weight
                            // is kept; otherwise the weight is estimated as QtyDelivered times
                            // PriceFactor, so 3 delivered with factor 10 gives 30.
                            iWtDeliv = itm.QtyDelivered;
                            if (itm.WeightCount != iWtDeliv)
                            {
                                itm.WeightCount = iWtDeliv;
                                itemModified = true;
                            }
                            if (itm.WeightDelivered != 0)
                            {
                                ttlWtDelivered = itm.WeightDelivered;
                            }
                            else 
                            {
                                ttlWtDelivered = ((itm.QtyDelivered == itm.QtyShipped) ? itm.WeightShipped : (itm.QtyDelivered * itm.PriceFactor));
                            }
                        }
                        // A mismatch, such as 3 delivered with only 2 weights flagged, records the
                        // problem and selects that line for the driver.
                        if (iWtDeliv != itm.QtyDelivered)
                        {
                            problemDesc = "Delivered weights not selected." + Environment.NewLine + "Please select weights delivered";
                            newIndex = iCnt2;
                        }
                        else if (iWtDeliv == 0)
                        {
                            // Nothing delivered means zero delivered weight and a zero weight
                            // count.
                            itm.WeightDelivered = 0;
                            itm.WeightCount = 0;
                            itemModified = true;
                        }
                        // Final sync of the stored count and weight to the computed values.
                        if ((iWtDeliv != itm.WeightCount) || (ttlWtDelivered != itm.WeightDelivered))
                        {
                            itm.WeightCount = iWtDeliv;
                            itm.WeightDelivered = ttlWtDelivered;
                            itemModified = true;
                        }
                    }
                    if (itemModified)
                    {
                        // Only changed lines are saved. If the changed line is the selected one,
                        // the counter and the weight message are refreshed to match.
                        recordsUpdated += await itm.Saveitem();
                        if (iCnt2 == SelectedIndex)
                        {
                            CurrentItemQtyDelivered = itm.QtyDelivered;
                            BuildWeightMessage();
                        }
                    }
                    iCnt2 += 1;
                }
                // Pauses 100 ms after any save before alerting or navigating.
                if(recordsUpdated > 0)
                {
                    await System.Threading.Tasks.Task.Delay(100);
                }
                if (!String.IsNullOrEmpty(problemDesc))
                {
                    // On a problem, the offending line is selected, the alert is shown, and no
                    // completion screen opens in this pass.
                    SelectedIndex = newIndex;
                    await App.DisplayAlertAsync(String.Empty, problemDesc, "OK", "", "");
                }
                else
                {
                    CurrentScreen nextScreen = CurrentScreen.OutScreen;
                    while (!done)
                    {
                        switch (nextScreen)
                        {
                            case CurrentScreen.OutScreen:
                                /// Check for any 'Qty Out' lines
                                var cont = await DeliveryPlusDB.GetControl("RequireInvoiceScan");
                                bool includeInvoices = ((cont != null) && cont.bValue);

                                OutListViewModel.Parameters outParam = new OutListViewModel.Parameters() { Stop = Stop };
                                ConfirmInvoiceScanViewModel.Parameters confirmInvtRetVal = null;
                                ConfirmInvoiceScanViewModel.Parameters confirmInvParamters = new ConfirmInvoiceScanViewModel.Parameters() { Stop = Stop, IncludeInvoices = includeInvoices };
                                OutListViewModel.Parameters outListRetVal;
                                // The out list opens only when some line's rounded shipped
                                // quantity differs from its delivered quantity; otherwise the code
                                // behaves as if that screen returned "Next".
                                if (Lines.FindIndex(x => (x.QtyShipped != x.QtyDelivered)) >= 0)
                                {
                                    outListRetVal = await _navigationService.Navigate<OutListViewModel, OutListViewModel.Parameters, OutListViewModel.Parameters>(outParam);
                                }
                                else
                                {
                                    outListRetVal = new OutListViewModel.Parameters() { Result = "Next" };
                                }

                                /// Reload everything
                                foreach (var itm in Lines)
                                {
                                    // Every line is re-read after the out list so the totals and
                                    // messages use the stored records; a failed reload leaves that
                                    // item as it was.
                                    await itm.ReloadFromDatabase();
                                }
                                RebuildAreaTotals();
                                BuildWeightMessage();
                                /// Force UI Refresh if first element of Line Array is selected
                                if (SelectedIndex == 0)
                                {
                                    // Needed because the SelectedIndex setter ignores an unchanged
                                    // value.
                                    SelectedIndex = -1;
                                }
                                SelectedIndex = 0;

                                if ((outListRetVal != null) && (outListRetVal.Result.ToUpper() == "NEXT"))
                                {
                                    bool includeBarcodeData = false;
                                    // The confirmation screen opens when invoice scanning is
                                    // required or any location label is RequiredAtEnd; the
                                    // documents are reloaded after it closes.
                                    foreach (var ifItm in _locationLabels)
                                    {
                                        if (ifItm.RequiredAtEnd)
                                        {
                                            includeBarcodeData = true;
                                            break;
                                        }
                                    }

                                    if (includeInvoices || includeBarcodeData)
                                    {
                                        confirmInvtRetVal = await _navigationService.Navigate<ConfirmInvoiceScanViewModel, ConfirmInvoiceScanViewModel.Parameters, ConfirmInvoiceScanViewModel.Parameters>(confirmInvParamters);
                                        _documents = (await DeliveryPlusDB.GetDocumentsForStop(Stop)).ToList();

                                    }
                                    else
                                    {
                                        confirmInvtRetVal = new ConfirmInvoiceScanViewModel.Parameters() { Result = "NEXT" };
                                    }
                                   
                                }
                                // Any result other than "NEXT", including an out list that did not
                                // return "Next", ends the loop without completing, and the driver
                                // stays on this screen.
                                if ((confirmInvtRetVal == null) || (confirmInvtRetVal.Result.ToUpper() != "NEXT"))
                                {
                                    await System.Threading.Tasks.Task.Delay(100);
                                    done = true;
                                }
                                else
                                {
                                    // Adds up RecalculateDeliveredTotals over all documents into
                                    // Stop.InvoiceTotal. Documents other than type "C" are saved,
                                    // and the stop is saved only if its total changed.
                                    double tWeight = 0;
                                    foreach (var doc in _documents)
                                    {
                                        var wt = await doc.RecalculateDeliveredTotals();
                                        tWeight = tWeight + wt;
                                        if (doc.DocumentType != "C")
                                        {
                                            await DeliveryPlusDB.SaveItemAsync(doc);
                                        }
                                    }
                                    if (Stop.InvoiceTotal != tWeight)
                                    {
                                        Stop.InvoiceTotal = tWeight;
                                        await DeliveryPlusDB.SaveItemAsync(Stop);
                                    }
                                    nextScreen = CurrentScreen.PayStopScreen;
                                }
                                break;
                            // This state does nothing and passes straight to the signature screen.
                            case CurrentScreen.PayStopScreen:
                                nextScreen = CurrentScreen.SignatureScreen;
                                break;
                            case CurrentScreen.SignatureScreen:
                                // "NEXT" from the signature screen, in any case, moves to Done;
                                // any other result ends the loop without completing.
                                SignStopViewModel.Parameters signParamters = new SignStopViewModel.Parameters() { Stop = Stop };
                                var signRetVal = await _navigationService.Navigate<SignStopViewModel, SignStopViewModel.Parameters, SignStopViewModel.Parameters>(signParamters);
                                if ((signRetVal != null) && (signRetVal.Result.ToUpper() == "NEXT"))
                                {
                                    nextScreen = CurrentScreen.Done;
                                }
                                else
                                {
                                    done = true;
                                }
                                break;
                            default:
                                // Runs only for a stop not already completed. It writes an "Out"
                                // update for each real line (line number above 0, document id set)
                                // with a shortfall, so 5 shipped and 3 delivered gives "Order A100
                                // 2 1234/CS - <reason description>". The "End" update, the
                                // completed status and the end time are written every time.
                                if (Stop.CurrentStopStatus != StopStatus.DeliveryCompleted)
                                {
                                    /// Save any status updates
                                    foreach (var itm in Lines)
                                    {
                                        if ((itm.QtyShipped != itm.QtyDelivered) && (itm.LineNumber > 0) && !String.IsNullOrEmpty(itm.DocumentID))
                                        {
                                            var tmpReason = await DeliveryPlusDB.GetReason(itm.Reason);
                                            await DeliveryPlusDB.SaveItemAsync(new StopStatusUpdate()
                                            {
                                                Invoice = itm.DocumentID,
                                                LineNumber = itm.LineNumber,
                                                Company = Stop.Company,
                                                Route = Stop.Route,
                                                ShipDate = Stop.ShipDate,
                                                StopNumber = Stop.StopNumber,
                                                StatusUpdateType = "Out",
                                                StatusUpdateTime = DateTime.Now,
                                                StatusUpdateText = String.Format("Order {0} {1} {2} - {3}",
                                                                                    itm.DocumentID, itm.QtyShipped - itm.QtyDelivered, itm.ItemUnitName,
                                                                                    ((tmpReason != null) ? tmpReason.Description : String.Empty)),
                                                Notes = itm.CreditNote
                                            });
                                        }
                                    }
                                }
                                await DeliveryPlusDB.SaveItemAsync(new StopStatusUpdate()
                                {
                                    Invoice = string.Empty,
                                    LineNumber = 0,
                                    Company = Stop.Company,
                                    Route = Stop.Route,
                                    ShipDate = Stop.ShipDate,
                                    StopNumber = Stop.StopNumber,
                                    StatusUpdateType = "End",
                                    StatusUpdateTime = DateTime.Now,
                                    StatusUpdateText = String.Format("Delivery completed at {0}", DateTime.Now.ToString()),
                                    Notes = String.Empty
                                });
                                Stop.CurrentStopStatus = StopStatus.DeliveryCompleted;
                                Stop.DeliveryEndTime = DateTime.Now;
                                await DeliveryPlusDB.SaveItemAsync(Stop);

                                var stops = await DeliveryPlusDB.GetStopsForDelivery(Stop.Company, Stop.ShipDate, Stop.Route);
                                // The delivery is marked complete only when every stop for this
                                // company, date and route is completed and the delivery is
                                // InProcess or Downloaded; errors here are ignored.
                                if (stops.Where(x => x.CurrentStopStatus != StopStatus.DeliveryCompleted).Count() <= 0)
                                {
                                    /// If there are no incomplete stops, set the delivery status to complete
                                    try
                                    {
                                        var delivery = await DeliveryPlusDB.GetDelivery(Stop.Company, Stop.Route, Stop.ShipDate);
                                        if (delivery != null)
                                        {
                                            if (delivery.DeliveryStatus == DeliveryStatus.InProcess ||
                                                delivery.DeliveryStatus == DeliveryStatus.Downloaded)
                                            {
                                                delivery.DeliveryStatus = DeliveryStatus.DeliveryComplete;
                                                await DeliveryPlusDB.SaveItemAsync(delivery);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Send Route Data back 
                                App.RunCommandInBackground(String.Format("SendRteData NONE XX {0}",
                                                            DateTime.Today.ToString("MM/dd/yyyy", App.USCultureFormat)));


                                /// Send Any Unsent Credit Emails
                                var unsentEmails = Lines.Where(x => x.SendAdjustmentEmail).ToList();
                                /// It should not be possible for unsent Emails to exist when the delivery is completed,
                                /// however this code has been left in place in case the box version ahs that capability.
                                if ((unsentEmails != null) && (unsentEmails.Count > 0))
                                {
                                    // Each unsent email is handed to the device's email messenger.
                                    // The line is marked sent and saved straight away, and a
                                    // failure on one line skips only that line.
                                    await App.DisplayAlertAsync("Send Emails", String.Format("{0} unsent Adjustment/Out Emails will be sent now",
                                                                                                    unsentEmails.Count), "OK", "", "");
                                    foreach (var eInst in unsentEmails)
                                    {
                                        try
                                        {
                                            var dtl = await DeliveryPlusDB.GetDeliveryDocumentDetail(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, eInst.DocumentID, eInst.LineNumber);
                                            if (dtl != null)
                                            {
                                                // When BuildEmail returns null, nothing is sent and
                                                // the line stays unsent.
                                                var msg = await AdjustPriceViewModel.BuildEmail(dtl, Stop);
                                                if (msg != null)
                                                {
                                                    /// Send Message without checking after since delivery is complete
                                                    CrossMessaging.Current.EmailMessenger.SendEmail(msg);
                                                    dtl.IsAdjustmentEmailSent = true;
                                                    await DeliveryPlusDB.SaveItemAsync(dtl);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                done = true;
                                break;
                        }
                    }
                    // Only a pass that reached Done stops scan handling, pauses 100 ms, returns
                    // "Completed" and closes the screen.
                    if (nextScreen == CurrentScreen.Done)
                    {
                        StopBarcodeProcessing();
                        await System.Threading.Tasks.Task.Delay(100);
                        SetReturnValue("Completed");
                        await CallClose();
                    }
                }
                // Reached after both a problem alert and any screen outcome, so a new pass can
                // start.
                lock (completeDeliveryLockerObject)
                {
                    CompleteDeliveryRunning = false;
                }
            }
        }

        /// <summary>
        /// Adds the view's state, its in-memory lines and the lines as stored in the database. Scan
        /// events and label records for this stop are added only when no completion pass is
        /// running. Label records are filtered by company, route and stop but not by ship date. An
        /// exception outside the inner handlers returns whatever has been gathered so far.
        /// </summary>
        protected override async Task<string[]> GatherDiagnosticData()
        {
            var baseInfo = await base.GatherDiagnosticData();
            List<String> diagData = new List<String>(baseInfo);
            try
            {
                if (Stop != null)
                {
                    bool copyGathered = false;
                    diagData.Add("View Values");
                    diagData.Add(HeaderText);
                    diagData.Add(CustomerName);
                    diagData.Add(String.Empty);
                    diagData.Add(String.Format("Exclude Non-Stocked {0}", _excludeNonStocked.ToString()));
                    diagData.Add("Delivery Array");
                    diagData.Add("  1: " + Area1.Header + "\t" + Area1.QtyShipped + "\t" + Area1.QtyDelivered);
                    diagData.Add("  2: " + Area2.Header + "\t" + Area2.QtyShipped + "\t" + Area2.QtyDelivered);
                    diagData.Add("  3: " + Area3.Header + "\t" + Area3.QtyShipped + "\t" + Area3.QtyDelivered);
                    diagData.Add("  4: " + Area4.Header + "\t" + Area4.QtyShipped + "\t" + Area4.QtyDelivered);
                    diagData.Add("Ttl: " + AreaTtl.Header + "\t" + AreaTtl.QtyShipped + "\t" + AreaTtl.QtyDelivered);
                    diagData.Add("Lines:");
                    foreach (var itm in Lines)
                        diagData.Add("Ord: " + itm.DocumentID + " Ln: " + itm.LineNumber +
                                        " Itm: " + itm.ItemUnitName + " Stk: " + itm.IsStocked.ToString() +
                                        " Qty: " + itm.QtyDelivered + "/" + itm.QtyShipped +
                                        " WT: " + itm.WeightCount + " - " + itm.WeightDelivered.ToString() + "/" +
                                        itm.WeightShipped.ToString());
                    diagData.Add(String.Empty);
                    diagData.Add("Current Database Info");
                    IEnumerable<DeliveryDocument> tmpDoc = null;
                    try
                    {
                        tmpDoc = (await DeliveryPlusDB.GetDocumentsForStop(Stop)).ToList();
                        foreach (var doc in tmpDoc)
                        {
                            var docLines = await DeliveryPlusDB.GetDetailsForDocument(doc);
                            foreach (var line in docLines)
                                diagData.Add("Ord: " + line.DocumentID + " Ln: " + line.LineNumber +
                                        " Itm: " + line.Item + "/" + line.Unit + " Stk: " + line.IsStocked.ToString() +
                                        " Qty: " + line.QtyDelivered + "/" + line.QtyShipped + " WT: " +
                                        line.WeightCount + " - " + line.WeightDelivered + "/" + line.WeightShipped);
                        }
                    }
                    catch(Exception excp001)
                    {
                        diagData.Add("Exception reading line data : " + excp001.Message);
                    }
                    /// Skip Processing for Scan Data if process running
                    lock (completeDeliveryLockerObject)
                    {
                        // Scan data is skipped while NextScreen is running.
                        copyGathered = !CompleteDeliveryRunning;
                    }
                    // Also skipped when reading the stored lines failed and tmpDoc is still null.
                    if (copyGathered && (tmpDoc != null))
                    {
                        try
                        {
                            diagData.Add("SCAN DATA");
                            var scanData = await DeliveryPlusDB.GetScanEventsForStop(Stop);
                            foreach (var scanItem in scanData)
                            {
                                diagData.Add(scanItem.DocumentID + "\t" + scanItem.LineNumber + "\t" + scanItem.ScanData + "\t" + scanItem.ScanResult);
                            }
                            diagData.Add("Valid Barcodes");
                            var validBarcodes = await DeliveryPlusDB.GetAllBarcodes();
                            foreach (var bcDetail in validBarcodes)
                            {
                                if (bcDetail.Company == Stop.Company && bcDetail.Route == Stop.Route && bcDetail.StopNumber == Stop.StopNumber)
                                {
                                    diagData.Add(bcDetail.DocumentID + "\t" + bcDetail.LineNumber + "\t" + bcDetail.LabelID + "\t" + bcDetail.QtyDelivered + "/" + bcDetail.QtyPick + " Scn:" + bcDetail.QtyScan);
                                }
                            }
                        }
                        catch(Exception excp002)
                        {
                            diagData.Add("Exception reading scan data : " + excp002.Message);

                        }
                    }
                }
                else {
                    diagData.Add("INVALID STATE - NO STOP SET");
                }
            }
            catch
            {
            }
            return diagData.ToArray();
        }

    }
}
