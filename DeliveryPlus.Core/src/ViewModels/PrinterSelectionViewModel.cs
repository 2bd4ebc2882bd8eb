/*
 * Lets the user choose a printer from Bluetooth, IP and USB discovery results, test the connection
 * to it, and save it. The constructor seeds the selection from saved settings, Prepare can replace
 * it with navigation parameters, and Initialize derives the local subnet, resolves the discovery
 * service, starts the searches and tests the current selection. Discovery callbacks rebuild
 * PrinterList as a fresh list keyed by connection type and address. Clicking an item, or the first
 * result when nothing is selected, changes the selection and starts a connection test.
 * AcceptPrinter writes the selection back to settings and returns it to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.UI;
using MvvmCross.ViewModels;
using MvvmCross.Exceptions;
using MvvmCross;
using MvvmCross.Navigation;

using System.Net.NetworkInformation;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// The same Parameters type is both the navigation input read in Prepare and the result handed
    /// back by AcceptPrinter.
    /// </summary>
    internal class PrinterSelectionViewModel
        : BaseViewModel<PrinterSelectionViewModel.Parameters
        , PrinterSelectionViewModel.Parameters>
    {
        #region Private Fields

        #region Selected Printer information

        /// <summary>
        /// Backing fields for the current selection, which starts from saved settings and changes
        /// through Prepare, item clicks, or automatic pick of the first discovered printer.
        /// </summary>
        PrinterConnTypes _selectedPrinterConnType;
        string _selectedPrinterAddress;
        string _selectedPrinterSettings;
        string _selectedPrinterName;

        int MulticastHops { get; set; }
        /// <summary>
        /// Filled in Initialize from the first three octets of the device's IPv4 address, with
        /// ".255" appended.
        /// </summary>
        string DirectedBroadcastAddress { get; set; }
        string SubnetAddress { get; set; }
        int PortNumber { get; set; }
        int BaudRate { get; set; }
        int DataBits { get; set; }

        public PrinterConnTypes SelectedPrinterConnType
        {
            get
            {
                return _selectedPrinterConnType;
            }
            private set
            {
                SetProperty(ref _selectedPrinterConnType, value);
            }
        }

        public string SelectedPrinterAddress
        {
            get
            {
                return _selectedPrinterAddress;
            }
            private set
            {
                SetProperty(ref _selectedPrinterAddress, value);
            }
        }

        public string SelectedPrinterSettings
        {
            get
            {
                return _selectedPrinterSettings;
            }
            private set
            {
                SetProperty(ref _selectedPrinterSettings, value);
            }
        }

        public string SelectedPrinterName
        {
            get
            {
                return _selectedPrinterName;
            }
            private set
            {
                SetProperty(ref _selectedPrinterName, value);
            }
        }

        #endregion

        /// <summary>
        /// True from the start of a discovery run until the Bluetooth search reports completion;
        /// while set, a new run is refused.
        /// </summary>
        private bool _isScanning;
        private bool _isValidPrinterSelected;
        /// <summary>
        /// Set while a connection test is pending; item clicks are ignored until
        /// OnPrinterStatusComplete clears it.
        /// </summary>
        private bool _isConnecting;
        private string _statusMessageText;
        private MvxColor _statusMessageColor;
        /// <summary>
        /// Replaced with a new list on every discovery callback rather than changed in place, so
        /// the bound view sees a new reference.
        /// </summary>
        private List<PrinterSelectionListItem> _printerList;
        private MvxCommand _startScanCommand;
        private MvxCommand _acceptPrinterCommand;
        /// <summary>
        /// Stays null if resolution in Initialize throws; BeginSearchForAvailablePrinters then does
        /// nothing.
        /// </summary>
        private IPrinterDiscoveryService _printerService;
        #endregion

        #region Bindable Properties

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            private set
            {
                // EnableScanButton is computed from IsScanning, so its change must be raised here
                // by hand; SetProperty would notify only IsScanning.
                if (_isScanning != value)
                {
                    _isScanning = value;
                    RaisePropertyChanged(() => IsScanning);
                    RaisePropertyChanged(() => EnableScanButton);
                }
            }
        }
        public bool EnableScanButton
        {
            get
            {
                return !IsScanning;
            }
        }
        public bool IsValidPrinterSelected
        {
            get
            {
                return _isValidPrinterSelected;
            }
            private set
            {
                SetProperty(ref _isValidPrinterSelected, value);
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
        public List<PrinterSelectionListItem> PrinterList
        {
            get
            {
                return _printerList;
            }
            set
            {
                SetProperty(ref _printerList, value);
            }
        }

        public ICommand StartScanCommand
        {
            get
            {
                // Created on first read and reused, so every binding gets the same command
                // instance.
                _startScanCommand = _startScanCommand ?? new MvxCommand(() =>
                {
                    BeginSearchForAvailablePrinters();
                });

                return _startScanCommand;
            }
        }

        public ICommand AcceptPrinterCommand
        {
            get
            {
                _acceptPrinterCommand = _acceptPrinterCommand ?? new MvxCommand(() =>
                {
                    AcceptPrinter();
                });

                return _acceptPrinterCommand;
            }
        }
        #endregion Bindable Properties

        /// <summary>
        /// Runs before Prepare and Initialize, so saved settings are the default selection that
        /// navigation parameters may override.
        /// </summary>
        public PrinterSelectionViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
            SelectedPrinterAddress = Helpers.Settings.PrinterConnectionAddress;
            SelectedPrinterSettings = Helpers.Settings.PrinterConnectionSettings;
            SelectedPrinterConnType = Helpers.Settings.PrinterConnectionType;
            SelectedPrinterName = Helpers.Settings.PrinterName;
            PrinterList = new List<PrinterSelectionListItem>();
        }

        /// <summary>
        /// The subnet search keeps the last matching address: each qualifying IPv4 address on each
        /// up, non-loopback, non-receive-only interface overwrites SubnetAddress, so with two such
        /// interfaces the later one wins.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            // Setup for directed broadcast- we will start directed broadcast on known subnet, 
            // so build Subnet address from our device's IP address
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up && !networkInterface.IsReceiveOnly &&
                        networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        IPv4InterfaceProperties intProps = networkInterface.GetIPProperties().GetIPv4Properties();
                        if (intProps != null && intProps.Index != NetworkInterface.LoopbackInterfaceIndex)
                        {
                            foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    byte[] ipBytes = unicastIPAddressInformation.Address.GetAddressBytes();
                                    if (ipBytes.Length > 2)
                                    {
                                        SubnetAddress = ipBytes[0].ToString() + "." + ipBytes[1].ToString() + "." + ipBytes[2].ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                // Computed after the loop from whatever prefix was found; both addresses describe
                // one /24 network.
                DirectedBroadcastAddress = SubnetAddress + ".255";
                SubnetAddress += ".*";
            }
            catch (Exception)
            {
            }
            // Resolved even when reading the network interfaces failed, so the search still runs.
            try
            {
                _printerService = Mvx.IoCProvider.Resolve<IPrinterDiscoveryService>();
            }
            catch
            {
            }

            // Start looking for printers available
            BeginSearchForAvailablePrinters();

            // Check if a printer is actually connected and set the status text
            TestConnection();
        }

        /// <summary>
        /// Saves all four selection values to settings first and then passes the same values to
        /// SetReturnValue before CallClose, so the caller and later sessions see the same printer.
        /// </summary>
        void AcceptPrinter()
        {
            Helpers.Settings.PrinterConnectionAddress = SelectedPrinterAddress;
            Helpers.Settings.PrinterConnectionSettings = SelectedPrinterSettings;
            Helpers.Settings.PrinterConnectionType = SelectedPrinterConnType;
            Helpers.Settings.PrinterName = SelectedPrinterName;

            SetReturnValue(new Parameters()
            {
                PrinterConnectionAddress = SelectedPrinterAddress,
                PrinterConnectionSettings = SelectedPrinterSettings,
                PrinterConnectionType = SelectedPrinterConnType,
                PrinterName = SelectedPrinterName
            });
            CallClose();
        }

        #region Printer discovery
        /// <summary>
        /// Does nothing while a run is in progress or when no discovery service was resolved, so
        /// repeated scan taps cannot start overlapping runs.
        /// </summary>
        void BeginSearchForAvailablePrinters()
        {
            if (_printerService != null && !IsScanning)
            {
                IsScanning = true;
                // All three searches run at once and report through the same callbacks. Those
                // callbacks can arrive in any order, and each runs alone, so no rebuild of the
                // list loses another's printer.
                _printerService.StartPrinterDiscoveryAsync(PrinterConnTypes.Bluetooth, OnPrinterFound, OnPrinterSearchCompleted, OnPrinterSearchError);
                _printerService.StartPrinterDiscoveryAsync(PrinterConnTypes.IP, OnPrinterFound, OnPrinterSearchCompleted, OnPrinterSearchError);
                _printerService.StartPrinterDiscoveryAsync(PrinterConnTypes.USB, OnPrinterFound, OnPrinterSearchCompleted, OnPrinterSearchError);
            }
        }

        /// <summary>
        /// Synchronized locks on this view model instance, the same lock OnPrinterSearchCompleted
        /// takes, so reading PrinterList and assigning the rebuilt list happen as one step.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void OnPrinterFound(object sender, PrinterInfo printer)
        {
            var newList = new List<PrinterSelectionListItem>();
            // Look if we already have this printer in the list- if we do, remove it (it will be added again with updated values)
            foreach (var printerItem in PrinterList)
            {
                if (printerItem.PrinterConnectionType != printer.PrinterConnectionType ||
                    printerItem.PrinterConnectionAddress != printer.PrinterConnectionAddress)
                {
                    newList.Add(printerItem);
                }
            }
            // Add the printer to the list
            var li = new PrinterSelectionListItem()
            {
                PrinterConnectionAddress = printer.PrinterConnectionAddress,
                PrinterConnectionSettings = printer.PrinterConnectionSettings,
                PrinterConnectionType = printer.PrinterConnectionType,
                Name = printer.PrinterName
            };
            // Each new item is wired to the click handler here because the item itself only raises
            // ItemClicked.
            li.ItemClicked += OnDiscoveredItemClicked;
            newList.Add(li);
            // Assign our new list of discovered items to the bound collection
            PrinterList = newList;
        }

        /// <summary>
        /// Re-selects and re-tests only when the clicked printer differs in address, type or
        /// settings, or when the last test did not mark the selection valid; clicking the current
        /// valid printer does nothing. The name falls back to the address when empty.
        /// </summary>
        void OnDiscoveredItemClicked(object sender, EventArgs e)
        {
            if (!IsConnecting && sender is PrinterSelectionListItem)
            {
                PrinterSelectionListItem li = sender as PrinterSelectionListItem;
                if (li.PrinterConnectionAddress != SelectedPrinterAddress ||
                    li.PrinterConnectionType != SelectedPrinterConnType ||
                    li.PrinterConnectionSettings != SelectedPrinterSettings ||
                    !IsValidPrinterSelected)
                {
                    SelectedPrinterAddress = li.PrinterConnectionAddress;
                    SelectedPrinterConnType = li.PrinterConnectionType;
                    SelectedPrinterSettings = li.PrinterConnectionSettings;
                    SelectedPrinterName = string.IsNullOrEmpty(li.Name) ? li.PrinterConnectionAddress : li.Name;
                    TestConnection();
                }
            }
        }

        /// <summary>
        /// Also passed to CheckPrinterConnectionAsync as its error callback, so search and
        /// connection failures share the status line, coloured by error type.
        /// </summary>
        void OnPrinterSearchError(object sender, string errorMessage,
                                         PrinterErrorType errType)
        {
            StatusMessageColor = ZebraPrinterService.StatusTextColor(errType);
            StatusMessageText = errorMessage;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        void OnPrinterSearchCompleted(object sender, PrinterConnTypes connectionType,
                                     List<PrinterInfo> printersFound)
        {
            // A completed search replaces every entry of its connection type with its results, so
            // printers no longer found drop out. Entries of other types keep their places at the
            // front.
            var newList = new List<PrinterSelectionListItem>();
            // Remove any printers in the list of this type- they will be re-added if they still are found
            foreach (var printerItem in PrinterList)
            {
                if (printerItem.PrinterConnectionType != connectionType)
                {
                    newList.Add(printerItem);
                }
            }
            // Go through the printers found and add them back to the list
            foreach (PrinterInfo printer in printersFound)
            {
                var li = new PrinterSelectionListItem()
                {
                    PrinterConnectionAddress = printer.PrinterConnectionAddress,
                    PrinterConnectionSettings = printer.PrinterConnectionSettings,
                    PrinterConnectionType = printer.PrinterConnectionType,
                    Name = printer.PrinterName
                };
                li.ItemClicked += OnDiscoveredItemClicked;
                newList.Add(li);
                
            }
            // Assign our new list of discovered items to the bound collection
            PrinterList = newList;
            // Only consider the search completed if this was a bluetooth search ( since we look for USB and IP constantly
            if (connectionType == PrinterConnTypes.Bluetooth)
            {
                IsScanning = false;
            }

            // Auto-selects the first list entry only when no address is selected yet, e.g. on
            // first use with empty settings; an existing selection is never replaced here.
            if (string.IsNullOrEmpty(SelectedPrinterAddress) && PrinterList.Count > 0)
            {
                SelectedPrinterAddress = PrinterList[0].PrinterConnectionAddress;
                SelectedPrinterConnType = PrinterList[0].PrinterConnectionType;
                SelectedPrinterSettings = PrinterList[0].PrinterConnectionSettings;
                SelectedPrinterName = string.IsNullOrEmpty(PrinterList[0].Name) ? PrinterList[0].PrinterConnectionAddress : PrinterList[0].Name;
                TestConnection();
            }
        }

        #endregion Printer discovery

        #region Printer Connecttion Testing
        /// <summary>
        /// Ignored when the parameter or its address is null or empty, leaving the selection loaded
        /// from settings in the constructor. An empty name falls back to the address.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            if (parameter != null && !string.IsNullOrEmpty(parameter.PrinterConnectionAddress))
            {
                SelectedPrinterConnType = parameter.PrinterConnectionType;
                SelectedPrinterAddress = parameter.PrinterConnectionAddress;
                SelectedPrinterSettings = parameter.PrinterConnectionSettings;
                SelectedPrinterName = string.IsNullOrEmpty(parameter.PrinterName) ? parameter.PrinterConnectionAddress : parameter.PrinterName;
            }
        }

        /// <summary>
        /// Clears IsValidPrinterSelected before the test starts, so a previous success never
        /// carries over to a newly chosen printer.
        /// </summary>
        void TestConnection()
        {
            IsConnecting = true;
            // Accept waits for this printer's own test.
            IsValidPrinterSelected = false;
            ZebraPrinterService.Current.CheckPrinterConnectionAsync(SelectedPrinterAddress, SelectedPrinterSettings,
                SelectedPrinterConnType, OnPrinterSearchError, OnPrinterStatusComplete);
        }

        /// <summary>
        /// ConnectionText decides the result: when it is non-empty it is shown and the printer
        /// counts as valid; otherwise StatusText is shown and the selection stays invalid.
        /// </summary>
        void OnPrinterStatusComplete(object sender, CurrentPrinterStatus printerStatus)
        {
            StatusMessageText = string.IsNullOrEmpty(printerStatus.ConnectionText)
                              ? printerStatus.StatusText : printerStatus.ConnectionText;
            StatusMessageColor = printerStatus.TextColor;
            IsValidPrinterSelected = !string.IsNullOrEmpty(printerStatus.ConnectionText);
            IsConnecting = false;
        }
        #endregion Printer Connecttion Testing

        /// <summary>
        /// A bound list row; its ClickedCommand raises ItemClicked with the item itself as sender,
        /// which OnDiscoveredItemClicked relies on to read the row's values.
        /// </summary>
        public class PrinterSelectionListItem
        {
            readonly MvxCommand _clickedCommand;
            public ICommand ClickedCommand => _clickedCommand;

            public PrinterSelectionListItem()
            {
                _clickedCommand = new MvxCommand(() =>
                {
                    OnItemClicked();
                });
            }

            public event EventHandler ItemClicked;
            void OnItemClicked()
            {
                ItemClicked?.Invoke(this, new EventArgs());
            }

            public string PrinterConnectionAddress { get; set; }
            public string PrinterConnectionSettings { get; set; }
            public PrinterConnTypes PrinterConnectionType { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Longer label for the connection type; a value not listed in the switch gives an
            /// empty string.
            /// </summary>
            public string TypeNameLong
            {
                get
                {
                    var result = string.Empty;
                    switch (PrinterConnectionType)
                    {
                        case PrinterConnTypes.Bluetooth:
                            result = "Buetooth";
                            break;
                        case PrinterConnTypes.DirectedBroadcast:
                            result = "Direct Broadcast";
                            break;
                        case PrinterConnTypes.IP:
                            result = "Network";
                            break;
                        case PrinterConnTypes.LocalBroadcast:
                            result = "Local Broadcast";
                            break;
                        case PrinterConnTypes.Multicast:
                            result = "MultiCast";
                            break;
                        case PrinterConnTypes.NoConnection:
                            result = "NotSet";
                            break;
                        case PrinterConnTypes.SerialPort:
                            result = "Serial Port";
                            break;
                        case PrinterConnTypes.USB:
                            result = "USB";
                            break;
                    }
                    return result;
                }
            }
            /// <summary>
            /// Short label used by ToString; a value not listed in the switch gives an empty
            /// string.
            /// </summary>
            public string TypeNameShort
            {
                get
                {
                    var result = string.Empty;
                    switch (PrinterConnectionType)
                    {
                        case PrinterConnTypes.Bluetooth:
                            result = "BT";
                            break;
                        case PrinterConnTypes.DirectedBroadcast:
                            result = "DirectB";
                            break;
                        case PrinterConnTypes.IP:
                            result = "IP";
                            break;
                        case PrinterConnTypes.LocalBroadcast:
                            result = "LocalB";
                            break;
                        case PrinterConnTypes.Multicast:
                            result = "MultiCast";
                            break;
                        case PrinterConnTypes.NoConnection:
                            result = "NotSet";
                            break;
                        case PrinterConnTypes.SerialPort:
                            result = "Serial";
                            break;
                        case PrinterConnTypes.USB:
                            result = "USB";
                            break;
                    }
                    return result;
                }
            }

            public override string ToString()
            {
                return TypeNameShort + ": " + Name + ":" + PrinterConnectionAddress;
            }
        }
        /// <summary>
        /// The four values match those saved in AcceptPrinter, so a caller can pass back a previous
        /// result to preselect that printer.
        /// </summary>
        public class Parameters : BaseViewParameters
        {
            public string PrinterConnectionAddress { get; set; }
            public string PrinterConnectionSettings { get; set; }
            public PrinterConnTypes PrinterConnectionType { get; set; }
            public string PrinterName { get; set; }
        }
    }
}
