/*
 * Shows the state of the label printer and the barcode scanner and lets the user choose either
 * one. The constructor subscribes to App's scanner state and barcode events, and ViewDestroy drops
 * both subscriptions when the view finishes. Initialize builds the printer description from
 * Settings, starts a printer check whose callbacks fill in status text and colour, and then fills
 * in the scanner description and status from App's current scanner type and state. Choosing a
 * printer or scanner opens a selection screen, writes its result to Settings and refreshes the
 * matching status.
 */
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;
using System;
using System.Threading.Tasks;
using Settings = DeliveryPlus.Core.Helpers.Settings;

namespace DeliveryPlus.Core.ViewModels
{
	public class DeviceDetailsViewModel : BaseViewModel<BaseViewParameters, object>
	{
		private string _scannerStatus;
		private string _scannerConnectionStatus;
		private bool _isScannerSelectAvaialble;
		private string _scannerConnectionDescription;
		private MvxCommand _selectBluetoothScannerCommand;
		private string _lastBarcode;
		private string _printerConnectionStatus;
		private string _printerConnectionDescription;
		private MvxColor _printerStatusTextColor;
		private MvxCommand _selectPrinterCommand;

		#region overrides 
		public override bool ViewSupportsScanner => true;
		#endregion

		#region Properties

		public string ScannerStatus
		{
			get => _scannerStatus;
			set => SetProperty(ref _scannerStatus, value);
		}

		public string ScannerConnectionStatus
		{
			get => _scannerConnectionStatus;
			set => SetProperty(ref _scannerConnectionStatus, value);
		}

		public bool IsScannerSelectAvailable
		{
			get => _isScannerSelectAvaialble;
			private set => SetProperty(ref _isScannerSelectAvaialble, value);
		}

		public string ScannerConnectionDescription
		{
			get => _scannerConnectionDescription;
			set => SetProperty(ref _scannerConnectionDescription, value);
		}

		public MvxCommand SelectBluetoothScannerCommand
		{
			get
			{
				// Created on first read and then reused, so every binding sees the same command
				// object.
				_selectBluetoothScannerCommand = _selectBluetoothScannerCommand ?? new MvxCommand(() => SelectBluetoothScanner());
                return _selectBluetoothScannerCommand;
			}
		}

		public string LastBarcode
		{
			get => _lastBarcode;
			set => SetProperty(ref _lastBarcode, value);
		}
		public string PrinterConnectionStatus
		{
			get => _printerConnectionStatus;
			set => SetProperty(ref _printerConnectionStatus, value);
		}

		public string PrinterConnectionDescription
		{
			get => _printerConnectionDescription;
			set => SetProperty(ref _printerConnectionDescription, value);
		}

		public MvxColor PrinterStatusTextColor
		{
			get => _printerStatusTextColor;
			set => SetProperty(ref _printerStatusTextColor, value);
		}

		public MvxCommand SelectPrinterCommand
		{
			get
			{
				_selectPrinterCommand = _selectPrinterCommand ?? new MvxCommand(() => SelectPrinter());
                return _selectPrinterCommand;
			}
		}


		#endregion

		public DeviceDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService)
		{
			// Text fields start as empty strings so bindings show blanks, not nulls, until
			// Initialize fills them.
			_scannerStatus = string.Empty;
			_scannerConnectionDescription = string.Empty;
			_printerConnectionDescription = string.Empty;
			_printerConnectionStatus = string.Empty;
			_isScannerSelectAvaialble = false;

			// Both handlers are detached when the view is destroyed.
			App.ScannerStateChanged += App_ScannerStateChanged;
			App.BarcodeScanned += App_BarcodeScanned;
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// When viewFinishing is false the handlers stay attached, so this same instance keeps
			// getting scanner events.
			if (viewFinishing)
			{
				App.BarcodeScanned -= App_BarcodeScanned;
				App.ScannerStateChanged -= App_ScannerStateChanged;
			}
			base.ViewDestroy(viewFinishing);
		}

		/// <summary>
		/// Looks up the scan in the shared BarcodeList by id, shows its data and removes the entry
		/// so it is consumed. An id that is not found is ignored, and the result is a completed
		/// task holding true in both cases.
		/// </summary>
		private Task<bool> App_BarcodeScanned(Guid barcodeId)
		{
			var item = BarcodeList.GetBarcodeItem(barcodeId);
			if (item != null)
			{
				LastBarcode = item.BarcodeData;
				BarcodeList.RemoveBarcodeItem(barcodeId);
			
			}
			return Task.FromResult(true);
		}

		~DeviceDetailsViewModel()
		{
			App.ScannerStateChanged -= App_ScannerStateChanged;
		}

		/// <summary>
		/// Any state not listed shows "Unknown". The connection text is rebuilt afterwards so both
		/// lines change together.
		/// </summary>
		private void App_ScannerStateChanged(ScanerState newState)
		{
			switch (newState)
			{
				case ScanerState.Busy:
					ScannerStatus = "Scanner Busy.";
					break;
				case ScanerState.NotAvailable:
					ScannerStatus = "Scanner not found";
					break;
				case ScanerState.Off:
					ScannerStatus = "Scanner Off";
					break;
				case ScanerState.On:
					ScannerStatus = "Scanner Idle";
					break;
				default:
					ScannerStatus = "Unknown";
					break;
			}

			SetScannerConnectionStatus();
		}


		public override void Prepare(BaseViewParameters parameter)
		{
		}

		private async void SelectPrinter()
		{
			var vm = await _navigationService.Navigate<PrinterSelectionViewModel, PrinterSelectionViewModel.Parameters,
														PrinterSelectionViewModel.Parameters>(null);
			// A null result means the user left without choosing, and Settings are then left
			// untouched.
			if (vm != null)
			{
				Settings.PrinterConnectionType = vm.PrinterConnectionType;
				Settings.PrinterConnectionAddress = vm.PrinterConnectionAddress;
				Settings.PrinterConnectionSettings = vm.PrinterConnectionSettings;

				// Runs after all three settings are written, because the check reads them from
				// Settings.
				GetPrinterStatus();
			}
		}

		public override  async Task Initialize()
		{
			await base.Initialize();

			// For example, Bluetooth with address "ADDR" and settings "a\tb" gives "BT:ADDR:a,b",
			// because tabs in the settings become commas.
			PrinterConnectionDescription = ((Settings.PrinterConnectionType == PrinterConnTypes.Bluetooth)
				?"BT:"
				:string.Empty) + Settings.PrinterConnectionAddress +
				(string.IsNullOrEmpty(Settings.PrinterConnectionSettings)
				? string.Empty
				: ":" + Settings.PrinterConnectionSettings.Replace('\t',','));
			// An empty address replaces the text built above.
			if (string.IsNullOrEmpty(Settings.PrinterConnectionAddress))
			{
				PrinterConnectionDescription = "No printer selected.";
			}

			// The printer check is started but not awaited, so the scanner fields are filled at
			// once while the printer result comes later.
			GetPrinterStatus();
			GetScannerStatus();
		}


		private void GetPrinterStatus()
		{
			if (!string.IsNullOrEmpty(Settings.PrinterConnectionAddress))
			{

				// Interim messages come back through OnStatusTextUpdate and the final result
				// through OnStatusComplete. Without an address no check starts and the status
				// stays empty.
				ZebraPrinterService.Current.CheckPrinterStatusAsync(Settings.PrinterConnectionAddress, 
																	Settings.PrinterConnectionSettings,
																	Settings.PrinterConnectionType,
																	OnStatusTextUpdate,
																	OnStatusComplete );
			}
		}

		/// <summary>
		/// For Bluetooth the text is an optional address line followed by the state. For example,
		/// address "ADDR" with state On or Busy gives "BT Addr: ADDR", a newline, then "Scanner
		/// Connected".
		/// </summary>
		private void SetScannerConnectionStatus()
		{
			switch (App.CurrentScannerType)
			{
				case ScannerType.None:
					ScannerConnectionStatus = "Please select new scanner";
					return;
				case ScannerType.InternalZebra:
					ScannerConnectionStatus = App.CurrentScannerState == ScanerState.NotAvailable
						? "Unable to attach to Scanner."
						: string.Empty;
					return;
				case ScannerType.Bluetooth:
					ScannerConnectionStatus = (!string.IsNullOrEmpty(Settings.ScannerConnectionAddress)
						? "BT Addr: " + Settings.ScannerConnectionAddress + Environment.NewLine
						: string.Empty);
					switch (App.CurrentScannerState)
					{
						case ScanerState.NotAvailable:
							// A whitespace-only address still gets the address line above, since
							// that line tests IsNullOrEmpty, yet it reads "No Scanner Selected."
							// here.
							ScannerConnectionStatus += (string.IsNullOrWhiteSpace(Settings.ScannerConnectionAddress)
								? "No Scanner Selected."
								: "Cannot find scanner.");
							return;
						case ScanerState.On:
						case ScanerState.Busy:
							ScannerConnectionStatus += "Scanner Connected";
							return;
						case ScanerState.Off:
							ScannerConnectionStatus += "Scanner Disabled";
							return;
						default:
							ScannerConnectionStatus += "Invalid Scanner State";
							return;
					}

				default:
					ScannerConnectionStatus = string.Empty;
					return;
			}
		}


		/// <summary>
		/// Only the None and Bluetooth types allow a scanner to be chosen. App_ScannerStateChanged
		/// then fills ScannerStatus from the current state and rebuilds the connection text once
		/// more.
		/// </summary>
		private void GetScannerStatus()
		{
			switch (App.CurrentScannerType)
			{
				case ScannerType.None:
					ScannerConnectionDescription = "No Scanner Available.";
					IsScannerSelectAvailable = true;
					break;
				case ScannerType.InternalZebra:
					ScannerConnectionDescription = "Internal Zebra Scanner.";
					IsScannerSelectAvailable = false;
					break;
				case ScannerType.Bluetooth:
					ScannerConnectionDescription = (string.IsNullOrWhiteSpace(Settings.ScannerName)
						? "No Scanner Selected."
						: Settings.ScannerName);
					IsScannerSelectAvailable = true;
					break;
				default:
					ScannerConnectionDescription = "Unknown Scanner Type.";
					IsScannerSelectAvailable = false;
					break;
			}

			SetScannerConnectionStatus();

			App_ScannerStateChanged(App.CurrentScannerState);
		}

		private async void SelectBluetoothScanner()
		{
			var vm = await _navigationService.Navigate<ScannerSelectionViewModel, ScannerSelectionViewModel.Parameters,
													ScannerSelectionViewModel.Parameters>(null);

			if (vm != null)
			{
				Settings.ScannerConnectionAddress = vm.ScannerConnectionAddress;
				Settings.ScannerName = vm.ScannerName;
				// App is told first, so the refresh below reads whatever scanner type and state
				// App now reports.
				App.DefaultScannerChanged();
				GetScannerStatus();
			}
		}


		/// <summary>
		/// The final result swaps the address-based description from Initialize for
		/// Settings.PrinterName.
		/// </summary>
		private void OnStatusComplete(object sender,CurrentPrinterStatus printerStatus)
		{
			PrinterConnectionStatus = printerStatus.StatusText;
			PrinterStatusTextColor = printerStatus.TextColor;
			PrinterConnectionDescription = Settings.PrinterName; 
		}

		/// <summary>
		/// Each interim message replaces the status text, and its colour is taken from the error
		/// type.
		/// </summary>
		private void OnStatusTextUpdate(object sender, string errorMessage, PrinterErrorType errorType)
		{
			PrinterConnectionStatus = errorMessage;
			PrinterStatusTextColor = ZebraPrinterService.StatusTextColor(errorType);

		}
	}
}
