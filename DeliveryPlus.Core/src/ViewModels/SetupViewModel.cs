/*
 * Edits the app's connection, printer and permission settings in a single form. The constructor
 * copies stored values from Settings into backing fields, and the bound properties change only
 * those fields. ValidateAndSaveSettings writes the fields back to Settings only after every check
 * and confirmation passes. Initialize builds a printer description from the stored printer
 * settings and starts a status check; its callbacks later overwrite the description, status text
 * and colour. Each command is created on first access and either runs validation, opens the
 * privacy policy page, or navigates to the about, database statistics or printer detail view.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Color;
using MvvmCross.UI;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Core.ViewModels
{
    public class SetupViewModel : 
        BaseViewModel<BaseViewParameters, object>
    {
        private string _externalIP;
        private int _externalPort;
        private string _internalIP;
        private int _internalPort;
        private string _systemID;
        private bool _autoRetrieveDeliveries;
        private string _printerConnectionDescription;
        private string _printerConnectionStatus;

        private MvxColor _printerStatusTextColor;

        private bool _allowCamera;
        private bool _allowMicrophone;

        /// <summary>
        /// Static fields are initialised before instance field initialisers run, so
        /// IPADDRESS_PATTERN already holds the pattern here even though it is declared below.
        /// </summary>
        Regex ip = new Regex(IPADDRESS_PATTERN);
        static readonly string IPADDRESS_PATTERN = @"^([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])$";

        public string ExternalIP
        {
            get => _externalIP;
            set
            {
                SetProperty(ref _externalIP, value);
            }
        }

        public int ExternalPort
        {
            get => _externalPort;
            set
            {
                SetProperty(ref _externalPort, value);
            }
        }


        public string InternalIP
        {
            get => _internalIP;
            set
            {
                SetProperty(ref _internalIP, value);
            }
        }

        public int InternalPort
        {
            get => _internalPort;
            set
            {
                SetProperty(ref _internalPort, value);
            }
        }


        public string SystemID
        {
            get => _systemID;
            set
            {
                SetProperty(ref _systemID, value);
            }
        }


        public bool AutoRetrieveDeliveries
        {
            get => _autoRetrieveDeliveries;
            set
            {
                SetProperty(ref _autoRetrieveDeliveries, value);
            }
        }

        public string PrinterConnectionDescription
        {
            get => _printerConnectionDescription;
            set
            {
                SetProperty(ref _printerConnectionDescription, value);
            }
        }
        public string PrinterConnectionStatus
        {
            get => _printerConnectionStatus;
            set
            {
                SetProperty(ref _printerConnectionStatus, value);
            }
        }

        public MvxColor PrinterStatusTextColor
        {
            get => _printerStatusTextColor;
            set
            {
                SetProperty(ref _printerStatusTextColor, value);
            }
        }



        public bool AllowCamera
        {
            get => _allowCamera;
            set
            {
                SetProperty(ref _allowCamera, value);
                // CameraBackgroundColor has no backing field and is derived from AllowCamera, so
                // bound views repaint it only when this extra notification is raised.
                RaisePropertyChanged(nameof(CameraBackgroundColor));
            }
        }

        public MvxColor CameraBackgroundColor
        {
            // Green while access is allowed, red while it is not.
            get => (this.AllowCamera) ? MvxColors.Green : MvxColors.Red;
        }

        public bool AllowMicrophone
        {
            get => _allowMicrophone;
            set
            {
                SetProperty(ref _allowMicrophone, value);
                // As with the camera, the colour is derived from the flag and needs its own
                // notification to refresh.
                RaisePropertyChanged(nameof(MicrophoneBackgroundColor));
            }
        }

        public MvxColor MicrophoneBackgroundColor
        {
            get => (this.AllowMicrophone) ? MvxColors.Green : MvxColors.Red;
        }

        private MvxCommand _validateAndSaveCommand;
        public ICommand ValidateAndSaveCommand
        {
            get
            {
                // The command is created on the first read and reused afterwards, so every binding
                // gets the same instance; the other commands below follow the same pattern.
                _validateAndSaveCommand = _validateAndSaveCommand ?? new MvxCommand(() => ValidateAndSaveSettings());
                return _validateAndSaveCommand;
            }
        }

        private MvxCommand _openPrivacyPolicyCommand;
        public ICommand OpenPrivacyPolicyCommand
        {
            get
            {
                _openPrivacyPolicyCommand = _openPrivacyPolicyCommand ?? new MvxCommand(() => OpenPrivacyPolicy());
                return _openPrivacyPolicyCommand;
            }
        }

        private MvxCommand _showAboutCommand;
        public ICommand ShowAboutCommand
        {
            get
            {
                _showAboutCommand = _showAboutCommand ?? new MvxCommand(() => ShowAbout());
                return _showAboutCommand;
            }
        }

        private MvxCommand _showDBStatusCommand;
        public ICommand ShowDBStatusCommand
        {
            get
            {
                _showDBStatusCommand = _showDBStatusCommand ?? new MvxCommand(() => ShowDBStatus());
                return _showDBStatusCommand;
            }
        }

        private MvxCommand _selectPrinterCommand;
        public ICommand SelectPrinterCommand
        {
            get
            {
                _selectPrinterCommand = _selectPrinterCommand ?? new MvxCommand(() => SelectPrinter());
                return _selectPrinterCommand;
            }
        }

        public SetupViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
            // Fields are set directly rather than through the properties, so no change
            // notifications fire during construction. Later edits stay in these fields until a
            // successful save copies them back to Settings.
            _externalIP = Settings.ExternalIP;
            _internalIP = Settings.InternalIP;
            _externalPort = Settings.ExternalPort;
            _internalPort = Settings.InternalPort;
            _systemID = Settings.SystemID;
            _autoRetrieveDeliveries = Settings.AutoRetrieveDeliveries;
            _allowCamera = Settings.AllowCamera;
            _allowMicrophone = Settings.AllowMicrophone;
        }

        public override async Task Initialize()
        {
            // After the base initialisation, the description is built from three parts: an
            // optional "BT:" prefix, the stored address, and the stored connection settings with
            // tabs turned into commas. For a Bluetooth printer at address P1 with settings "a\tb",
            // the result is "BT:P1:a,b".
            await base.Initialize();

            // Load Printer Connection Info
            PrinterConnectionDescription = ((Settings.PrinterConnectionType ==  PrinterConnTypes.Bluetooth) ? "BT:" : "") +
                Settings.PrinterConnectionAddress +
                ((String.IsNullOrEmpty(Settings.PrinterConnectionSettings)) ? "" : ":" + Settings.PrinterConnectionSettings.Replace('\t',','));
            // With no stored address, the composed text would be only a prefix or a settings
            // fragment, so it is replaced; the status check below then does nothing.
            if (String.IsNullOrEmpty(Settings.PrinterConnectionAddress))
            {
                PrinterConnectionDescription = "No printer selected.";
            }
            // Initialize returns without waiting for the printer; the status fields are filled in
            // whenever one of the callbacks runs.
            GetPrinterStatus();
        }

        private void GetPrinterStatus()
        {
            if (!String.IsNullOrEmpty(Settings.PrinterConnectionAddress))
            {
                // The error callback and the completion callback both set the status text and
                // colour. Only the completion callback also replaces the description, using the
                // stored printer name.
                ZebraPrinterService.Current.CheckPrinterStatusAsync(Settings.PrinterConnectionAddress, Settings.PrinterConnectionSettings, Settings.PrinterConnectionType,
                    new PrinterErrorEvent(OnStatusTextUpdate), new PrinterStatusEvent(OnStatusComplete));
            }

        }

        /// <summary>
        /// Shows the reported status in its reported colour and switches the description from the
        /// composed connection string to Settings.PrinterName.
        /// </summary>
        private void OnStatusComplete(object sender, CurrentPrinterStatus printerStatus)
        {
            PrinterConnectionStatus = printerStatus.StatusText;
            PrinterStatusTextColor = printerStatus.TextColor;
            PrinterConnectionDescription = Settings.PrinterName;

        }

        private void OnStatusTextUpdate(object sender, string errorMessage, PrinterErrorType errorType)
        {
            PrinterConnectionStatus = errorMessage;
            // The colour comes from the service's mapping for the reported error type.
            PrinterStatusTextColor = ZebraPrinterService.StatusTextColor(errorType);
        }


        private async void SelectPrinter()
        {
            await _navigationService.Navigate<DeviceDetailsViewModel, BaseViewParameters>(new BaseViewParameters());

        }

        private async void ShowAbout()
        {
            // The about screen reuses the splash view model, with DisplayingSplash set to false;
            // SplashViewModel.Prepare copies that flag into its field.
            await _navigationService.Navigate<SplashViewModel, SplashParameters>(new SplashParameters() { DisplayingSplash = false });

        }

        private async void ShowDBStatus()
        {
            await _navigationService.Navigate<DBStatisticsViewModel, BaseViewParameters>(new BaseViewParameters());
        }

        /// <summary>
        /// Returns true when the text is a dotted IPv4 address, optionally followed by a colon and
        /// a port that parses as a 32-bit integer. Callers pass only non-empty text, since the
        /// Contains call needs a non-null string.
        /// </summary>
        public bool ValidIP(string IP)
        {
            // IP must be in form nnn.nnn.nnn.nnn or nnn.nnn.nnn.nnn:pppp where pppp must be an integer.
            Boolean validPort = false;
            string portstr = String.Empty;
            string ipstr = String.Empty;
            if (IP.Contains(":"))
            {
                //  Contains a custom port ...
                if (IP.Length > IP.IndexOf(":") + 1)
                {
                    portstr = IP.Substring(IP.IndexOf(":") + 1, IP.Length - (IP.IndexOf(":") + 1));
                }
                int port = 0;
                validPort = Int32.TryParse(portstr, out port);
                ipstr = IP.Substring(0, IP.IndexOf(":"));
            }
            else
            {
                ipstr = IP;
            }
            // The pattern is anchored, so Matches returns at most one match, and zero means the
            // address part is malformed.
            if (ip.Matches(ipstr).Count == 0)
            {
                return false;
            }
            // A colon followed by a missing or unparsable port fails even when the address part is
            // valid; any value that Int32.TryParse accepts passes.
            if ((IP.Contains(":")) & (!validPort))
            {
                return false;
            }
            return true;
        }

        private async void OpenPrivacyPolicy()
        {
            Boolean isOpened = false;
            // A null service and an exception from OpenURL both leave isOpened false. Either way
            // the user sees the alert giving the address to open by hand.
            IFileService v = Mvx.IoCProvider.Resolve<IFileService>();
            if (v != null)
            {
                try
                {
                    v.OpenURL("http://www.vendor.example/DeliveryPlusPrivacyPolicy");
                    isOpened = true;
                }
                catch
                {
                    isOpened = false;
                }
            }
            if (!isOpened)
            {
                await App.DisplayAlertAsync("WARNING", "Unable to open web page." + Environment.NewLine +
                    Environment.NewLine + "Please manually open your web browser and go to:" + Environment.NewLine +
                    "http://www.vendor.example/DeliveryPlusPrivacyPolicy", "OK", "", "");
            }
        }

        async void ValidateAndSaveSettings()
        {
            // At least one address is required. After that, each supplied address is validated on
            // its own, and the first failure shows an alert and returns without saving anything;
            // port numbers are copied as they are.
            if ((String.IsNullOrEmpty(ExternalIP)) && (String.IsNullOrEmpty(InternalIP)))
            {
                await App.DisplayAlertAsync("Missing Data", "At least one IP Address must be provided.", "OK", "", "");
            }
            else
            {
                if ((!String.IsNullOrEmpty(ExternalIP)) && (!ValidIP(ExternalIP)))
                {
                    await App.DisplayAlertAsync("Invalid IP", "External IP is Invalid", "OK", "", "");
                    return;
                }

                if ((!String.IsNullOrEmpty(InternalIP)) && (!ValidIP(InternalIP)))
                {
                    await App.DisplayAlertAsync("Invalid IP", "Internal IP is Invalid", "OK", "", "");
                    return;
                }

                // A missing System ID ends the method after its alert, because the save path sits
                // only in the else branch.
                if (String.IsNullOrEmpty(SystemID))
                {
                    await App.DisplayAlertAsync("Missing Data", "System ID is required." + Environment.NewLine +
                         Environment.NewLine + "Obtain System ID from your IT Department.", "OK", "", "");
                }
                else
                {
                    // valid stays true unless a confirmation dialog returns something other than
                    // OKButton. "Disable" is passed as the OK button text, so only pressing it
                    // lets the save continue; Cancel or a null result abandons the save and keeps
                    // the view open.
                    Boolean valid = true;
                    // Warn User that leaving the microphone toggle set to 'No' will stop them from using voice navigation
                    if (!AllowMicrophone)
                    {
                        DialogButton? k = await App.DisplayAlertAsync("WARNING", "By not allowing microphone access, Voice Delivery will be unavailable." + Environment.NewLine +
                            "Are you sure that you want to disable microphone access?", "Disable", "Cancel", "");
                        valid = (k == DialogButton.OKButton);
                    }

                    // Warn User that leaving the camera toggle set to 'No' will stop them from taking damage pictures.
                    if ((valid) && (!AllowCamera))
                    {
                        // The camera prompt appears only if the microphone prompt was accepted or
                        // was not needed.
                        DialogButton? k = await App.DisplayAlertAsync("WARNING", "By not allowing camera access, emailing photos of damaged product will be unavailable." + Environment.NewLine +
                            "Are you sure that you want to disable camera access?", "Disable", "Cancel", "");
                        valid = (k == DialogButton.OKButton);
                    }

                    // Valid - ok to save.
                    if (valid)
                    {
                        // Edits reach Settings only along this path, once every check and
                        // confirmation above has passed.
                        Settings.ExternalIP = _externalIP;
                        Settings.InternalIP = _internalIP;

                        // Also save the Ports
                        Settings.ExternalPort = _externalPort;
                        Settings.InternalPort = _internalPort;

                        Settings.AutoRetrieveDeliveries = _autoRetrieveDeliveries;
                        Settings.SystemID = _systemID;

                        // SettingsSaved is set to true on every successful save.
                        Settings.SettingsSaved = true;
                        Settings.AllowMicrophone = _allowMicrophone;
                        Settings.AllowCamera = _allowCamera;

                        // The return value is set before closing so that the navigating caller
                        // receives "Saved".
                        SetReturnValue("Saved");
                        await CallClose();
                    }
                }
            }
        }


        /// <summary>
        /// The navigation parameter is not used; the form's state comes from Settings in the
        /// constructor.
        /// </summary>
        public override void Prepare(BaseViewParameters parameter)
        {
        }
    }
}
