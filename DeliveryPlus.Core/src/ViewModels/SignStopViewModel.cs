/*
 * Collects a signature and the signer's name for one delivery stop and saves them to the local
 * database. Prepare receives the stop. Initialize then loads any existing signature, wraps the
 * stop's documents for display after recalculating their delivered totals, and gathers names used
 * before for the same customer to drive autocompletion. The drawn signature comes from the native
 * view: VerifyAndSave raises an interaction and waits for the view to hand the data back through a
 * callback. Saving writes the signature, links it to the stop and deletes any signature it
 * replaces; both PrintReceipt and the save command go through VerifyAndSave, but only the command
 * closes the view afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Helpers;

namespace DeliveryPlus.Core.ViewModels
{
    public class SignStopViewModel : 
        BaseViewModel<SignStopViewModel.Parameters, SignStopViewModel.Parameters>
    {
        private Stop _stop;

        public Stop Stop
        {
            get => _stop;
            set
            {
                // HeaderText and CustomerName are built from the stop, so both are re-announced
                // whenever the stop reference changes.
                if (_stop != value)
                {
                    _stop = value;
                    RaisePropertyChanged(() => Stop);
                    RaisePropertyChanged(() => HeaderText);
                    RaisePropertyChanged(() => CustomerName);
                }
            }
        }

        /// <summary>
        /// A read-only display wrapper over one DeliveryDocument. Every getter tolerates a null
        /// document, falling back to an empty ID, "No" for both flags and zero for the amount.
        /// </summary>
        public class SignStopListItem : INotifyPropertyChanged
        {
            readonly DeliveryDocument _document;

            public SignStopListItem(DeliveryDocument Document)
            {
                this._document = Document;
            }

            public String DocumentID
            {
                get
                {
                    if (this._document != null)
                    {
                        return this._document.DocumentID;
                    }
                    return string.Empty;
                }
            }

            public String CODStatusStr
            {
                get
                {
                    if ((this._document != null) && (this._document.IsCOD))
                    {
                        return "Yes";
                    }
                    return "No";
                }
            }

            public String PaidStatusStr
            {
                get
                {
                    if ((this._document != null) && (this._document.IsPaid))
                    {
                        return "Yes";
                    }
                    return "No";
                }
            }

            public double AmountDue
            {
                get
                {
                    // AmountDue is handled as a property in the Document with back end storage.
                    // Send the value to the UI via this interface
                    if (this._document != null)
                    {
                        return this._document.AmountDue;
                    }
                    return 0;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }
        }


        private MvxObservableCollection<SignStopListItem> _invoices;

        public MvxObservableCollection<SignStopListItem> Invoices
        {
            get => _invoices;
            private set
            {
                SetProperty(ref _invoices, value);
            }
        }

        private Signature _signature;
        public Signature Signature
        {
            get => _signature;
            set
            {
                // SignatureData and Name read through the signature, so replacing it must also
                // refresh both.
                if (_signature != value)
                {
                    _signature = value;
                    RaisePropertyChanged(() => Signature);
                    RaisePropertyChanged(() => SignatureData);
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        private List<String> _previousNames;
        public List<String> PreviousNames
        {
            get => _previousNames;
            set
            {
                SetProperty(ref _previousNames, value);
            }
        }

        readonly MvxInteraction<GetSignatureDataParameters> _getSignatureDataInteraction = new MvxInteraction<GetSignatureDataParameters>();
        /// <summary>
        /// The native view subscribes to this interaction, and GetSignatureData raises it to ask
        /// the view for the drawn signature.
        /// </summary>
        public IMvxInteraction<GetSignatureDataParameters> GetSignatureDataInteraction => _getSignatureDataInteraction;

        public String HeaderText
        {
            get
            {
                if (Stop != null)
                {
                    // For a stop with company "A ", route "R1" and stop number 3, this gives
                    // "Delivery A-R1-3". Company and route must be non-null because they are
                    // trimmed.
                    return string.Format("Delivery {0}-{1}-{2}", Stop.Company.Trim(), Stop.Route.Trim(), Stop.StopNumber.ToString());
                }
                return string.Empty;
            }
        }

        public String CustomerName
        {
            get
            {
                if (Stop != null)
                {
                    // The customer code is trimmed, but the name is used as stored.
                    return string.Format("{0} {1}", Stop.Customer.Trim(), Stop.Name);
                }
                return string.Empty;
            }
        }

        public String SignatureData
        {
            get
            {
                if (Signature != null)
                {
                    return Signature.SignatureData;
                }
                return string.Empty;
            }
            set
            {
                // Because the comparison is against the getter, setting an empty string while no
                // signature exists is a no-op, so blank data creates no Signature.
                if (SignatureData != value)
                {
                    // The first differing value creates a Signature keyed to the current stop, so
                    // Stop must already be set. Signature is announced only at creation.
                    if (_signature == null)
                    {
                        _signature = new Signature()
                        {
                            SignatureID = Guid.NewGuid(),
                            Company = Stop.Company,
                            ShipDate = Stop.ShipDate,
                            Route = Stop.Route,
                            StopNumber = Stop.StopNumber,
                            StampDTTM = DateTime.Now,
                        };
                        RaisePropertyChanged(() => Signature);
                    }
                    _signature.SignatureData = value;
                    // The timestamp moves to the time of the latest change.
                    _signature.StampDTTM = DateTime.Now;
                    RaisePropertyChanged(() => SignatureData);
                }
            }
        }

        public String Name
        {
            get
            {
                if (Signature != null)
                {
                    return Signature.Name;
                }
                return string.Empty;
            }
            set
            {
                // As with SignatureData, assigning an empty string while no signature exists
                // changes nothing.
                if (Name != value)
                {
                    if (_signature == null)
                    {
                        _signature = new Signature()
                        {
                            SignatureID = Guid.NewGuid(),
                            Company = Stop.Company,
                            ShipDate = Stop.ShipDate,
                            Route = Stop.Route,
                            StopNumber = Stop.StopNumber,
                            StampDTTM = DateTime.Now,
                        };
                        RaisePropertyChanged(() => Signature);
                    }
                    // Empty names are stored as null, so after clearing, the getter returns null
                    // rather than an empty string; VerifyAndSave treats both as missing.
                    if (String.IsNullOrEmpty(value))
                    {
                        _signature.Name = null;
                    }
                    else
                    {
                        _signature.Name = value;
                    }
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        private MvxCommand _collectPaymentCommand;
        public MvxCommand CollectPaymentCommand
        {
            get
            {
                _collectPaymentCommand = _collectPaymentCommand ?? new MvxCommand(() => CollectPayment());
                return _collectPaymentCommand;
            }
        }


        private MvxCommand _verifyAndSaveCommand;
        public MvxCommand VerifyAndSaveComamnd
        {
            get
            {
                // Passing true makes the view close after a successful save.
                _verifyAndSaveCommand = _verifyAndSaveCommand ?? new MvxCommand(async () => await VerifyAndSave(true));
                return _verifyAndSaveCommand;
            }
        }

        private MvxCommand _printReceiptCommand;
        public MvxCommand PrintReceiptCommand
        {
            get
            {
                _printReceiptCommand = _printReceiptCommand ?? new MvxCommand(async () => await PrintReceipt());
                return _printReceiptCommand;
            }
        }

        private object _SelectedObject;
        public object SelectedObject
        {
            get => _SelectedObject;
            private set
            {
                _SelectedObject = value;
                RaisePropertyChanged(() => SelectedObject);
            }
        }



        private string _currentTextHint;
        public string CurrentTextHint
        {
            get { return _currentTextHint; }
            set
            {
                // An empty string resets the hint to null and empties the suggestions before any
                // other check.
                if (value == "")
                {
                    _currentTextHint = null;
                    SetSuggestionsEmpty();
                    return;
                }
                _currentTextHint = value;

                // Null text, whitespace-only text, or names that are not loaded yet all produce no
                // suggestions.
                if (String.IsNullOrEmpty(_currentTextHint) || (PreviousNames == null) || (_currentTextHint.Trim().Length < 1))
                {
                    SetSuggestionsEmpty();
                    return;
                }
                // A case-insensitive substring match that treats null entries as empty. With
                // PreviousNames "Ann Lee" and "Dan", the hint "an" matches both, in list order and
                // keeping duplicates.
                IEnumerable<string> hits = PreviousNames.Where(i => (i ?? "").ToUpper().Contains(_currentTextHint.ToUpper()));
                if (hits.Count() > 0)
                {
                    AutoCompleteSuggestions = hits.ToList<string>();
                    return;
                }
                SetSuggestionsEmpty();
            }
        }

        private void SetSuggestionsEmpty()
        {
            this.AutoCompleteSuggestions = new List<string>();
        }


        /// <summary>
        /// The getter never returns null: if null is assigned through the setter, the next read
        /// replaces it with a new empty list.
        /// </summary>
        public List<string> AutoCompleteSuggestions
        {
            get
            {
                if (_autoCompleteSuggestions == null)
                {
                    _autoCompleteSuggestions = new List<string>();
                }
                return _autoCompleteSuggestions;
            }
            set
            {
                _autoCompleteSuggestions = value;
                RaisePropertyChanged(() => AutoCompleteSuggestions);
            }
        }

        private List<string> _autoCompleteSuggestions = new List<string>();


        public SignStopViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
        }

        /// <summary>
        /// Prepare runs before Initialize, which reads Stop.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            this.Stop = parameter.Stop;
        }

        public override async Task Initialize()
        {
            MvxObservableCollection<SignStopListItem> result = new MvxObservableCollection<SignStopListItem>();
            List<string> previousNames = new List<string>();
            // Any failure while loading is swallowed, including one caused by a null Stop.
            // Invoices and PreviousNames are still assigned with whatever was collected before the
            // failure, so the lists may be partial or empty.
            try
            {
                // Only a stop that already has a signature ID loads its stored signature, which
                // then supplies SignatureData and Name.
                if (Stop.SignatureID != Guid.Empty)
                {
                    this.Signature = await DeliveryPlusDB.GetSignature(Stop.SignatureID);
                }
                foreach (DeliveryDocument doc in await DeliveryPlusDB.GetDocumentsForStop(Stop))
                {
                    // Totals are recalculated before wrapping, so AmountDue later reads the
                    // recalculated value from the document.
                    await doc.RecalculateDeliveredTotals(false);
                    result.Add(new SignStopListItem(doc));
                }

                foreach (CustomerSignatureID signatureNameEntry in await DeliveryPlusDB.GetSignatureNamesforCustomer(this.Stop.Customer))
                {
                    previousNames.Add(signatureNameEntry.Name);
                }
            }
            catch
            {
            }
            this.Invoices = result;
            this.PreviousNames = previousNames;

        }


        // To call native function to do the Signature.
        private Task<string> GetSignatureData()
        {
            // The task completes only when the view invokes SetSignatureDataCallback; until then,
            // the awaiting VerifyAndSave does not continue. A second invocation would make
            // SetResult throw, so the view must call back exactly once.
            TaskCompletionSource<string> tcs =  new TaskCompletionSource<string>();
            var p = new GetSignatureDataParameters()
            {
                SetSignatureDataCallback = (sigData) =>
                {
                    tcs.SetResult(sigData);
                }
            };
            _getSignatureDataInteraction.Raise(p);
            return tcs.Task;
        }


        /// <summary>
        /// Carries the callback through which the view returns the signature data as a string.
        /// </summary>
        public class GetSignatureDataParameters
        {
            public Action<String> SetSignatureDataCallback { get; set; }
        }

        /// <summary>
        /// Passes the stop to the payment view and waits until that view closes.
        /// </summary>
        public async void CollectPayment()
        {
            CollectPaymentViewModel.Parameters p = new CollectPaymentViewModel.Parameters() { Stop = this.Stop };
            CollectPaymentViewModel.Parameters p2 = await _navigationService.Navigate<CollectPaymentViewModel, CollectPaymentViewModel.Parameters, CollectPaymentViewModel.Parameters>(p);
        }

        public async Task PrintReceipt()
        {
            // The signature is saved without closing the view, so the user stays on this screen
            // around printing.
            if (await VerifyAndSave(false))
            {
                if (String.IsNullOrEmpty(Settings.PrinterConnectionAddress))
                {
                    // With no printer configured, the user picks one. A null result leaves the
                    // settings empty, and the check below then skips printing.
                    PrinterSelectionViewModel.Parameters p1 = await _navigationService.Navigate<PrinterSelectionViewModel, PrinterSelectionViewModel.Parameters, PrinterSelectionViewModel.Parameters>(null);
                    if (p1 != null)
                    {
                        Settings.PrinterConnectionType = p1.PrinterConnectionType;
                        Settings.PrinterConnectionAddress = p1.PrinterConnectionAddress;
                        Settings.PrinterConnectionSettings = p1.PrinterConnectionSettings;
                    }
                }
                if (!String.IsNullOrEmpty(Settings.PrinterConnectionAddress))
                {
                    // Printing is handed to PrintReceiptViewModel along with the stop and the
                    // "PRINT" request.
                    PrintReceiptViewModel.Parameters returnParams = await _navigationService.Navigate<PrintReceiptViewModel, PrintReceiptViewModel.Parameters, PrintReceiptViewModel.Parameters>(
                        new PrintReceiptViewModel.Parameters() { Stop = this.Stop, Result = "PRINT" });
                }
            }
        }

        public async Task<Boolean> VerifyAndSave(Boolean exitAfterSave)
        {
            Boolean isSaved = false;
            // The signature is fetched from the view on every attempt. It is assigned through
            // SignatureData, which creates the Signature whenever the data is non-empty.
            this.SignatureData = await GetSignatureData();
            // Checks run in order: drawn data, signer name, then an existing Signature. The first
            // two failures leave the view open and return false; the third closes the view with
            // Result "Failed".
            if (String.IsNullOrEmpty(this.SignatureData))
            {
                await App.DisplayAlertAsync("Missing Signature", "Signature is required.", "OK", "", "");
            }
            else if (String.IsNullOrEmpty(this.Name))
            {
                await App.DisplayAlertAsync("Missing Name", "Name of person signing is required.", "OK", "", "");
            }
            else if (Signature == null)
            {
                await App.DisplayAlertAsync("Error", "Unable to extract signature data.  Save failed.", "OK", "", "");
                SetReturnValue(new SignStopViewModel.Parameters() { Result = "Failed" });
                await CallClose();
            }
            else
            {
                // A signature without an ID gets one before saving so that the stop can reference
                // it.
                if (Signature.SignatureID == Guid.Empty)
                {
                    Signature.SignatureID = Guid.NewGuid();
                }
                if (Signature.Name == null)
                {
                    Signature.Name = string.Empty;
                }

                // Always save signature
                await DeliveryPlusDB.SaveItemAsync<Signature>(Signature);

                // Only save the stop if the signature has been added
                if ((!Stop.IsSigned) || (Stop.SignatureID != Signature.SignatureID))
                {
                    // Example: a stop signed with signature A and now saved with a new signature B
                    // is updated to point at B, and A is deleted. Re-saving with A itself skips
                    // this block and only rewrites the signature row.
                    Guid OldSignatureID = Stop.SignatureID;
                    Stop.SignatureID = Signature.SignatureID;
                    Stop.IsSigned = true;
                    await DeliveryPlusDB.SaveItemAsync<Stop>(Stop);

                    // If the signature is different than what was captured, then delete the old one.
                    if (OldSignatureID != Guid.Empty && OldSignatureID != Signature.SignatureID)
                    {
                        await DeliveryPlusDB.DeleteSignature(OldSignatureID);
                    }
                }
                // isSaved becomes true only on this path, which is what lets PrintReceipt
                // continue.
                isSaved = true;
                if (exitAfterSave)
                {
                    // The caller receives "Next" together with the updated stop.
                    SetReturnValue(new SignStopViewModel.Parameters() { Result = "Next", Stop = Stop });
                    await CallClose();
                }
            }
            return isSaved;
        }




        /// <summary>
        /// Used both as the input that carries the stop and as the result; this view model sets
        /// Result to "Next" or "Failed".
        /// </summary>
        public class Parameters : BaseViewParameters
        {
            public Stop Stop { get; set; }

            public String Result { get; set; }
        }

    }
}
