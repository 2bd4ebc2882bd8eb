/*
 * Shows the stop's delivery lines that were not fully delivered, grouped by piece type, and lets
 * the driver resolve them before moving to the next screen. Prepare stores the stop, then
 * Initialize loads control flags, reason lists and piece type names from DeliveryPlusDB, and
 * BuildOutList reads the stop's documents and details to build Outs. Each OutListItem writes edits
 * straight through to its DeliveryDocumentDetail, and its PropertyChanged events lead back into
 * this view model, which saves the line and rechecks whether Next may be offered. The bulk
 * commands AssignTo and ForceDelivery change every unresolved line at once and rebuild the list
 * afterwards, and every completed barcode scan rebuilds it as well.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// A line counts as unresolved when it has no reason and its QtyDelivered differs from
    /// QtyShipped rounded up; for example QtyShipped 2.5 rounds to 3, so QtyDelivered 3 resolves it
    /// and QtyDelivered 2 does not.
    /// </summary>
    class OutListViewModel : BaseViewModel<OutListViewModel.Parameters, OutListViewModel.Parameters>
    {
        /// <summary>
        /// Reports true, so scanning is enabled while this view is shown.
        /// </summary>
        public override bool ViewSupportsScanner { get { return true; } }

        /// <summary>
        /// Set once in Prepare and passed back unchanged in the Parameters returned by Next.
        /// </summary>
        private Stop _stop;
        public Stop Stop
        {
            get { return _stop; }
            private set { SetProperty(ref _stop, value); }
        }

        /// <summary>
        /// Joins trimmed company and route with the stop number, for example "Delivery ABC-12-4";
        /// empty until Prepare has set the stop.
        /// </summary>
        public string HeaderText
        {
            get
            {
                if (Stop != null)
                {
                    return string.Format("Delivery {0}-{1}-{2}", Stop.Company.Trim(), Stop.Route.Trim(), Stop.StopNumber.ToString());
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The customer code is trimmed but the name is used as stored.
        /// </summary>
        public string CustomerName
        {
            get
            {
                if (Stop != null)
                {
                    return string.Format("{0} {1}", Stop.Customer.Trim(), Stop.Name);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by BuildOutList rather than edited in place, so SetProperty raises
        /// one change for the new list.
        /// </summary>
        private List<GroupedOutListItem> _outs;
        public List<GroupedOutListItem> Outs {
            get { return _outs; }
            set { SetProperty(ref _outs, value); }
        }

        /// <summary>
        /// Holds what the database returns plus, if none had an empty code, a blank placeholder
        /// appended by Initialize.
        /// </summary>
        private List<NoScanReason> _noScanReasons;
        public List<NoScanReason> NoScanReasons
        {
            get { return _noScanReasons; }
            private set
            {
                SetProperty(ref _noScanReasons, value);
            }
        }

        /// <summary>
        /// Credit reasons for non-pickup lines; Initialize makes sure one entry has an empty code
        /// and labels it as the prompt text.
        /// </summary>
        private List<Reason> _allReasons;
        public List<Reason> AllReasons
        {
            get { return _allReasons; }
            set
            {
                SetProperty(ref _allReasons, value);
            }
        }

        /// <summary>
        /// Reason choices given only to lines on documents of type "C"; the blank first entry means
        /// index 0 stands for no choice yet.
        /// </summary>
        private readonly List<Reason> _pickupReasons;

        /// <summary>
        /// True only when CheckForUnresolvedOuts finds no unresolved line; BuildOutList also uses
        /// it to decide whether to close on its own.
        /// </summary>
        private bool _isNextButtonAvailable;
        public bool IsNextButtonAvailable
        {
            get { return _isNextButtonAvailable; }
            private set
            {
                SetProperty(ref _isNextButtonAvailable, value);
            }
        }

        /// <summary>
        /// Taken from the "AllowDeliverAllButton" control in Initialize; ForceDelivery does nothing
        /// while it is false.
        /// </summary>
        private bool _isForceDeliveryAvailable;
        public bool IsForceDeliveryAvailable
        {
            get { return _isForceDeliveryAvailable; }
            private set
            {
                SetProperty(ref _isForceDeliveryAvailable, value);
            }
        }

        /// <summary>
        /// Starts true and is replaced from the "AllowCreditAllButton" control in Initialize;
        /// AssignTo does nothing while it is false.
        /// </summary>
        private bool _isAssignToAvailable = true;
        public bool IsAssignToAvailable
        {
            get { return _isAssignToAvailable; }
            private set
            {
                SetProperty(ref _isAssignToAvailable, value);
            }
        }


        /// <summary>
        /// Both bulk commands are created on first read and then reused.
        /// </summary>
        private MvxCommand _forceDeliveryCommand;
        private MvxCommand _assignToCommand;

        /// <summary>
        /// Slot i holds the description for ship type area i + 1, filled by Initialize; an empty
        /// slot makes PiecetypeLongName fall back to its built-in name.
        /// </summary>
        private readonly string[] _pieceTypeNames = new string[4];

        /// <summary>
        /// Starts at -1, which makes CurrentNoScanReason null until a choice is made.
        /// </summary>
        private int _selectedNoScanReasonIndex = -1;
        public int SelectedNoScanReasonIndex
        {
            get { return _selectedNoScanReasonIndex; }
            set
            {
                if (_selectedNoScanReasonIndex != value)
                {
                    _selectedNoScanReasonIndex = value;
                    // Also raises CurrentNoScanReason because that value is derived from this
                    // index.
                    RaisePropertyChanged<int>(() => SelectedNoScanReasonIndex);
                    RaisePropertyChanged<NoScanReason>(() => CurrentNoScanReason);
                }
            }
        }
        /// <summary>
        /// Initialize moves this to the blank entry of AllReasons; -1 makes CurrentAssignToReason
        /// null.
        /// </summary>
        private int _selectedAssignToReasonIndex = -1;
        public int SelectedAssignToReasonIndex
        {
            get { return _selectedAssignToReasonIndex; }
            set
            {
                if (_selectedAssignToReasonIndex != value)
                {
                    _selectedAssignToReasonIndex = value;
                    RaisePropertyChanged<int>(() => SelectedAssignToReasonIndex);
                    RaisePropertyChanged<Reason>(() => CurrentAssignToReason);
                }
            }
        }

        /// <summary>
        /// Currently-selected NoScanReason or null
        /// </summary>
        public NoScanReason CurrentNoScanReason
        {
            get
            {
                // Any index outside the list, including the starting -1, gives null instead of
                // throwing.
                if (SelectedNoScanReasonIndex < 0 || SelectedNoScanReasonIndex >= NoScanReasons.Count)
                {
                    return null;
                }
                else
                {
                    return NoScanReasons[SelectedNoScanReasonIndex];
                }
            }
        }

        /// <summary>
        /// Currently-selected Reason or null
        /// </summary>
        public Reason CurrentAssignToReason
        {
            get
            {
                // Same bounds check as CurrentNoScanReason, against AllReasons.
                if (SelectedAssignToReasonIndex < 0 || SelectedAssignToReasonIndex >= AllReasons.Count)
                {
                    return null;
                }
                else
                {
                    return AllReasons[SelectedAssignToReasonIndex];
                }
            }
        }




        /// <summary>
        /// Lists start empty so that bindings and CheckForUnresolvedOuts can read them before
        /// Initialize finishes.
        /// </summary>
        public OutListViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // For pickup lines the only choices are picked up or not; Itm_PropertyChanged turns
            // those two codes into a delivered quantity.
            _pickupReasons = new List<Reason>{
                    new Reason() { ReasonCode = string.Empty, Description = string.Empty },
                    new Reason() { ReasonCode = "PICKED-UP", Description = "Picked Up" },
                    new Reason() { ReasonCode = "NOT-PICKED-UP", Description = "Not Picked Up" }
                };

            _allReasons = new List<Reason>();
            _noScanReasons = new List<NoScanReason>();
            _outs = new List<GroupedOutListItem>();

            // Every completed scan rebuilds the list, because scanning can change delivered
            // quantities, until the view is destroyed.
            App.BarcodeScanCompleted += App_OnBarcodeScanCompleted;
        }

        /// <summary>
        /// Unsubscribes only when the view is really finishing, so a view that is merely recreated
        /// keeps receiving scan events.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
                App.BarcodeScanCompleted -= App_OnBarcodeScanCompleted;
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Also unsubscribes when the object is finalized, covering a view that was never finished
        /// through ViewDestroy.
        /// </summary>
        ~OutListViewModel()
        {
            App.BarcodeScanCompleted -= App_OnBarcodeScanCompleted;
        }

        /// <summary>
        /// Rebuilding after a scan picks up the new delivered quantities and re-evaluates whether
        /// Next may be offered.
        /// </summary>
        private async Task App_OnBarcodeScanCompleted()
        {
            await BuildOutList();
        }

        /// <summary>
        /// Expects a non-null code; matching ignores case, so "f" and "F" both give the area 3 name
        /// or "Freezer", and any other code gives "Unknown".
        /// </summary>
        public string PiecetypeLongName(string PieceType)
        {
            string retVal;

            // Codes map to slots D to 0, C to 1, F to 2 and O to 3, which are areas 1 to 4 as
            // loaded in Initialize.
            switch (PieceType.ToUpper())
            {
                case "F":
                    retVal = string.IsNullOrEmpty(_pieceTypeNames[2]) ? "Freezer" : _pieceTypeNames[2];
                    break;
                case "C":
                    retVal = string.IsNullOrEmpty(_pieceTypeNames[1]) ? "Cooler" : _pieceTypeNames[1];
                    break;
                case "D":
                    retVal = string.IsNullOrEmpty(_pieceTypeNames[0]) ? "Dry" : _pieceTypeNames[0];
                    break;
                case "O":
                    retVal = string.IsNullOrEmpty(_pieceTypeNames[3]) ? "Other" : _pieceTypeNames[3];
                    break;
                default:
                    retVal = "Unknown";
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Runs before Initialize, so BuildOutList already has the stop when Initialize calls it.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            Stop = parameter.Stop;
        }

        /// <summary>
        /// Loads settings and lookup lists, then builds the list; a failure in any loading step
        /// skips the rest of that block but the list is still built.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                // A missing control row leaves the bulk button enabled; only a stored false value
                // disables it.
                Control FDControl = await DeliveryPlusDB.GetControl("AllowDeliverAllButton");
                IsForceDeliveryAvailable = (FDControl == null ? true : FDControl.bValue);

                Control CRControl = await DeliveryPlusDB.GetControl("AllowCreditAllButton");
                IsAssignToAvailable = (CRControl == null ? true : CRControl.bValue);

                // get the list of reasons.  Get the first one for checking
                AllReasons = (await DeliveryPlusDB.GetAllReasons()).ToList();
                NoScanReasons = (await DeliveryPlusDB.GetAllNoScanReasons()).ToList();


                // Either reuses an empty-code reason from the database or appends a new one, so
                // the credit picker always has an entry meaning no selection.
                Reason BlankReason = AllReasons.Find(x => { return x.ReasonCode == string.Empty; });

                if (BlankReason == null)
                {
                    BlankReason = new Reason();
                    AllReasons.Add(BlankReason);
                }

                // The description is overwritten even on a database row, so the picker always
                // shows this prompt for the blank entry.
                BlankReason.Description = "Select a credit reason.";

                // Starting on the blank entry means AssignTo refuses to run until the user picks a
                // real reason.
                SelectedAssignToReasonIndex = AllReasons.FindIndex(x => { return x.ReasonCode == string.Empty; });

                // Appends a blank only when none exists, which ForceDelivery relies on when it
                // treats a count above one as having real choices.
                if (NoScanReasons.FindIndex(x => { return x.NoScanReasonCode == string.Empty; }) < 0)
                {
                    NoScanReasons.Add(new NoScanReason() { NoScanReasonCode = string.Empty });
                }

                // Areas are numbered 1 to 4 while the array is zero based, so area iPos + 1 fills
                // slot iPos; areas with no ship type keep the fallback name.
                for (int iPos = 0; iPos < 4; iPos++)
                {
                    ShipType iType = await DeliveryPlusDB.GetShipTypeForArea(iPos + 1);
                    if (iType != null) _pieceTypeNames[iPos] = iType.Description;
                }
            }
            catch
            {

            }


            // get the open lines assigned to stop and seperate into tables
            await BuildOutList();
        }

        /// <summary>
        /// Binds to the assign button and runs AssignTo, which checks IsAssignToAvailable itself.
        /// </summary>
        public ICommand AssignToCommand
        {
            get
            {
                _assignToCommand = _assignToCommand ?? new MvxCommand(async () =>
                {
                    await AssignTo();
                });
                return _assignToCommand;
            }
        }

        /// <summary>
        /// Gives every unresolved line the chosen credit reason, saves it, then rebuilds so that
        /// those lines no longer block Next.
        /// </summary>
        private async Task AssignTo()
        {
            if (IsAssignToAvailable)
            {
                // A null selection and the blank placeholder are both rejected, so the user must
                // pick a real code.
                if (CurrentAssignToReason == null || string.IsNullOrEmpty(CurrentAssignToReason.ReasonCode))
                {
                    await App.DisplayAlertAsync("Select Reason", "You must select a reason to assign.", "OK");
                }
                else
                {
                    // Counts lines updated so the message reports them; nothing is shown when zero
                    // lines qualified.
                    int itemsChanged = 0;

                    foreach (GroupedOutListItem grp in this.Outs)
                    {
                        foreach (OutListItem outItem in grp)
                        {
                            // Lines that already have a reason or are fully delivered are left as
                            // they are.
                            if (string.IsNullOrEmpty(outItem.Reason) && outItem.QtyDelivered != (int)System.Math.Ceiling(outItem.QtyShipped))
                            {
                                // Setting Reason raises PropertyChanged, so Itm_PropertyChanged
                                // also saves the line and rechecks Next before the explicit save
                                // below.
                                outItem.Reason = CurrentAssignToReason.ReasonCode;
                                await outItem.SaveItem();
                                itemsChanged++;
                            }
                        }
                    }

                    // Rebuilt without CloseIfNoData, so the screen stays open after assigning and
                    // the user moves on with Next.
                    await BuildOutList();

                    if (itemsChanged > 0)
                    {
                        await App.DisplayAlertAsync("Records Updated", string.Format("{0} records updated.", itemsChanged), "OK");
                    }
                }

            }
        }

        public ICommand ForceDeliveryCommand
        {
            get
            {
                _forceDeliveryCommand = _forceDeliveryCommand ?? new MvxCommand(async () =>
                {
                    await ForceDelivery();
                });
                return _forceDeliveryCommand;
            }
        }

        /// <summary>
        /// A new command is created on every read, unlike the two bulk commands.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await Next();
                });
            }
        }

        /// <summary>
        /// Returns the stop with Result "Next" to the caller and closes this view; it is also
        /// reached automatically from BuildOutList.
        /// </summary>
        private async Task Next()
        {
            Parameters results = new Parameters()
            {
                Stop = this.Stop,
                Result = "Next"
            };
            SetReturnValue(results);

            await CallClose();
        }

        /// <summary>
        /// Marks every unresolved line as fully delivered after the user confirms, also flags its
        /// weight records delivered, and then rebuilds with auto-close enabled.
        /// </summary>
        private async Task ForceDelivery()
        {
            if (IsForceDeliveryAvailable)
            {
                // First pass only counts, so the confirmation can show how many lines will change
                // before anything is written.
                int itemsToForce = 0;

                foreach (GroupedOutListItem grp in this.Outs)
                {
                    foreach (OutListItem outItem in grp)
                    {
                        if (string.IsNullOrEmpty(outItem.Reason) && outItem.QtyDelivered != (int)System.Math.Ceiling(outItem.QtyShipped))
                        {
                            itemsToForce++;
                        }
                    }
                }

                // With no unresolved lines nothing happens, not even a rebuild.
                if (itemsToForce > 0)
                {
                    // if we have at least one No-Scan reason, they need to select one
                    if (NoScanReasons.Count > 1 && (CurrentNoScanReason == null || string.IsNullOrEmpty(CurrentNoScanReason.NoScanReasonCode)))
                    {
                        await App.DisplayAlertAsync("Select Reason", "You must select a No-Scan reason to force delivery.", "OK");
                    }
                    else
                    {
                        // Only the OK button result continues; any other answer leaves the lines
                        // untouched.
                        var result = await App.DisplayAlertAsync("Force Delivery", string.Format("Force Delivery of {0} lines", itemsToForce), "Yes", "No");
                        if (result == DialogButton.OKButton)
                        {
                            int recordsChanged = 0;

                            foreach (GroupedOutListItem grp in this.Outs)
                            {
                                foreach (OutListItem outItem in grp)
                                {
                                    // Same unresolved test as the counting pass, run again because
                                    // the list is walked a second time.
                                    if (string.IsNullOrEmpty(outItem.Reason) && outItem.QtyDelivered != (int)System.Math.Ceiling(outItem.QtyShipped))
                                    {
                                        // Pickup documents are marked picked up, while other lines
                                        // get the chosen no-scan code, or an empty code when there
                                        // is no selection.
                                        if (outItem.DocumentType.ToUpper() == "C")
                                        {
                                            outItem.Reason = "PICKED-UP";
                                        }
                                        else
                                        {
                                            outItem.NoScanReason = CurrentNoScanReason == null ? string.Empty : CurrentNoScanReason.NoScanReasonCode;
                                        }

                                        // Example: QtyShipped 4.2 sets QtyDelivered to 5, the same
                                        // rounded-up value that the unresolved test compares
                                        // against.
                                        outItem.QtyDelivered = (int)System.Math.Ceiling(outItem.QtyShipped);
                                        recordsChanged++;

                                        // A failure while reading or saving weights is swallowed
                                        // so that the line itself is still updated and saved
                                        // below.
                                        try
                                        {
                                            var weights = await outItem.GetWeights();
                                            if (weights != null)
                                            {
                                                // Each weight record newly set to delivered adds to
                                                // the count, so two lines with three pending weights
                                                // on one report 5 records.
                                                foreach (Weight weightItem in weights)
                                                {
                                                    if (!weightItem.IsDelivered)
                                                    {
                                                        weightItem.IsDelivered = true;
                                                        recordsChanged++;
                                                        await DeliveryPlusDB.SaveItemAsync(weightItem);
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        // The weight count follows the delivered quantity and the
                                        // delivered weight copies the shipped weight.
                                        outItem.WeightCount = outItem.QtyDelivered;
                                        outItem.WeightDelivered = outItem.WeightShipped;
                                        await outItem.SaveItem();
                                    }
                                }
                            }
                            // The count can be zero only if no line qualified between the two
                            // passes.
                            if (recordsChanged > 0)
                            {
                                await App.DisplayAlertAsync("Records Updated", string.Format("{0} records updated.", recordsChanged), "OK");
                            }
                        }
                    }
                    // Runs whether or not the user confirmed; the view closes on its own only when
                    // the rebuilt list has no unresolved line.
                    await BuildOutList(true);
                }
            }
        }

        /// <summary>
        /// Reads every document and detail of the stop, defaults ordinary lines to full delivery,
        /// and puts only lines still short of the rounded shipped quantity into piece-type groups;
        /// with no stop the list is empty.
        /// </summary>
        private async Task BuildOutList(bool CloseIfNoData = false)
        {
            List<GroupedOutListItem> groupedLog = new List<GroupedOutListItem>();

            if (Stop != null)
            {
                var Documents = await DeliveryPlusDB.GetDocumentsForStop(Stop);

                foreach (DeliveryDocument doc in Documents)
                {
                    foreach (DeliveryDocumentDetail dtl in await DeliveryPlusDB.GetDetailsForDocument(doc))
                    {
                        // Stocked lines and pickup lines are not changed here, so they stay in the
                        // list until they are handled.
                        if (!dtl.IsStocked && doc.DocumentType.ToUpper() != "C"
                            && dtl.QtyDelivered != (int)System.Math.Ceiling(dtl.QtyShipped))
                        {   // if it is not flagged as stocked and not a credit, we will set the default to deliver the order.
                            // assume order deliver all
                            dtl.QtyDelivered = (int)System.Math.Ceiling(dtl.QtyShipped);
                            // Saving here makes the default permanent, so later rebuilds find
                            // these lines already fully delivered.
                            await DeliveryPlusDB.SaveItemAsync(dtl);
                        }

                        // pickups and orders under full count against the out/credit list
                        if ((int)System.Math.Ceiling(dtl.QtyShipped) != dtl.QtyDelivered)
                        {
                            // Pickup documents use the fixed picked-up choices and other lines the
                            // credit reasons; each item's changes reach Itm_PropertyChanged
                            // through this subscription.
                            OutListItem itm = new OutListItem(dtl, doc.DocumentType, doc.DocumentType.ToUpper() == "C" ? _pickupReasons : AllReasons);
                            itm.PropertyChanged += Itm_PropertyChanged;

                            // Groups are matched on the exact piece type string and appear in the
                            // order their first line was read.
                            var grp = groupedLog.FirstOrDefault(g => g.ShortName == dtl.PieceType);

                            if (grp == null)
                            {
                                grp = new GroupedOutListItem() { LongName = PiecetypeLongName(dtl.PieceType), ShortName = dtl.PieceType };
                                grp.Add(itm);
                                groupedLog.Add(grp);
                            }
                            else
                            {
                                grp.Add(itm);
                            }
                        }
                    }
                }
            }

            // Set before the check below because CheckForUnresolvedOuts reads Outs.
            this.Outs = groupedLog;

            CheckForUnresolvedOuts();

            // Only callers passing true, which is ForceDelivery, can close the view from here.
            if (CloseIfNoData && IsNextButtonAvailable)
            {
                await App.DisplayAlertAsync(string.Empty, "No unhandled delivery exceptions.  Auto switching to next screen", "OK");
                await Next();
            }

            return;
        }

        /// <summary>
        /// Handles every property change of a list item: rechecks whether Next is allowed, applies
        /// the pickup rule and saves the line.
        /// </summary>
        private void Itm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckForUnresolvedOuts();

            // save the item
            if (sender is OutListItem sItem)
            {
                // pickups
                if (sItem.DocumentType.ToUpper() == "C")
                {
                    // Setting QtyDelivered here raises another change that re-enters this handler;
                    // the second pass sets the same value, the setter ignores it, and the loop
                    // ends.
                    if (sItem.Reason?.ToUpper() == "PICKED-UP")
                    {
                        // if picked up, credit all and a note if needed
                        sItem.QtyDelivered = (int)System.Math.Ceiling(sItem.QtyShipped);
                    }
                    else if (sItem.Reason?.ToUpper() == "NOT-PICKED-UP")
                    {
                        // if it item not picked up, credit nothing.
                        sItem.QtyDelivered = 0;
                    }
                    // otherwise, they just selected a note so we don't have to do anything.
                }

                // The save is started without waiting, so this handler returns before the write
                // finishes.
                sItem.SaveItem();
            }
        }

        /// <summary>
        /// Sets IsNextButtonAvailable to true only when every listed line has a reason or is fully
        /// delivered; an empty list also gives true.
        /// </summary>
        private void CheckForUnresolvedOuts()
        {
            // go thru the groups and determine if any of the lines haven't been done (warning)
            bool anyOuts = true;

            // Stops at the first group containing an unresolved line, since one is enough to keep
            // Next off.
            foreach (GroupedOutListItem grp in Outs)
            {
                if (grp.FindIndex(x =>
                {
                    return string.IsNullOrEmpty(x.Reason) && x.QtyDelivered != (int)System.Math.Ceiling(x.QtyShipped);
                }) >= 0)
                {
                    anyOuts = false;
                    break;
                }
            }

            IsNextButtonAvailable = anyOuts;
        }

        // list that resolves to the LongName
        public class GroupedOutListItem : List<OutListItem>
        {
            /// <summary>
            /// The copying constructor fills a group from existing items; BuildOutList uses the
            /// empty one and adds items one at a time.
            /// </summary>
            public GroupedOutListItem(IEnumerable<OutListItem> collection) : base(collection) { }
            public GroupedOutListItem() : base() { }

            public string LongName { get; set; }
            public string ShortName { get; set; }
        }

        /// <summary>
        /// Wraps one DeliveryDocumentDetail for display and editing; setters write to the detail
        /// and raise PropertyChanged, and SaveItem writes it to the database. With a null detail
        /// every getter returns an empty or zero value and the setters do nothing.
        /// </summary>
        public class OutListItem : INotifyPropertyChanged
        {
            private readonly DeliveryDocumentDetail _detailItem;
            private readonly List<Reason> _validReasons;
            private readonly string _documentType;
            private int _selectedReasonIndex;

            /// <summary>
            /// Keeps the picker index and the Reason code in step in both directions.
            /// </summary>
            public int SelectedReasonIndex
            {
                get { return _selectedReasonIndex; }
                set {
                    if (_selectedReasonIndex != value)
                    {
                        _selectedReasonIndex = value;
                        // An index out of range is stored but leaves Reason unchanged; a valid one
                        // sets Reason, whose setter recomputes the index from the code.
                        if (_selectedReasonIndex >= 0 && _selectedReasonIndex < ValidReasons.Count)
                        {
                            this.Reason = ValidReasons[value].ReasonCode;
                        }
                        OnPropertyChanged("SelectedReasonIndex");
                    }
                }
            }

            public List<Reason> ValidReasons
            {
                get { return _validReasons; }
            }

            
            /// <summary>
            /// The reason list is shared with the view model, not copied, so the blank description
            /// that Initialize sets shows in every line.
            /// </summary>
            public OutListItem(DeliveryDocumentDetail LineItem, string DocumentType, List<Reason> ValidReasons)
            {
                _detailItem = LineItem;
                _validReasons = ValidReasons;
                _documentType = DocumentType;

                // existing reason?
                if (_detailItem != null)
                {
                    // Gives -1 when the stored reason matches no code, which includes a null
                    // reason since it never equals an empty code.
                    _selectedReasonIndex = ValidReasons.FindIndex(x => { return x.ReasonCode == _detailItem.Reason; });
                }
            }

            public string ItemDescription
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return string.Format("{0}/{1}", _detailItem.Item, _detailItem.Unit) +
                            System.Environment.NewLine +
                            _detailItem.Description;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            /// <summary>
            /// Returns the detail's reason as stored, which may be null; the unresolved test treats
            /// null and empty alike.
            /// </summary>
            public string Reason
            {
                get {
                    if (_detailItem != null)
                    {
                        return _detailItem.Reason;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                // A change updates the stored reason and moves the selected index to the first
                // choice with that code, or -1 when none has it.
                set {
                    if (_detailItem != null && _detailItem.Reason != value)
                    {
                        _detailItem.Reason = value;
                        _selectedReasonIndex = _validReasons.FindIndex(x => { return x.ReasonCode == value; });
                        OnPropertyChanged("Reason");
                        OnPropertyChanged("SelectedReasonIndex");
                    }
                }
            }

            public string CreditNote
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.CreditNote;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                set
                {
                    if (_detailItem != null && _detailItem.CreditNote != value)
                    {
                        _detailItem.CreditNote = value;
                        OnPropertyChanged("CreditNote");
                    }
                }
            }

            /// <summary>
            /// Changes raise QtyOut too, since QtyOut reads the detail's remaining quantity.
            /// </summary>
            public int QtyDelivered
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.QtyDelivered;
                    }
                    else
                    {
                        return 0;
                    }
                }
                set
                {
                    if (_detailItem != null && _detailItem.QtyDelivered != value)
                    {
                        _detailItem.QtyDelivered = value;
                        OnPropertyChanged("QtyDelivered");
                        OnPropertyChanged("QtyOut");
                    }
                }
            }

            /// <summary>
            /// Read only; its value comes from QtyRemaining on the detail.
            /// </summary>
            public int QtyOut
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.QtyRemaining;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Holds the no-scan code that ForceDelivery sets for non-pickup lines.
            /// </summary>
            public string NoScanReason
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.NoScanReason;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                set
                {
                    if (_detailItem != null && _detailItem.NoScanReason != value)
                    {
                        _detailItem.NoScanReason = value;
                        OnPropertyChanged("NoScanReason");
                    }
                }
            }


            /// <summary>
            /// ForceDelivery copies WeightShipped into this when it forces a line.
            /// </summary>
            public double WeightDelivered
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.WeightDelivered;
                    }
                    else
                    {
                        return 0;
                    }
                }
                set
                {
                    if (_detailItem != null && _detailItem.WeightDelivered != value)
                    {
                        _detailItem.WeightDelivered = value;
                        OnPropertyChanged("WeightDelivered");
                    }
                }
            }

            public int WeightCount
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.WeightCount;
                    }
                    else
                    {
                        return 0;
                    }
                }
                set
                {
                    if (_detailItem != null && _detailItem.WeightCount != value)
                    {
                        _detailItem.WeightCount = value;
                        OnPropertyChanged("WeightCount");
                    }
                }
            }

            public double QtyShipped
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.QtyShipped;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public double WeightShipped
            {
                get
                {
                    if (_detailItem != null)
                    {
                        return _detailItem.WeightShipped;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public string DocumentType
            {
                get
                {
                    return _documentType;
                }
            }

            /// <summary>
            /// Saves only the detail; weight records are saved separately by ForceDelivery.
            /// </summary>
            public async Task SaveItem()
            {
                if (_detailItem != null)
                {
                    await DeliveryPlusDB.SaveItemAsync(_detailItem);
                }
            }

            /// <summary>
            /// Returns null when there is no detail, which ForceDelivery checks before looping.
            /// </summary>
            public async Task<IEnumerable<Weight>> GetWeights()
            {
                return (_detailItem == null ? null : await DeliveryPlusDB.GetWeightsForDocumentDetails(_detailItem));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Takes the property name as a string, so a renamed property needs its text changed
            /// here as well.
            /// </summary>
            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }
        }

        /// <summary>
        /// Carries the stop into Prepare and the same stop with a Result back to the caller, which
        /// Next sets to "Next".
        /// </summary>
        public class Parameters : BaseViewParameters
        {
            public Stop Stop { get; set; }
            public string Result { get; set; }
        }

    }
}
