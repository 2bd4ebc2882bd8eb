/*
 * Receives a Stop through Prepare. Initialize then loads any saved signature for it and reads the
 * saved printer name. The signature record is created from the Stop when the first stroke or name
 * arrives, so Stop must be set before the SignatureData or Name setters run. PrintReceiptCommand
 * asks the view, through an interaction, for a bitmap of the signature. It then passes the stop,
 * the bitmap and the saved connection settings to the printer service. That service's status
 * callbacks fill the history list and status line, and its completion callback clears IsPrinting.
 * SelectPrinterCommand opens the selection screen and copies an accepted result into settings.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using MvvmCross.Commands;
using MvvmCross.UI;
using MvvmCross.ViewModels;
using MvvmCross;
using MvvmCross.Navigation;
using System.ComponentModel;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// Shows a stop's delivery details, captures the signature and name, and prints a receipt to
    /// the saved default printer while keeping a log of status messages.
    /// </summary>
    public class PrintReceiptViewModel
        : BaseViewModel<PrintReceiptViewModel.Parameters
        , PrintReceiptViewModel.Parameters>
    {
        Stop _stop;
        /// <summary>
        /// Stays null until a signature is loaded or the first stroke or name is entered. Until
        /// then SignatureData and Name read as empty strings.
        /// </summary>
        Signature _signature;
        string _printerName;
        bool _isConnecting;
        /// <summary>
        /// Guards PrintReceipt against overlapping runs. It is set before the bitmap request and
        /// cleared either when no printer address is saved or by OnReceiptPrintComplete.
        /// </summary>
        bool _isPrinting;
        string _statusMessageText;
        MvxColor _statusMessageColor;
        MvxCommand _selectPrinterCommand;
        MvxCommand _printReceiptCommand;

        #region Bindable Properties
        public Stop Stop
        {
            get
            {
                return _stop;
            }
            set
            {
                if (_stop != value)
                {
                    _stop = value;
                    RaisePropertyChanged(() => Stop);
                    // HeaderText and CustomerName are derived from Stop, so they are notified
                    // whenever it changes.
                    RaisePropertyChanged(() => HeaderText);
                    RaisePropertyChanged(() => CustomerName);
                }
            }
        }
        public string HeaderText
        {
            get
            {
                // With Company "01 ", Route "R5" and StopNumber 12, the header reads "Delivery
                // 01-R5-12". With no Stop it is empty.
                if (Stop != null)
                {
                    // This expects Company and Route to be non-null on any Stop that is set. Trim
                    // would throw on null.
                    return string.Format("Delivery {0}-{1}-{2}", Stop.Company.Trim(), Stop.Route.Trim(), Stop.StopNumber.ToString());
                }
                return string.Empty;
            }
        }
        public string CustomerName
        {
            get
            {
                // Only Customer is trimmed, so it must be non-null. With Customer "C01 " and Name
                // "Smith" this gives "C01 Smith".
                if (Stop != null)
                {
                    return string.Format("{0} {1}", Stop.Customer.Trim(), Stop.Name);
                }
                return string.Empty;
            }
        }
        public Signature Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                if (_signature != value)
                {
                    _signature = value;
                    // SignatureData and Name both read through Signature, so replacing the record
                    // has to notify them as well.
                    RaisePropertyChanged(() => Signature);
                    RaisePropertyChanged(() => SignatureData);
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public string SignatureData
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
                // The comparison goes through the getter. Assigning an empty string while no
                // signature exists is therefore a no-op and creates no record, but assigning null
                // does create one.
                if (SignatureData != value)
                {
                    // The first signature stroke creates the Signature record, keyed to this stop,
                    // with a new id. This uses Stop, so it must already be set.
                    if (_signature == null)
                    {
                        _signature = new Signature();
                        _signature.SignatureID = Guid.NewGuid();
                        _signature.Company = Stop.Company;
                        _signature.ShipDate = Stop.ShipDate;
                        _signature.Route = Stop.Route;
                        _signature.StopNumber = Stop.StopNumber;
                        _signature.StampDTTM = DateTime.Now;
                        RaisePropertyChanged(() => Signature);
                    }
                    _signature.SignatureData = value;
                    // Every change restamps the time, so StampDTTM records the latest stroke
                    // rather than the creation of the record.
                    _signature.StampDTTM = DateTime.Now;
                    RaisePropertyChanged(() => SignatureData);
                }
            }

        }
        public string Name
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
                // With no signature yet, the getter already returns an empty string, so assigning
                // an empty name creates nothing.
                if (Name != value)
                {
                    // Uses the same creation steps as SignatureData, so whichever of name or
                    // stroke comes first makes the record.
                    if (_signature == null)
                    {
                        _signature = new Signature();
                        _signature.SignatureID = Guid.NewGuid();
                        _signature.Company = Stop.Company;
                        _signature.ShipDate = Stop.ShipDate;
                        _signature.Route = Stop.Route;
                        _signature.StopNumber = Stop.StopNumber;
                        _signature.StampDTTM = DateTime.Now;
                        RaisePropertyChanged(() => Signature);
                    }
                    
                    // An empty name is stored as null.
                    if (string.IsNullOrEmpty(value))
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
        /// <summary>
        /// Has a private setter. It is filled from settings in Initialize and from the selection
        /// screen's result in SelectPrinter.
        /// </summary>
        public string PrinterName
        {
            get
            {
                return _printerName;
            }
            private set
            {
                SetProperty(ref _printerName, value);
            }
        }
        public bool IsConnecting
        {
            get
            {
                return _isConnecting;
            }
            private set
            {
                SetProperty(ref _isConnecting, value);
            }
        }
        public bool IsPrinting
        {
            get
            {
                return _isPrinting;
            }
            private set
            {
                SetProperty(ref _isPrinting, value);
            }
        }
        /// <summary>
        /// Shows only the latest printer status. MessageHistoryList keeps every status.
        /// </summary>
        public string StatusMessageText
        {
            get
            {
                return _statusMessageText;
            }
            set
            {
                SetProperty(ref _statusMessageText, value);
            }
        }

        public MvxColor StatusMessageColor
        {
            get
            {
                return _statusMessageColor;
            }
            set
            {
                SetProperty(ref _statusMessageColor, value);
            }
        }
        public MvxCommand SelectPrinterCommand
        {
            get
            {
                // Created once and reused. The async lambda runs as async void inside the command,
                // so an exception from SelectPrinter reaches no caller.
                _selectPrinterCommand = _selectPrinterCommand ?? new MvxCommand(async () =>
                {
                    await SelectPrinter();
                });

                return _selectPrinterCommand;
            }
        }

        public MvxCommand PrintReceiptCommand
        {
            get
            {
                // PrintReceipt is not awaited. The command returns as soon as the bitmap request
                // is raised.
                _printReceiptCommand = _printReceiptCommand ?? new MvxCommand(() =>
                {
                    PrintReceipt();
                });

                return _printReceiptCommand;
            }
        }

        /// <summary>
        /// Newest entries are inserted at index 0, so the list shows the latest status first.
        /// </summary>
        private MvxObservableCollection<StatusHistoryItem> _messageHistoryList = new MvxObservableCollection<StatusHistoryItem>();
        public MvxObservableCollection<StatusHistoryItem> MessageHistoryList
        {
            get
            {
                return _messageHistoryList;
            }
            set
            {
                SetProperty(ref _messageHistoryList, value);
            }
        }

        /// <summary>
        /// One row of the status log. It raises PropertyChanged so a bound row redraws if its text
        /// or color changes. ToString returns Message for views that show the item as plain text.
        /// </summary>
        public class StatusHistoryItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private string _message;
            public string Message
            {
                get
                {
                    return _message;
                }
                set
                {
                    if (_message != value)
                    {
                        _message = value;
                        OnPropertyChanged("Message");
                    }
                }
            }

            private MvxColor _textColor;
            public MvxColor TextColor
            {
                get
                {
                    return _textColor;
                }
                set
                {
                    if (_textColor != value)
                    {
                        _textColor = value;
                        OnPropertyChanged("TextColor");
                    }
                }
            }

            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }

            public override string ToString()
            {
                return Message;
            }
        }

        #endregion Bindable Properties

        public PrintReceiptViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
        }


        public override void Prepare(Parameters parameter)
        {
            // This expects a non-null parameter. Initialize then reads Stop.SignatureID without a
            // null check.
            Stop = parameter.Stop;
        }

        public override async Task Initialize()
        {
            // Any exception is swallowed, including one from a null Stop. A failed signature load
            // also skips the printer-name read, which leaves PrinterName null.
            try
            {
                // An empty SignatureID means no signature has been saved for this stop yet, so
                // none is loaded.
                if (Stop.SignatureID != Guid.Empty)
                {
                    // Assigned through the property so the SignatureData and Name notifications
                    // fire for the loaded record.
                    Signature = await DeliveryPlusDB.GetSignature(Stop.SignatureID);
                }
                PrinterName = DeliveryPlus.Core.Helpers.Settings.PrinterName;
            }
            catch
            {
            }
        }

        private async Task SelectPrinter()
        {
            // Passes a null parameter, so the selection screen starts from the saved settings. A
            // null result leaves settings and PrinterName untouched.
            var result = await _navigationService.Navigate<PrinterSelectionViewModel, PrinterSelectionViewModel.Parameters, PrinterSelectionViewModel.Parameters>(null);
            if (result != null)
            {
                // Stores the returned connection values and shows the printer's name; the
                // selection screen itself also saves all four on accept.
                DeliveryPlus.Core.Helpers.Settings.PrinterConnectionType = result.PrinterConnectionType;
                DeliveryPlus.Core.Helpers.Settings.PrinterConnectionAddress = result.PrinterConnectionAddress;
                DeliveryPlus.Core.Helpers.Settings.PrinterConnectionSettings = result.PrinterConnectionSettings;
                // Only the displayed name is set here. Settings.PrinterName is written by the
                // selection screen.
                PrinterName = result.PrinterName;
            }
        }

        /// <summary>
        /// async void because it is called from a command. An exception here is not observed by any
        /// caller.
        /// </summary>
        async void PrintReceipt()
        {
            // IsPrinting is set here and cleared on completion, so a second tap while printing is
            // ignored.
            if (!IsPrinting)
            {
                // Set before the bitmap request, so taps during signature rendering are also
                // ignored.
                IsPrinting = true;
                // Waits for the view to render the signature. This hangs if no view handles the
                // interaction.
                var sigImage = await GetSignatureBitmap();
                // Prints nothing, and shows no message, when no default printer has been saved.
                if (!string.IsNullOrEmpty(DeliveryPlus.Core.Helpers.Settings.PrinterConnectionAddress))
                {
                    // Not awaited. IsPrinting stays true until the service calls
                    // OnReceiptPrintComplete, and status text arrives through
                    // OnPrinterStatusUpdate.
                    ZebraPrinterService.Current.PrintReceiptAsync(Stop, sigImage, DeliveryPlus.Core.Helpers.Settings.PrinterConnectionAddress,
                          DeliveryPlus.Core.Helpers.Settings.PrinterConnectionSettings, DeliveryPlus.Core.Helpers.Settings.PrinterConnectionType,
                          OnPrinterStatusUpdate, OnReceiptPrintComplete);
                }
                else
                {
                    IsPrinting = false;
                }
            }
        }

        /// <summary>
        /// Completion callback from the printer service. It re-enables printing by clearing the
        /// IsPrinting guard.
        /// </summary>
        void OnReceiptPrintComplete(object sender, EventArgs e)
        {
            IsPrinting = false;
        }

        /// <summary>
        /// Status callback from the printer service. The same message goes both to the history log
        /// and to the single status line, each colored by the error type.
        /// </summary>
        void OnPrinterStatusUpdate(object sender, string errorMessage,
                                          PrinterErrorType errorType)
        {
            // Nothing removes entries, so the log grows with every status for the life of the view
            // model.
            MessageHistoryList.Insert(0, new StatusHistoryItem()
            {
                Message = errorMessage,
                TextColor = ZebraPrinterService.StatusTextColor(errorType)
            });
            StatusMessageText = errorMessage;
            StatusMessageColor = ZebraPrinterService.StatusTextColor(errorType);
        }

        /// <summary>
        /// Asks the view, through an interaction, to draw the signature at 480x160 and bridges its
        /// callback to a Task.
        /// </summary>
        private Task<Bitmap> GetSignatureBitmap()
        {
            // There is no timeout or cancellation. The task completes only when the view calls
            // SetSignatureBitmapCallback.
            var tcs = new TaskCompletionSource<Bitmap>();

            GetSignatureBitmapParameters requestParameter = new GetSignatureBitmapParameters
            {
                BitmapWidth = 480,
                BitmapHeight = 160,
                SetSignatureBitmapCallback = (Bitmap sigData) =>
                {
                    // SetResult throws if the callback runs twice for one request.
                    tcs.SetResult(sigData);
                }
            };
            _getSignatureBitmapInteraction.Raise(requestParameter);
            return tcs.Task;
        }

        /// <summary>
        /// The view subscribes through the read-only GetSignatureBitmapInteraction property.
        /// GetSignatureBitmap raises it on each print request.
        /// </summary>
        MvxInteraction<GetSignatureBitmapParameters> _getSignatureBitmapInteraction = new MvxInteraction<GetSignatureBitmapParameters>();
        public IMvxInteraction<GetSignatureBitmapParameters> GetSignatureBitmapInteraction
        { get { return _getSignatureBitmapInteraction; } }

        /// <summary>
        /// Carries the Stop into Prepare. The same type is also declared as this view model's
        /// result type.
        /// </summary>
        public class Parameters : BaseViewParameters
        {
            public Stop Stop { get; set; }
            public string Result { get; set; }
        }

        /// <summary>
        /// The request sent to the view. It holds the bitmap size to draw and the callback that
        /// returns the finished bitmap to GetSignatureBitmap.
        /// </summary>
        public class GetSignatureBitmapParameters
        {

            public int BitmapWidth { get; set; }
            public int BitmapHeight { get; set; }
            public Action<Bitmap> SetSignatureBitmapCallback { get; set; }
        }
    }


}
