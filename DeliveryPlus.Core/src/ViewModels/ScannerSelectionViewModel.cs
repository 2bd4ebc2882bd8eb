/*
 * Lets the user discover, pair and pick a Bluetooth scanner through IBluetoothSearchService. The
 * constructor seeds the selection from Settings, and Prepare may replace it with the caller's
 * parameters. Initialize resolves the service, subscribes to its five events and starts discovery,
 * and ViewAppeared then tests the connection to the current selection. From there the service's
 * events drive the state: discovery results replace ScannerList, single found or pairing events
 * merge one device into it, and connection results set the status text, color and
 * IsValidScannerSelected. Clicking a list item either offers pairing or selects and tests that
 * scanner, and AcceptScannerCommand stores the selection in Settings and returns it as Parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;
namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// The same Parameters type is used both ways: an incoming address preselects a scanner, and
    /// the result carries the accepted scanner.
    /// </summary>
    public class ScannerSelectionViewModel : BaseViewModel<ScannerSelectionViewModel.Parameters, ScannerSelectionViewModel.Parameters>
    {
        #region Private variables and properties

        private string _selectedPrinterAddress;
        private string _selectedScannerName;
        private bool _isScanning;
        private bool _isValidScannerSelected;
        private bool _isConnecting;
        private string _statusMessageText;
        private MvxColor _statusMessageColor;
        private List<ScannerSelectionListItem> _scannerList;

        private MvxCommand _startScanCommand;
        private MvxCommand _acceptScannerCommand;

        /// <summary>
        /// Resolved once in Initialize; it stays null if resolution fails, and every method that
        /// uses it checks for null first, so without it the page only shows the stored selection.
        /// </summary>
        IBluetoothSearchService _btSearchService;
        /// <summary>
        /// Address of the device whose pairing was requested from this page; only pairing events
        /// for this address change the status message.
        /// </summary>
        private string _pairingAddress = string.Empty;
        #endregion

        #region Initialization
        public ScannerSelectionViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            SelectedScannerAddress = Settings.ScannerConnectionAddress;
            SelectedScannerName = Settings.ScannerName;
            // Starts as an empty list rather than null because the event handlers enumerate
            // ScannerList.
            ScannerList = new List<ScannerSelectionListItem>();
        }
        public override async System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();
            // Any exception from resolving or subscribing is swallowed;
            // BeginSearchForAvailableScanners then does nothing if the service is still null.
            try
            {
                // The null check keeps a second Initialize call from subscribing the handlers
                // twice.
                if (_btSearchService == null)
                {
                    _btSearchService = Mvx.IoCProvider.Resolve<IBluetoothSearchService>();
                    if (_btSearchService != null)
                    {
                        _btSearchService.BluetoothConnection += OnScannerSatusComplete;
                        _btSearchService.BluetoothDeviceFound += OnScannerFound;
                        _btSearchService.BluetoothDiscoveryComplete += OnSearchCompleted;
                        _btSearchService.BluetoothError += OnSearchError;
                        _btSearchService.BluetoothPairingStatusChanged += OnPairingStatusChanged;
                    }
                }
            }
            catch
            {
                //bluetooth is probably not available.
            }
            BeginSearchForAvailableScanners();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Runs each time the view appears, so the selected scanner is retested; nothing
            // happens while no address is selected.
            TestConnection();
        }

        /// <summary>
        /// The service outlives this view model, so its events are detached when the view is
        /// destroyed.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing && _btSearchService != null)
            {
                _btSearchService.BluetoothConnection -= OnScannerSatusComplete;
                _btSearchService.BluetoothDeviceFound -= OnScannerFound;
                _btSearchService.BluetoothDiscoveryComplete -= OnSearchCompleted;
                _btSearchService.BluetoothError -= OnSearchError;
                _btSearchService.BluetoothPairingStatusChanged -= OnPairingStatusChanged;
            }
            base.ViewDestroy(viewFinishing);
        }
        /// <summary>
        /// Detaches the same five handlers as ViewDestroy, which covers a view destroyed with
        /// viewFinishing false.
        /// </summary>
        ~ScannerSelectionViewModel()
        {
            if (_btSearchService != null)
            {
                _btSearchService.BluetoothConnection -= OnScannerSatusComplete;
                _btSearchService.BluetoothDeviceFound -= OnScannerFound;
                _btSearchService.BluetoothDiscoveryComplete -= OnSearchCompleted;
                _btSearchService.BluetoothError -= OnSearchError;
                _btSearchService.BluetoothPairingStatusChanged -= OnPairingStatusChanged;
            }
        }

        public override void Prepare(Parameters parameter)
        {
            // The parameter replaces the Settings values only when it carries an address; a
            // missing name falls back to the address, so an address with an empty name is shown as
            // the address itself.
            if (parameter != null && !string.IsNullOrEmpty(parameter.ScannerConnectionAddress))
            {
                SelectedScannerAddress = parameter.ScannerConnectionAddress;
                SelectedScannerName = string.IsNullOrEmpty(parameter.ScannerName) ? parameter.ScannerConnectionAddress : parameter.ScannerName;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Updates the pairing state of every item with the device's address and fills in the name
        /// only when it is blank; a device not yet listed is added through OnScannerFound.
        /// </summary>
        private void OnPairingStatusChanged(object sender, BluetoothDeviceData device)
        {
            bool deviceFound = false;
            foreach (ScannerSelectionListItem spli in ScannerList)
            {
                // There is no break, so duplicate entries with the same address are all updated.
                if (spli.ScannerConnectionAddress == device.Address)
                {
                    deviceFound = true;
                    spli.PairingState = device.PairingStatus;
                    if (string.IsNullOrEmpty(spli.Name))
                    {
                        spli.Name = device.Name;
                    }
                }
            }
            if (deviceFound == false)
            {
                OnScannerFound(sender, device);
            }
            if (device.Address == _pairingAddress)
            {
                switch (device.PairingStatus)
                {
                    case BluetoothPairingState.Paired:
                        StatusMessageColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Success);
                        StatusMessageText = "Pairing Successfull";
                        // Only success clears the tracked address; after a failed or in-progress
                        // state, later events for the same device still update the message.
                        _pairingAddress = string.Empty;
                        break;
                    case BluetoothPairingState.NotPaired:
                        StatusMessageText = "Pairing Failed";
                        StatusMessageColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
                        break;
                    case BluetoothPairingState.Pairing:
                        StatusMessageText = "Pairing in progress.";
                        StatusMessageColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Information);
                        break;
                    case BluetoothPairingState.Unknown:
                    default:
                        StatusMessageText = "Unresolved Pairing";
                        StatusMessageColor = BluetoothStatus.StatusTextColor(BluetoothErrorType.Error);
                        break;
                }
            }
        }
        #endregion;
        
        #region Button Clicks
        /// <summary>
        /// Stores whatever is currently selected, which is the Settings or Prepare values if no
        /// item was clicked, and returns it to the caller before closing.
        /// </summary>
        private void AcceptScanner()
        {
            Settings.ScannerConnectionAddress = SelectedScannerAddress;
            Settings.ScannerName = SelectedScannerName;
            //returnvalue = new scanner connection settings
            SetReturnValue(new Parameters() { ScannerConnectionAddress = SelectedScannerAddress, ScannerName = SelectedScannerName });
            CallClose();
            //we don't go to main, we are already there.
        }
        private void BeginSearchForAvailableScanners()
        {
            if (_btSearchService != null && IsScanning == false)
            {
                // IsScanning is set before discovery starts, so repeated scan commands are ignored
                // and EnableScanButton turns false until OnSearchCompleted clears it; the
                // discovery call is not awaited.
                IsScanning = true; //prevent show going on by canceling search bt input.
                _btSearchService.StartBluetoothDiscoveryAsync(false);
            }
        }
        #endregion

        #region Bluetooth Service 

        //Scanner Events
        private void OnSearchError(object sender, string errorMessage, BluetoothErrorType errorType)
        {
            // The color comes from the error type; IsScanning is left as it is, since only
            // OnSearchCompleted clears it.
            StatusMessageColor = BluetoothStatus.StatusTextColor(errorType);
            StatusMessageText = errorMessage;
        }
        /// <summary>
        /// Replaces the whole list with the discovery results, so items added earlier by
        /// OnScannerFound drop out if they are missing from devicesFound.
        /// </summary>
        private void OnSearchCompleted(object sender, List<BluetoothDeviceData> devicesFound)
        {
            //search complete, make scanner list
            List<ScannerSelectionListItem> _scannerList = new List<ScannerSelectionListItem>();
            foreach (BluetoothDeviceData device in devicesFound)
            {
                ScannerSelectionListItem spl = new ScannerSelectionListItem()
                {
                    ScannerConnectionAddress = device.Address,
                    Name = device.Name,
                    PairingState = device.PairingStatus
                };
                spl.ItemClicked += OnDiscoveredItemClicked;
                _scannerList.Add(spl);
            }
            ScannerList = _scannerList;
            IsScanning = false;
        }
        /// <summary>
        /// Builds a new list without any item that has the device's address, then appends a fresh
        /// item; for example, [A, B] plus an event for A becomes [B, A'].
        /// </summary>
        private void OnScannerFound(object sender, BluetoothDeviceData device)
        {
            List<ScannerSelectionListItem> tempList = new List<ScannerSelectionListItem>();
            //add everything 
            foreach (ScannerSelectionListItem spli in ScannerList)
            {
                if (spli.ScannerConnectionAddress != device.Address)
                {
                    tempList.Add(spli);
                }
            }

            ScannerSelectionListItem spl = new ScannerSelectionListItem()
            {
                ScannerConnectionAddress = device.Address,
                Name = device.Name,
                PairingState = device.PairingStatus
            };
            spl.ItemClicked += OnDiscoveredItemClicked;
            tempList.Add(spl);
            // A new list instance is assigned because SetProperty raises a change only when the
            // reference differs, and a List changed in place notifies nothing.
            ScannerList = tempList;
        }
        private async void OnDiscoveredItemClicked(object sender, EventArgs e)
        {
            // Clicks are ignored while a connection test is outstanding, and senders that are not
            // list items are ignored too.
            if (IsConnecting == false && sender is ScannerSelectionViewModel.ScannerSelectionListItem)
            {
                ScannerSelectionViewModel.ScannerSelectionListItem item = sender as ScannerSelectionViewModel.ScannerSelectionListItem;
                // An unpaired item only gets the offer to pair; the outcome arrives later through
                // OnPairingStatusChanged, and no connection test is started here.
                if (item.PairingState != BluetoothPairingState.Paired)
                {
                    //ask to pair here
                    
                    DialogButton? result = await App.DisplayAlertAsync("Not Paired", "Device " + item.Name + " is not paired."
                        + Environment.NewLine + "Would you like to attempt to pair it now?", "Yes", "No");
                    if (result == DialogButton.OKButton)
                    {
                        if ( _btSearchService != null)
                        {
                            _pairingAddress = item.ScannerConnectionAddress;
                            _btSearchService.StartPairDeviceAsync(item.ScannerConnectionAddress);
                        }
                        
                    }
                    //call pairing, but do not test to scanner right now..
                    //if the bluetooth service used does not support push pairing, we ignore and move on.
                }
                else
                {
                    //test it here.
                    //only do something is it has changed, or if selected item is not supported by task.
                    if (item.ScannerConnectionAddress != SelectedScannerAddress || IsValidScannerSelected == false)
                    {
                        SelectedScannerAddress = item.ScannerConnectionAddress;
                        SelectedScannerName = string.IsNullOrEmpty(item.Name) ? item.ScannerConnectionAddress : item.Name;
                        TestConnection();
                    }
                }
            }
        }

        private void TestConnection()
        {
            if (_btSearchService != null)
            {
                if (string.IsNullOrEmpty(SelectedScannerAddress) == false)
                {
                    // IsConnecting stays true, blocking item clicks, until OnScannerSatusComplete
                    // receives a connection result.
                    IsConnecting = true;
                    _btSearchService.CheckForConnectionAsync(SelectedScannerAddress);
                }
            }
        }
        private void OnScannerSatusComplete(
            object sender, BluetoothDeviceData device, BluetoothStatus deviceStatus)
        {
            // ConnectionText is preferred, and StatusText is used when ConnectionText is null or
            // empty.
            StatusMessageText = string.IsNullOrEmpty(deviceStatus.ConnectionText) ? deviceStatus.StatusText : deviceStatus.ConnectionText;
            StatusMessageColor = deviceStatus.TextColor;
            IsValidScannerSelected = deviceStatus.IsConnected;
            IsConnecting = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The setters are private: the selection changes only through the constructor, Prepare and
        /// item clicks.
        /// </summary>
        public string SelectedScannerAddress { get { return _selectedPrinterAddress; } private set { SetProperty(ref _selectedPrinterAddress, value); } }
        public string SelectedScannerName { get { return _selectedScannerName; } private set { SetProperty(ref _selectedScannerName, value); } }
        /// <summary>
        /// Written by hand so that one change raises both IsScanning and EnableScanButton, which is
        /// derived from it.
        /// </summary>
        public bool IsScanning {
            get { return _isScanning; } 
            private set
            {
                if (_isScanning != value)
                {
                    _isScanning = value;
                    RaisePropertyChanged(() => IsScanning);
                    RaisePropertyChanged(() => EnableScanButton);
                }
            }
        }
        public bool EnableScanButton => !IsScanning;
        public bool IsValidScannerSelected { get { return _isValidScannerSelected; } private set { SetProperty(ref _isValidScannerSelected, value); } }
        public bool IsConnecting { get { return _isConnecting; } private set { SetProperty(ref _isConnecting, value); } }


        public string StatusMessageText { get { return _statusMessageText; } set { SetProperty(ref _statusMessageText, value); } }
        public MvxColor StatusMessageColor { get { return _statusMessageColor; } set { SetProperty(ref _statusMessageColor, value); } }
        /// <summary>
        /// Always replaced as a whole rather than changed in place, so bindings see each update
        /// through this setter.
        /// </summary>
        public List<ScannerSelectionListItem> ScannerList { get { return _scannerList; } set { SetProperty(ref _scannerList, value); } }
        
        #endregion
        
        #region Commands
        public MvxCommand StartScanCommand
        {
            get
            {
                _startScanCommand = _startScanCommand ?? new MvxCommand(() => BeginSearchForAvailableScanners());
                return _startScanCommand;
            }
        }

        public MvxCommand AcceptScannerCommand
        {
            get
            {
                _acceptScannerCommand = _acceptScannerCommand ?? new MvxCommand(() => AcceptScanner());
                return _acceptScannerCommand;
            }
        }
        #endregion
        public class Parameters : BaseViewParameters
        {
            //same as printer connection settings.
            public string ScannerConnectionAddress { get; set; }
            public string ScannerName { get; set; }
        }
        
        /// <summary>
        /// Row model for one discovered device; the view binds ClickedCommand, and that command
        /// raises ItemClicked with the item itself as sender, which the view model relies on to
        /// know which device was clicked.
        /// </summary>
        public class ScannerSelectionListItem : INotifyPropertyChanged
        {
            #region Private Variables and Properties
            private string _scannerConnectionAddress = string.Empty;
            private string _name = string.Empty;
            private BluetoothPairingState _pairingState = BluetoothPairingState.Unknown;
            /// <summary>
            /// ViewModels implements this to Execute
            /// </summary>
            private readonly MvxCommand _clickedCommand;
            #endregion

            #region Constructors

            public ScannerSelectionListItem()
            {
                _clickedCommand = new MvxCommand(() => OnItemClicked());
            }
            #endregion

            #region Public Properties
            public MvxCommand ClickedCommand => _clickedCommand;

            public string ScannerConnectionAddress 
            {
                get => _scannerConnectionAddress;
                set
                {
                    if (_scannerConnectionAddress != value)
                    {
                        _scannerConnectionAddress = value;
                        OnPropertyChanged("ScannerConnectionAddress");
                    }
                }
            }

            public string Name
            {
                get => _name;
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        OnPropertyChanged("Name");
                    }
                }
            }

            public BluetoothPairingState PairingState
            {
                get => _pairingState;
                set
                {
                    if (_pairingState != value)
                    {
                        _pairingState = value;
                        OnPropertyChanged("PairingState");
                        // ScannerConnectionSettings is derived from PairingState, so its change is
                        // raised here as well.
                        OnPropertyChanged("ScannerConnectionSettings");
                    }
                }
            }

            /// <summary>
            /// Maps the pairing state to a display label; Unknown and any unlisted value become
            /// "Unresolved Pairing".
            /// </summary>
            public string ScannerConnectionSettings
            {
                get
                {
                    string rv = string.Empty;
                    switch (PairingState)
                    {
                        case BluetoothPairingState.NotPaired:
                            rv = "Not Paired";
                            break;
                        case BluetoothPairingState.Paired:
                            rv = "Paired";
                            break;
                        case BluetoothPairingState.Pairing:
                            rv = "Pairing";
                            break;
                        default:
                            rv = "Unresolved Pairing";
                            break;
                    }
                    return rv; 
                }
            }           
#endregion

            #region Event Handlers
            public event EventHandler ItemClicked;
            private void OnItemClicked()
            {
                ItemClicked?.Invoke(this, new EventArgs());
            }
            #endregion

            /// <summary>
            /// print out scanner name and address
            /// this can be optional, but I like having a good string conversion.
            /// </summary>
            /// <returns> a string for debugging this class.</returns>
            public override string ToString()
            {
                // Produces, for example, "BT: name:address"; an unset name leaves the part before
                // the colon empty.
                return $"BT: {Name}:{ScannerConnectionAddress}";
            }

            
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }
        }
    }
}
