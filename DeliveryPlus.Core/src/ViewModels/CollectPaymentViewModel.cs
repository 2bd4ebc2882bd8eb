/*
 * Screen where the driver records the cash and up to two checks collected at a stop and marks
 * which invoices they pay. Prepare requires a Stop, and assigning it copies any payment already
 * posted on that stop into the editable fields. Initialize loads the stop's documents, wraps each
 * one in a list item, and, if no payment is posted yet, preselects the COD invoices and puts their
 * total into check 1. Each item's IsPaid changes raise an event that recomputes the selected total
 * and count. VerifyAndSave validates the amounts, asks for confirmation when totals differ or a
 * payment already exists, writes the result to the stop and its documents, and closes with an
 * "Updated" result.
 */
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// The same Parameters type is both the input, which carries the Stop, and the result, which
    /// carries the Stop and "Updated".
    /// </summary>
    public class CollectPaymentViewModel : BaseViewModel<CollectPaymentViewModel.Parameters, CollectPaymentViewModel.Parameters>
    {
        private Stop _stop;
        private double _payCashAmount;
        private double _payCheck1Amount;
        private double _payCheck2Amount;
        private string _check1ID = String.Empty;
        private string _check2ID = String.Empty;
        private MvxObservableCollection<CollectPaymentListItem> _invoices;
        private double _ttlInvPaid;
        private int _numInvPaid;
        /// <summary>
        /// Set by any change to a payment amount or check number, or by an invoice's paid toggle;
        /// only Initialize clears it, and only for a stop whose payment is already posted.
        /// </summary>
        private bool _dataModified;

        private MvxCommand _verifyAndSaveCommand;
        public override string ViewName => "Collection Screen";
        public override bool ViewSupportsDiagnostics => true;

        public Stop Stop
        {
            get => _stop;
            set
            {
                // Reference comparison, so assigning the same Stop again raises nothing and does
                // not recopy the payment fields.
                if (_stop != value)
                {
                    _stop = value;
                    RaisePropertyChanged(() => Stop);
                    RaisePropertyChanged(() => HeaderText);
                    RaisePropertyChanged(() => CustomerName);
                    RaisePropertyChanged(() => Instructions);
                    RaisePropertyChanged(() => IsInstructionAvail);

                    // Goes through the setters, so computed totals are notified, and DataModified
                    // becomes true whenever a copied value differs from the field's starting
                    // value; for example a stop with PayCashAmt 12.5 against the initial 0.
                    PayCashAmount = Stop.PayCashAmt;
                    PayCheck1Amount = Stop.PayCheck1Amt;
                    PayCheck2Amount = Stop.PayCheck2Amt;

                    Check1ID = Stop.Check1ID;
                    Check2ID = Stop.Check2ID;
                }
            }
        }

        public string HeaderText
        {
            get
            {
                if (Stop != null)
                {
                    // For example Company "A ", Route "12 " and StopNumber 3 give "Delivery
                    // A-12-3".
                    return $"Delivery {Stop.Company.Trim()}-{Stop.Route.Trim()}-{Stop.StopNumber.ToString()}";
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
                    return $"{Stop.Customer.Trim()} {Stop.Name}";
                }
                return string.Empty;
            }
        }

        public string Instructions
        {
            get
            {
                if (Stop != null)
                {
                    return Stop.Instructions;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Derived from Instructions, so the Stop setter raises it along with Instructions.
        /// </summary>
        public bool IsInstructionAvail => !string.IsNullOrEmpty(Instructions);

        public double PayCashAmount
        {
            get => _payCashAmount;
            set
            {
                // Exact double comparison; TtlPayment and PaymentInfo are computed from this
                // value, so they are notified here as well.
                if (_payCashAmount != value)
                {
                    _payCashAmount = value;
                    RaisePropertyChanged(() => PayCashAmount);
                    RaisePropertyChanged(() => TtlPayment);
                    RaisePropertyChanged(() => PaymentInfo);
                    DataModified = true;
                }
            }
        }

        public double PayCheck1Amount
        {
            get => _payCheck1Amount;
            set
            {
                if (_payCheck1Amount != value)
                {
                    _payCheck1Amount = value;
                    RaisePropertyChanged(() => PayCheck1Amount);
                    RaisePropertyChanged(() => TtlPayment);
                    RaisePropertyChanged(() => PaymentInfo);
                    DataModified = true;
                }
            }
        }

        public double PayCheck2Amount
        {
            get => _payCheck2Amount;
            set
            {
                if (_payCheck2Amount != value)
                {
                    _payCheck2Amount = value;
                    RaisePropertyChanged(() => PayCheck2Amount);
                    RaisePropertyChanged(() => TtlPayment);
                    RaisePropertyChanged(() => PaymentInfo);
                    DataModified = true;
                }
            }
        }

        public string Check1ID
        {
            get => _check1ID;
            set
            {
                if (_check1ID != value)
                {
                    _check1ID = value;
                    RaisePropertyChanged(() => Check1ID);
                    DataModified = true;
                }
            }
        }

        public string Check2ID
        {
            get => _check2ID;
            set
            {
                if (_check2ID != value)
                {
                    _check2ID = value;
                    RaisePropertyChanged(() => Check2ID);
                    DataModified = true;
                }
            }
        }

        /// <summary>
        /// No backing field; for example 10 cash plus 25.5 on check 1 plus 0 on check 2 gives 35.5.
        /// </summary>
        public double TtlPayment => (PayCashAmount + PayCheck1Amount + PayCheck2Amount);

        public MvxObservableCollection<CollectPaymentListItem> Invoices
        {
            get => _invoices;
            // Private setter: only Initialize replaces the collection.
            private set => SetProperty(ref _invoices, value);
        }

        /// <summary>
        /// Normally written by CalculateTotalSelectedPayment; PaymentInfo shows it, so it is
        /// notified too.
        /// </summary>
        public double TtlInvPaid
        {
            get => _ttlInvPaid;
            set
            {
                if (_ttlInvPaid != value)
                {
                    _ttlInvPaid = value;
                    RaisePropertyChanged(() => TtlInvPaid);
                    RaisePropertyChanged(() => PaymentInfo);
                }
            }
        }

        public int NumInvPaid
        {
            get => _numInvPaid;
            set => SetProperty(ref _numInvPaid, value);
        }

        public string PaymentInfo
        {
            get
            {
                // "C" formats with the current culture; with 35.5 collected and 40 selected in
                // en-US this gives "$35.50 collected." and "$40.00 selected." on two lines, which
                // GatherDiagnosticData splits back apart.
                return $"{TtlPayment.ToString("C")} collected.{Environment.NewLine}{TtlInvPaid.ToString("C")} selected.";
            }
        }

        public bool DataModified
        {
            get => _dataModified;
            private set => SetProperty(ref _dataModified, value);
        }

        public ICommand VerifyAndSaveCommand
        {
            get
            {
                // Created on first read and reused after that.
                _verifyAndSaveCommand = _verifyAndSaveCommand ?? new MvxCommand(() => VerifyAndSave());
                return _verifyAndSaveCommand;
            }
        }

        public CollectPaymentViewModel(IMvxNavigationService navigationService) : base(navigationService) { }

        public class Parameters : BaseViewParameters
        {
            public Stop Stop { get; set; }
            public string Result { get; set; }
        }

        public override void Prepare(Parameters parameter)
        {
            // A null Stop is rejected here because the header, Initialize and saving all
            // dereference it; a null parameter object would also throw when it is read.
            if (parameter.Stop == null)
            {
                throw new NullReferenceException("Input parameter Stop cannot be Null.");
            }
            Stop = parameter.Stop;
        }

        public override async Task Initialize()
        {
            // Running total of the recalculated amounts of COD documents, used to prefill check 1.
            Double tmpAmount = 0;
            MvxObservableCollection<CollectPaymentListItem> invoices = new MvxObservableCollection<CollectPaymentListItem>();
            List<String> previousNames = new List<string>();

            try
            { 
                IEnumerable<DeliveryDocument> docs = await DeliveryPlusDB.GetDocumentsForStop(Stop);

                foreach (DeliveryDocument doc in docs)
                {
                    // The recalculated total is used only for the COD prefill; the item's
                    // AmountDue is read from the document afterwards.
                    double ttlAmount = await doc.RecalculateDeliveredTotals(true);

                    CollectPaymentListItem item = new CollectPaymentListItem(doc);
                    // Once a payment is posted, the documents keep their stored IsPaid; otherwise
                    // every COD document is marked paid, which sets IsPaid on the document itself.
                    if (!Stop.IsPaymentPosted)
                    {
                        if (doc.IsCOD)
                        {
                            tmpAmount += ttlAmount;
                            item.IsPaid = true;
                        }
                    }
                    // Subscribing after the preset means the IsPaid assignment above does not
                    // trigger a recalculation while loading; one recalculation happens after the
                    // loop instead.
                    item.PropertyChanged += Item_PropertyChanged;
                    invoices.Add(item);
                }
                IEnumerable<CustomerSignatureID> ids = await DeliveryPlusDB.GetSignatureNamesforCustomer(Stop.Customer);
                foreach (CustomerSignatureID id in ids)
                {
                    previousNames.Add(id.Name);
                }
            }
            catch
            {
                // Ignore Exception
            }

            // If loading threw, this holds only the items added before the failure.
            Invoices = invoices;

            if (!Stop.IsPaymentPosted)
            {
                // Prefills check 1 with the COD total; for example COD invoices of 20 and 15.5
                // give 35.5, which also marks the data as modified.
                PayCheck1Amount = tmpAmount;
            }
            else
            {
                // Clears the modified flag that copying the posted values in the Stop setter may
                // have set.
                DataModified = false;
            }

            // Computes the initial selected total and count from the preset IsPaid values.
            CalculateTotalSelectedPayment();

            // It looks like the binding is only updated during the initial bind and not updated if its
            // values are changed in this method. So, raise an event here to get it to update.
            await RaisePropertyChanged(() => Invoices);
            await RaisePropertyChanged(() => TtlPayment);
            await RaisePropertyChanged(() => PayCheck1Amount);
        }

        protected override async Task<String[]> GatherDiagnosticData()
        {
            // Starts from the base lines, which are empty, and appends this screen's state.
            List<string> diagData = new List<string>(await base.GatherDiagnosticData());

            try
            {
                if (Stop != null)
                {
                    diagData.Add("View Values");
                    diagData.Add(HeaderText);
                    diagData.Add(CustomerName);

                    diagData.Add("Payment Info: ");
                    // PaymentInfo contains a newline, so it is split into one diagnostic line per
                    // total.
                    diagData.AddRange(PaymentInfo.Split(new string[] { Environment.NewLine }, StringSplitOptions.None));
                    diagData.Add($"Cash Received :{PayCashAmount.ToString()}");
                    diagData.Add($"Check #1 {Check1ID} $ {PayCheck1Amount.ToString()}");
                    diagData.Add($"Check #2 {Check2ID} $ {PayCheck2Amount.ToString()}");
                    diagData.Add(String.Empty);
                    diagData.Add("Invoices:");
                    foreach(CollectPaymentListItem item in Invoices)
                    {
                        // One line per on-screen invoice: ID|COD|Paid|Amount due.
                        diagData.Add($"{item.DocumentID}|{(item.IsCOD?"Yes":"No")}|{(item.IsPaid ? "Yes" : "No")}|{item.AmountDue.ToString()}");
                    }
                    diagData.Add(String.Empty);
                    diagData.Add("Database Invoices");
                    // Documents are loaded again from the database, so the report shows stored
                    // values next to the on-screen list.
                    foreach(DeliveryDocument doc in await DeliveryPlusDB.GetDocumentsForStop(Stop))
                    {
                        diagData.Add($"{doc.DocumentID}|{(doc.IsCOD ? "Yes" : "No")}{(doc.IsPaid ? "Yes" : "No")}{doc.AmountDue.ToString()}");
                        foreach( DeliveryDocumentDetail details in await DeliveryPlusDB.GetDetailsForDocument(doc))
                        {
                            // Fixed-width detail row; the description is padded and then cut to
                            // exactly 30 characters, and the last column is the delivered weight
                            // times price for per-pound items, otherwise the delivered quantity
                            // times price; for example 4 units at 2.5 gives $10.0000.
                            diagData.Add($"    {details.LineNumber.ToString("D").PadLeft(4)}{(details.Item+"'/"+details.Unit).PadRight(14,' ')}{details.Description.PadRight(30).Substring(0,30)}{details.QtyShipped.ToString("F0").PadLeft(6)}{details.QtyDelivered.ToString("F0").PadLeft(6)}{details.QtyScannedForDelivery.ToString("F0").PadLeft(6)}{details.WeightShipped.ToString("F2").PadLeft(12)}{details.WeightDelivered.ToString("F2").PadLeft(10)}{details.Price.ToString("C4").PadLeft(10)} {details.PriceFactor.ToString().PadLeft(5)} {((details.IsPricedPerLB?details.WeightDelivered:details.QtyDelivered)*details.Price).ToString("C4")}");
                            // An adjustment row follows only when the line has a nonzero
                            // adjustment amount.
                            if (details.AdjustAmount != 0)
                            {
                                diagData.Add($"        ADJUSTMENT - {details.AdjustQty.ToString()}{details.AdjustWeight.ToString()}# @{details.AdjustAmount.ToString("C")} - {details.AdjustReason}");
                            }
                        }
                    }
                }
                else
                {
                    diagData.Add("No Stop Data. Stop = NULL.");
                }
            }
            catch (Exception e)
            {
                // Errors are only written to the console; any lines gathered before the failure
                // are still returned.
                Console.WriteLine($"Exception {e?.ToString()}");
            }
            return diagData.ToArray();
        }

        /// <summary>
        /// Row wrapper around one document; IsPaid reads and writes the document directly, so
        /// SaveItem persists the toggled state.
        /// </summary>
        public class CollectPaymentListItem : INotifyPropertyChanged
        {
            readonly DeliveryDocument _document;
            readonly MvxCommand _togglePayStatusCommand;

            public ICommand TogglePayStatusCommand => _togglePayStatusCommand;

            public CollectPaymentListItem(DeliveryDocument Document)
            {
                _document = Document;
                _togglePayStatusCommand = new MvxCommand(() =>
                {
                    // Goes through the IsPaid setter, so the parent's recalculation is triggered.
                    IsPaid = !IsPaid;
                });
            }

            public Boolean IsCOD => (_document != null) && (_document.IsCOD);

            public String DocumentID
            {
                get
                {
                    if (_document != null)
                    {
                        return _document.DocumentID;
                    }
                    return String.Empty;
                }
            }

            public string CODStatusStr
            {
                get
                {
                    if ((_document != null) && _document.IsCOD)
                    {
                        return "Yes";
                    }
                    return "No";
                }
            }

            public string PaidStatusStr
            {
                get
                {
                    if ((_document != null) && _document.IsPaid)
                    {
                        return "Yes";
                    }
                    return "No";
                }
            }

            public Double AmountDue
            {
                get
                {
                    if (_document != null)
                    {
                        return _document.AmountDue;
                    }
                    return 0;
                }
            }

            public Boolean IsPaid
            {
                get => (_document != null) && _document.IsPaid;
                set
                {
                    // With no document the setter does nothing and IsPaid stays false; an
                    // unchanged value raises no event.
                    if ((_document != null) && (_document.IsPaid != value))
                    {
                        _document.IsPaid = value;
                        // The parent listens for "IsPaid" to recompute the totals.
                        OnPropertyChanged("IsPaid");
                        OnPropertyChanged("PaidStatusStr");
                    }
                }
            }

            /// <summary>
            /// Returns the save, so the caller awaits it and sees a failure.
            /// </summary>
            public async Task SaveItem()
            {
                await DeliveryPlusDB.SaveItemAsync(_document);
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }
        }

        /// <summary>
        /// Requires Invoices to be set, which Initialize does; for example paid items of 20 and
        /// 15.5 and an unpaid item of 8 give TtlInvPaid 35.5 and NumInvPaid 2.
        /// </summary>
        public void CalculateTotalSelectedPayment()
        {
            double tmpAmount = 0;
            int tmpCount = 0;

            foreach(CollectPaymentListItem item in Invoices)
            {
                if (item.IsPaid)
                {
                    tmpAmount += item.AmountDue;
                    tmpCount++;
                }
            }
            TtlInvPaid = tmpAmount;
            NumInvPaid = tmpCount;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsPaid changes matter; the PaidStatusStr notification raised with it is
            // ignored.
            if (e.PropertyName == "IsPaid")
            {
                CalculateTotalSelectedPayment();
                DataModified = true;
            }
        }

        /// <summary>
        /// Runs from the command as async void, so every failure has to be caught here; validation
        /// stops at the first rule that fails.
        /// </summary>
        private async void VerifyAndSave()
        {
            try
            {
                // Rejects any negative amount; because of this, TtlPayment later is either zero or
                // positive.
                if ((TtlPayment < 0) || (PayCashAmount < 0) || (PayCheck1Amount < 0) || (PayCheck2Amount < 0))
                {
                    await App.DisplayAlertAsync("Validation Failure", "Payment amounts must be positive.","OK","","");
                    return;
                }
                // A check amount requires its check number.
                if (PayCheck1Amount > 0)
                {
                    if (String.IsNullOrEmpty(Check1ID))
                    {
                        await App.DisplayAlertAsync("Validation Failure", "Check # 1 number is required.", "OK", "", "");
                        return;
                    }
                }

                if (PayCheck2Amount > 0)
                {
                    if (String.IsNullOrEmpty(Check2ID))
                    {
                        await App.DisplayAlertAsync("Validation Failure", "Check # 2 number is required.", "OK", "", "");
                        return;
                    }
                }

                // A nonzero payment needs at least one selected invoice; a zero payment with
                // nothing selected passes, so a payment can be cleared.
                if ((TtlPayment != 0) && (NumInvPaid == 0))
                {
                    await App.DisplayAlertAsync("Validation Failure", "No invoices selected for payment.", "OK", "", "");
                    return;
                }

                // Exact double equality; for example 35.5 paid against 35.5 selected passes
                // without asking, while any difference needs a "Yes", which maps to OKButton.
                Boolean verify = (TtlInvPaid == TtlPayment);
                if (!verify)
                {
                    DialogButton? db = await App.DisplayAlertAsync("Warning", $"Payment amount does not match selected invoices.{Environment.NewLine}Continue ? ", "Yes", "No","" );
                    verify = (db == DialogButton.OKButton);
                }
                if (verify)
                {
                    Boolean save = true;
                    if (Stop.IsPaymentPosted)
                    {
                        // Already a posted payment.
                        string desc = (Stop.PayCashAmt!=0?"Cash":string.Empty);
                        // Built from the stored Stop values rather than the edited fields; for
                        // example cash 10, check "1001" and no second check give "Cash and 1001".
                        desc += (!String.IsNullOrEmpty(Stop.Check1ID) ? ((String.IsNullOrEmpty(desc)?string.Empty:" and ") + Stop.Check1ID) : string.Empty );
                        desc += (!string.IsNullOrEmpty(Stop.Check2ID) ? ((String.IsNullOrEmpty(desc) ? string.Empty : " and ") + Stop.Check2ID) : string.Empty);

                        string payDetail = $"Stop {Stop.StopNumber} already has a payment of {Stop.TtlPayment} for {desc}." +Environment.NewLine;
                        // A zero total means the save clears the existing payment.
                        payDetail += $"Do you want to {(TtlPayment==0?"clear":"change")} this payment.";
                        DialogButton? db = await App.DisplayAlertAsync("Payment Exists", payDetail, "Yes", "No","");
                        save = (db == DialogButton.OKButton);
                    }
                    if (save)
                    {
                        // Post values to Stop and save it.
                        if (TtlPayment > 0)
                        {
                            // A positive total posts the edited values to the stop.
                            Stop.IsPaymentPosted = true;
                            Stop.Check1ID = Check1ID;
                            Stop.Check2ID = Check2ID;
                            Stop.PayCashAmt = PayCashAmount;
                            Stop.PayCheck1Amt = PayCheck1Amount;
                            Stop.PayCheck2Amt = PayCheck2Amount;
                        }
                        else
                        {
                            // A zero total removes the payment and resets all amounts and check
                            // numbers on the stop.
                            Stop.IsPaymentPosted = false;
                            Stop.Check1ID = String.Empty;
                            Stop.Check2ID = String.Empty;
                            Stop.PayCashAmt = 0;
                            Stop.PayCheck1Amt = 0;
                            Stop.PayCheck2Amt = 0;
                        }
                        // The stop is stored before the invoices; if an invoice save throws, the
                        // stop is already saved and the catch below reports the error.
                        await DeliveryPlusDB.SaveItemAsync(Stop);

                        // Save the Invoices
                        foreach (CollectPaymentListItem cpli in Invoices)
                        {
                            // Each invoice save is awaited, so the screen closes only once they
                            // are stored.
                            await cpli.SaveItem();
                        }

                        // Close the window.
                        SetReturnValue(new Parameters() { Stop = Stop, Result = "Updated" });
                        // Goes through the base CallClose, so ViewClosing runs and the result set
                        // just above is returned to the caller.
                        await CallClose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The screen stays open, so the driver sees the payment was not saved.
                await App.DisplayAlertAsync("Save Failed", "Exception : " + ex.Message, "OK");
            }
        }
    }
}
