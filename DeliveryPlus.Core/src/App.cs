/*
 * Acts as the MvvmCross application object and as a static hub that the rest of the app uses for
 * scanner, voice, dialog and diagnostics features. Initialize registers the services, resolves the
 * scanner, dialog, speech and file services into static fields, wires their events to the static
 * events declared here, and starts an unawaited read of feature flags from the database. Scanner
 * and voice delivery run only when both a user setting and the current view allow them. The
 * setters of EnableScanner, EnableVoice, ViewSupportsScanner and ViewSupportsVoice recompute that
 * pair and call EnableScannerDelivery or EnableSpeechRecognitionDelivery. Scans flow through
 * ProcessBarcode into BarcodeList and out to BarcodeScanned subscribers, and diagnostics are
 * gathered from CollectDiagnosticData subscribers and then saved, emailed or shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeliveryPlus.Core.ViewModels;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using DeliveryPlus.Core.Helpers;
using System.Threading.Tasks;
using DeliveryPlus.Core.Services;
using Plugin.Messaging;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Abstractions;
using DeliveryPlus.Core.CommServer;
using DeliveryPlus.Core.CommServer.Commands;
using System.Collections.Concurrent;
using System.Globalization;

namespace DeliveryPlus.Core
{
    /// <summary>
    /// All state lives in static members, so every caller shares one scanner, speech and dialog
    /// reference whichever App instance is running.
    /// </summary>
    public class App : MvxApplication
    {
        #region Private variables and properties
        /// <summary>
        /// Set by Initialize. While it is null, the state properties report NotAvailable or None
        /// and most scanner helpers below do nothing.
        /// </summary>
        private static DeliveryPlus.Core.Services.IScannerService _scannerService = null;
        /// <summary>
        /// Filled by Initialize or lazily by DialogService. DisplayAlertAsync and ShowToast resolve
        /// their own instance instead of reading this field.
        /// </summary>
        private static DeliveryPlus.Core.Services.IDialogService _dialogService = null;
        private static DeliveryPlus.Core.Services.ISpeechToTextService _speechToTextService = null;
        private static string _photoDir;

        /// <summary>
        /// A fixed en-US culture, so the diagnostics timestamp has the same format whatever the
        /// device locale is.
        /// </summary>
        public static readonly System.Globalization.CultureInfo USCultureFormat = new System.Globalization.CultureInfo("en-US");
        /// <summary>
        /// Backing fields for the flags below. Each setter acts only when the value really changes.
        /// </summary>
        private static bool _enableDiagnostics = false;
        private static bool _viewSupportsDiagnostics = false;
        private static bool _viewSupportsScanner = false;
        private static bool _viewSupportsVoice = false;


        /// <summary>
        /// Resolves the dialog service on first use. If resolution fails it returns null and tries
        /// again on every later access.
        /// </summary>
        private static DeliveryPlus.Core.Services.IDialogService DialogService
        {
            get
            {
                if (_dialogService == null)
                {
                    #region Resolve the IDialogService
                    try
                    {
                        _dialogService = Mvx.IoCProvider.Resolve<DeliveryPlus.Core.Services.IDialogService>();
                    }
                    catch
                    {

                    }
                    #endregion
                }

                return _dialogService;
            }
        }

        public static ISpeechToTextService SpeechToTextService
        {
            get { return _speechToTextService; }
        }

        /// <summary>
        /// Assigned only in Initialize, from the file service.
        /// </summary>
        public static string PhotoDir
        {
            get
            {
                return _photoDir;
            }
            private set
            {
                _photoDir = value;
            }
        }

        public static bool DeliveryInProgress
        {
            get;
            set;
        }

        /// <summary>
        /// EnableStretch, EnableDetailedCommLog, EnableStartOfDayScreen and StretchInterval are set
        /// only by Initialize and LoadControlFlags, from database control rows.
        /// </summary>
        public static bool EnableStretch
        {
            get; private set;
        }

        public static bool EnableDetailedCommLog
        {
            get; private set;
        }

        public static bool EnableStartOfDayScreen
        {
            get; private set;
        }

        public static int StretchInterval
        {
            get; private set;
        }

        public static DateTime LastStretchTime
        {
            get;
            set;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handlers return an awaitable bool. With several subscribers, invoking the multicast
        /// delegate yields only the last handler's result.
        /// </summary>
        public static event BarcodeScannedCallBack BarcodeScanned;
        public static event BarcodeScanCompletedCallBack BarcodeScanCompleted;
        public static event VoiceInputReceivedCallback VoiceInputReceived;
        public static event VoicePickStateChangedCallback VoicePickStateChanged;
        public static event ScanerStateChangedCallback ScannerStateChanged;
        /// <summary>
        /// ExportDiagnosticData raises this with one shared DiagnosticDataListEventArgs and reads
        /// the collected data back from it as soon as the call returns.
        /// </summary>
        public static event CollectDiagnosticDataCallback CollectDiagnosticData;

        // This event is used to update the options menu, called by the properties below
        public static event EventHandler OnRefreshOptionsMenu;

        #endregion

        #region Public static helper functions

        /// <summary>
        /// Falls back to NotAvailable when no scanner service was resolved, so callers need no null
        /// check.
        /// </summary>
        public static DeliveryPlus.Core.Services.ScanerState CurrentScannerState
        {
            get
            {
                if (_scannerService == null)
                    return DeliveryPlus.Core.Services.ScanerState.NotAvailable;

                return _scannerService.CurrentScannerStatus;
            }
        }

        /// <summary>
        /// Falls back to None without a scanner service.
        /// </summary>
        public static DeliveryPlus.Core.Services.ScannerType CurrentScannerType
        {
            get
            {
                if (_scannerService == null)
                    return DeliveryPlus.Core.Services.ScannerType.None;
                return _scannerService.AttachedScannerType;
            }
        }

        /// <summary>
        /// Falls back to NoMicrophone when no speech service was resolved.
        /// </summary>
        public static DeliveryPlus.Core.Services.ListenStatus CurrentVoicePickState
        {
            get
            {
                if (_speechToTextService == null)
                    return DeliveryPlus.Core.Services.ListenStatus.NoMicrophone;

                return _speechToTextService.CurrentListenStatus;
            }
        }

        public static bool EnableDiagnostics
        {
            get
            {
                return _enableDiagnostics;
            }
            set
            {
                // Raises OnRefreshOptionsMenu with a null sender only on a real change.
                // LoadControlFlags resets this to false before reading, so if the flag was true
                // and the database says true again, the menu is refreshed twice.
                if (_enableDiagnostics != value)
                {
                    _enableDiagnostics = value;
                    OnRefreshOptionsMenu?.Invoke(null, new EventArgs());
                }
            }
        }

        public static bool ViewSupportsDiagnostics
        {
            get
            {
                // Needs both flags. For example, a view that supports diagnostics while
                // EnableDiagnostics is false reads as false.
                return _viewSupportsDiagnostics && EnableDiagnostics;
            }
            set
            {
                if (_viewSupportsDiagnostics != value)
                {
                    _viewSupportsDiagnostics = value;
                    OnRefreshOptionsMenu?.Invoke(null, new EventArgs());
                }
            }
        }

        public static bool ViewSupportsScanner
        {
            get
            {
                return _viewSupportsScanner;
            }
            set
            {
                // Delivery goes on only when the user setting, a resolved service and this view
                // flag all agree. A view that switches this to false turns scanning off even while
                // the setting stays on.
                if (_viewSupportsScanner != value)
                {
                    _viewSupportsScanner = value;
                    EnableScannerDelivery(EnableScanner && value);
                }
            }
        }

        public static bool ViewSupportsVoice
        {
            get
            {
                return _viewSupportsVoice;
            }
            set
            {
                // Same pairing for voice: speech listening starts only when EnableVoice and the
                // view flag are both true, and stops otherwise.
                if (_viewSupportsVoice != value)
                {
                    _viewSupportsVoice = value;
                    EnableSpeechRecognitionDelivery( EnableVoice && ViewSupportsVoice);
                }
            }
        }

        public static bool EnableScanner
        {
            get
            {
                // Combines the persisted setting with the presence of the service, so with no
                // scanner service this is false even when the setting is on.
                return (Settings.UseScanner && _scannerService != null);
            }
            set
            {
                // Compares against the stored setting, not the getter, so the setting is saved
                // even without a scanner service. EnableScannerDelivery then does nothing.
                if (Settings.UseScanner != value)
                {
                    Settings.UseScanner = value;
                    EnableScannerDelivery(EnableScanner && ViewSupportsScanner);
                }
            }
        }

        public static bool EnableVoice
        {
            get
            {
                // Also requires the speech service to report that it can recognize, so a device
                // without recognition reads false whatever the setting.
                return (Settings.UseVoice && (SpeechToTextService != null && SpeechToTextService.CanRecognize));
            }
            set
            {
                if (Settings.UseVoice != value)
                {
                    Settings.UseVoice = value;
                    EnableSpeechRecognitionDelivery(EnableVoice && ViewSupportsVoice);
                }
            }
        }

        #endregion
        public override void Initialize()
        {
            // Registers each creatable class in this assembly whose name ends in Service against
            // its interfaces, as a singleton built on first use. The Resolve calls below can
            // depend on these registrations, so this runs first.
            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            #region Check if the user has to re-accept the Privacy Policy
            try
            {
                var versionService = Mvx.IoCProvider.Resolve<IVersionService>();
                if (versionService != null)
                {
                    // A stored policy version that differs from the one reported now clears
                    // acceptance, which makes AppStart open the privacy policy screen. If the
                    // check throws, acceptance is left as it was.
                    if (versionService.Version() != Settings.PrivacyPolicyVersion)
                    {
                        // User has to reaccept
                        Settings.PrivacyPolicyAccepted = false;
                        Settings.PrivacyPolicyVersion = versionService.Version();
                    }
                }
            }
            catch (Exception)
            {

            }
            #endregion

            // AppStart picks the first screen from PrivacyPolicyAccepted, which the block above
            // may just have cleared.
            RegisterCustomAppStart<AppStart>();

            //Register with the scanner events
            #region Register with the Scanner Service Events

            try
            {
                // The handler is subscribed inside this null check, so calling Initialize again
                // does not attach it a second time.
                if (_scannerService == null)
                {
                    _scannerService = Mvx.IoCProvider.Resolve<IScannerService>();
                    if (_scannerService != null)
                    {
                        // The handler is subscribed before InitializeScanner, so no state change
                        // raised during initialization is missed. The call below then republishes
                        // the current state to listeners.
                        _scannerService.ScannerStateChanged += OnScannerStateChanged;
                        _scannerService.InitializeScanner(Settings.ScannerConnectionAddress);
                        // Scanning is switched on only if both the setting and the current view
                        // allow it; otherwise it is explicitly disabled after initialization.
                        EnableScannerDelivery(EnableScanner && ViewSupportsScanner);
                        OnScannerStateChanged(_scannerService.CurrentScannerStatus);
                    }
                }
            }
            catch (Exception)
            {
            }
            #endregion

            #region Resolve the IDialogService
            try
            {
                if (_dialogService == null)
                {
                    _dialogService = Mvx.IoCProvider.Resolve<DeliveryPlus.Core.Services.IDialogService>();
                }
            }
            catch
            {

            }
            #endregion

            #region Resolve the Voice Pick Service
            try
            {
                if (SpeechToTextService == null)
                    _speechToTextService = Mvx.IoCProvider.Resolve<DeliveryPlus.Core.Services.ISpeechToTextService>();
                if (SpeechToTextService != null)
                {
                    // Recognized phrases go on to VoiceInputReceived, and listen status changes go
                    // to VoicePickStateChanged, through the handlers below.
                    SpeechToTextService.SpeechReceived += OnSpeechReceived;
                    SpeechToTextService.ListenStatusChanged += OnSpeechServiceListenStatusChanged;
                }
            }
            catch
            {

            }
            #endregion

            // Get the photo directory for application
            #region Resolve the File helper service to retrieve stored data
            try
            {
                // Looked up only while empty, so a directory obtained earlier is kept. If the file
                // service is missing or throws, PhotoDir stays unset.
                if (string.IsNullOrEmpty(PhotoDir))
                {
                    var fileHelper = Mvx.IoCProvider.Resolve<IFileService>();
                    if (fileHelper != null)
                        PhotoDir = fileHelper.GetPhotoDir();
                }
            }
            catch
            {

            }
            #endregion

            // These defaults stay in force if the database read in LoadControlFlags fails or is
            // still pending. That call is not awaited, so the flags may switch after Initialize
            // returns.
            EnableDetailedCommLog = false;
            EnableStartOfDayScreen = false;
            EnableStretch = false;
            EnableDiagnostics = false;
            StretchInterval = 0;
            // The stretch timing is measured from this point.
            LastStretchTime = DateTime.Now;
            LoadControlFlags();
            DeliveryInProgress = false;
        }

        /// <summary>
        /// Failures are swallowed. All flags are reset first, so a missing row or an exception
        /// leaves features off, with StretchInterval at 0.
        /// </summary>
        public async static Task LoadControlFlags()
        {
            EnableDetailedCommLog = false;
            EnableStartOfDayScreen = false;
            // These assignments go through the EnableDiagnostics setter, so each real change here
            // fires OnRefreshOptionsMenu.
            EnableDiagnostics = false;
            EnableStretch = false;
            StretchInterval = 0;
            try
            {
                // The reads run one after another. If one throws, the flags read so far are kept
                // and the rest stay at the defaults above. For example, a failure on the third
                // read keeps EnableStretch and StretchInterval, while EnableDetailedCommLog,
                // EnableStartOfDayScreen and EnableDiagnostics stay false.
                var control = await DeliveryPlusDB.GetControl("EnableStretchWarning");
                EnableStretch = (control != null && control.bValue);
                control = await DeliveryPlusDB.GetControl("StretchWarningInterval");
                // A missing row gives an interval of 0.
                StretchInterval = control == null ? 0 : control.iValue;
                control = await DeliveryPlusDB.GetControl("EnableDetailCommLog");
                EnableDetailedCommLog = (control != null && control.bValue);
                control = await DeliveryPlusDB.GetControl("DisableStartOfDayScreen");
                // This row stores the inverse. A bValue of false enables the screen, true disables
                // it, and a missing row also leaves it disabled.
                EnableStartOfDayScreen = (control != null && !control.bValue);
                control = await DeliveryPlusDB.GetControl("EnableEmailToSupport");
                EnableDiagnostics = (control != null && control.bValue);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Every exception, including any from the
        /// prompt, is caught inside.
        /// </summary>
        public async static void VerifyBluetoothScanner()
        {
            // Only do this if the attached scanner is Bluetooth
            try
            {
                if (_scannerService != null && _scannerService.AttachedScannerType == ScannerType.Bluetooth)
                {
                    bool matchingScannerFound = false;
                    List<ScannerDeviceData> scannerList = _scannerService.GetAvailableDevices();
                    // A stored address that matches no available device is cleared together with
                    // the scanner name. With no stored address, matchingScannerFound stays false.
                    if (!string.IsNullOrWhiteSpace(Settings.ScannerConnectionAddress))
                    {
                        foreach (ScannerDeviceData item in scannerList)
                        {
                            if (item.Address == Settings.ScannerConnectionAddress)
                            {
                                matchingScannerFound = true;
                                break;
                            }
                        }
                        if (!matchingScannerFound)
                        {
                            Settings.ScannerConnectionAddress = string.Empty;
                            Settings.ScannerName = string.Empty;
                        }
                    }

                    // Prompt to use the Bluetooth scanner as the scanner
                    if (!matchingScannerFound && scannerList.Count == 1)
                    {
                        // The prompt appears only when nothing matched and exactly one device is
                        // available, which includes the case where no address was stored. Zero or
                        // several devices give no prompt. Only an OKButton result connects, and a
                        // null result (no dialog service) counts as declining.
                        if (await DisplayAlertAsync("Scanner Selection",
                            "An internal Zebra scanner was not found, but a Bluetooth device named " + scannerList[0].Name + " was found."
                            + Environment.NewLine + Environment.NewLine
                            + "Would you like to connect to that device as a scanner?", "Yes", "No") == DialogButton.OKButton)
                        {
                            Settings.ScannerConnectionAddress = scannerList[0].Address;
                            Settings.ScannerName = scannerList[0].Name;
                            // The scanner is reinitialized right away with the newly stored
                            // address.
                            _scannerService.InitializeScanner(Settings.ScannerConnectionAddress);
                        }
                    }
                }
            }
            catch
            {

            }

        }

        private void OnScannerStateChanged(ScanerState newState)
        {
            // Relays the service's state change to subscribers of the static event. With no
            // subscribers, the change is dropped.
            ScannerStateChanged?.Invoke(newState);
        }

        private void OnSpeechServiceListenStatusChanged(object sender, ListenStatus result)
        {
            VoicePickStateChanged?.Invoke(result);
        }

        private void OnHypothesisGenerated(object sender, List<string> results)
        {
        }

        /// <summary>
        /// With no VoiceInputReceived subscriber the phrase is dropped.
        /// </summary>
        private async void OnSpeechReceived(object sender, List<string> results)
        {
            // With several subscribers, only the task returned by the last one is awaited.
            var received = VoiceInputReceived?.Invoke(results);
            if (received != null)
                await received;
        }

        public static void WarningBeep()
        {
            // Goes through the lazily resolved DialogService, so no beep sounds when no dialog
            // service can be resolved.
            if (DialogService != null)
            {
                DialogService.WarningBeep();
            }
        }

        public static void EnableScannerDelivery(bool enabled)
        {
            if (_scannerService != null)
            {
                // An uninitialized scanner is initialized with the stored address, and that call
                // skips the reset branch. An initialized scanner that reports NotAvailable is
                // reset, but only when enabling.
                if (!_scannerService.IsInitialized)
                {
                    _scannerService.InitializeScanner(Settings.ScannerConnectionAddress);
                }
                else if (enabled && CurrentScannerState == ScanerState.NotAvailable)
                {
                    ResetScanner();
                }
                // Runs in every case, so the requested on or off state is applied after any
                // initialization or reset.
                _scannerService.EnableScanning(enabled);
            }
        }

        /// <summary>
        /// Declared async void, so the property setters that call it do not wait for the toast.
        /// Enabling starts listening before the toast is awaited; disabling stops listening without
        /// a toast.
        /// </summary>
        private async static void EnableSpeechRecognitionDelivery(bool enabled)
        {
            if (_speechToTextService != null)
            {
                if (enabled)
                {
                    _speechToTextService.Listen();
                    await ShowToast("Listening for Voice Deliveries");
                }
                else
                    _speechToTextService.StopListening();
            }
        }

        public static void PauseScanner()
        {
            if (_scannerService != null)
            {
                if (!_scannerService.IsInitialized)
                {
                    // The scanner is initialized first if needed, so OnPause reaches an
                    // initialized service. ResumeScanner makes no such check.
                    _scannerService.InitializeScanner(Settings.ScannerConnectionAddress);
                }
                _scannerService.OnPause();
            }
        }

        public static void ResumeScanner()
        {
            if (_scannerService != null)
            {
                _scannerService.OnResume();
            }
        }

        public static void RunCommandInBackground(string command)
        {
            // Fire-and-forget on the thread pool. The caller gets no task back and never learns
            // whether the command ran, and the try also covers CreateCommand.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    // Ignore any errors
                    await ActiveCommandRepository.RunCommand(ActiveCommandRepository.CreateCommand(command));
                }
                catch(Exception)
                {

                }
            });
        }

        public static void ResetScanner()
        {
            // Resets only when the user setting is on as well. EnableScanner already implies that
            // a service was resolved.
            if(_scannerService != null && EnableScanner)
            {
                _scannerService.ResetScanner();
            }
        }

        public static void DefaultScannerChanged()
        {
            try
            {
                // Scanning is stopped before reinitializing with the newly chosen address, then
                // re-enabled only if both the setting and the current view allow it. Any exception
                // ends the method silently.
                _scannerService.EnableScanning(false);
                _scannerService.InitializeScanner(Settings.ScannerConnectionAddress);
                EnableScannerDelivery(EnableScanner && ViewSupportsScanner);
            }
            catch
            {

            }
        }

        public static async void ExportDiagnosticData()
        {
            var emailBody = string.Empty;
            var fileName = string.Empty;
            var screenshotFileName = string.Empty;
            // Nothing is collected unless the first prompt returns OKButton. A null result, when
            // no dialog service resolves, also ends the method.
            if (await DisplayAlertAsync("Diagnostics", "Would you like to send diagnostic app data?", "Yes", "No") == DialogButton.OKButton)
            {
                List<string> DiagnosticData = new List<string>();
                // Email is used only when the EnableEmailToSupport row is true and the messaging
                // plugin reports that an email client can send.
                var EnableEmailControl = await DeliveryPlusDB.GetControl("EnableEmailToSupport");
                // Check to see if the end user has configured an email client
                var EnableEmail = (EnableEmailControl != null && EnableEmailControl.bValue && CrossMessaging.Current.EmailMessenger.CanSendEmail);
                DiagnosticDataListEventArgs DiagnosticsArgs = new DiagnosticDataListEventArgs();

                CollectDiagnosticData?.Invoke(null, DiagnosticsArgs);

                if (DiagnosticsArgs.IsDataAvailable)
                {
                    // The timestamp uses the fixed en-US culture.
                    DiagnosticData.Add("Diagnostic Data Generated @ " + DateTime.Now.ToString(USCultureFormat));
                    foreach (var items in DiagnosticsArgs.GetAllDiagnosticData())
                    {
                        // Each screen contributes a name line, a blank line, its text framed by
                        // start and end markers (or a no-data line), and another blank line.
                        DiagnosticData.Add("Screen name " + (string.IsNullOrEmpty(items.ScreenName) ? "not set." : items.ScreenName));
                        DiagnosticData.Add(string.Empty);
                        if (items.DiagnosticText.Count > 0)
                        {
                            DiagnosticData.Add("**** Start of Diagnostic Data for " + items.ScreenName + " ****");
                            DiagnosticData.AddRange(items.DiagnosticText);
                            DiagnosticData.Add("**** End of Diagnostic Data for " + items.ScreenName + " ****");
                        }
                        else
                        {
                            DiagnosticData.Add("No diagnostic data available.");
                        }
                        DiagnosticData.Add(string.Empty);
                    }

                    // Save the file
                    IFileService fileHelper = null;
                    try
                    {
                        fileHelper = Mvx.IoCProvider.Resolve<IFileService>();
                    }
                    catch (Exception)
                    {

                    }
                    if (fileHelper != null)
                    {
                        // If the file service is missing, fileName stays empty, which selects the
                        // in-body fallback below.
                        fileName = await fileHelper.SaveTextAsync("POD_Diag.txt", DiagnosticData.ToArray());
                        screenshotFileName = fileHelper.SaveScreenshot("DiagScreen.jpg");
                    }


                    if (string.IsNullOrEmpty(fileName))
                    {
                        //File could not be saved, fall back to messaging with the data directly in the mail body
                        foreach (var line in DiagnosticData)
                        {
                            emailBody += line + Environment.NewLine;
                        }
                    }
                    // Once data exists this always holds: the header line makes emailBody
                    // non-empty whenever fileName is empty.
                    if (!string.IsNullOrEmpty(emailBody) || !string.IsNullOrEmpty(fileName))
                    {
                        // There are three outcomes. With email available, the data goes inline
                        // when no file was saved, or the text file and any screenshot are attached
                        // when one was. Without email, an alert either names the saved file or
                        // shows the data itself.
                        if (EnableEmail)
                        {
                            //Send the text as an email
                            var email = new EmailMessageBuilder()
                                   .To("support@deliveryapp.example")
                                   .Subject("Delivery Plus Diagnostic Log");
                            if (string.IsNullOrEmpty(fileName))
                            {
                                email = email.Body("Diagnostic log generated from unit ID : " + Settings.UnitID.ToString()
                                    + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, DiagnosticData));
                            }
                            else
                            {
                                email = email.Body("Diagnostic log generated from unit ID : " + Settings.UnitID.ToString()).WithAttachment(fileName, "text/plain");
                                if (!string.IsNullOrEmpty(screenshotFileName))
                                {
                                    email = email.WithAttachment(screenshotFileName, "jpeg");
                                }
                            }
                            try
                            {
                                CrossMessaging.Current.EmailMessenger.SendEmail(email.Build());
                            }
                            catch (Exception ex)
                            {
                                // A send failure is only written to the console; the user sees no
                                // alert.
                                System.Console.WriteLine("Exception " + ex.ToString());
                            }

                        }
                        else if (!string.IsNullOrEmpty(fileName))
                        {
                            await DisplayAlertAsync("Diagnostics", "Diagnostic data saved to file " + fileName, "OK");
                        }
                        else
                        {
                            await DisplayAlertAsync("Diagnostics", emailBody, "OK");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the passed barcodeData to a list and then calls the BarcodeScanned callback for it.
        /// If it was handled, the BarcodeScanned callback is also called for each unprocessed barcode in the list.
        /// </summary>
        /// <param name="barcodeData"></param>
        /// <returns>true if the barcode was successfully processed, false otherwise</returns>
        public static async Task<bool> ProcessBarcode(string barcodeData)
        {
            bool retVal = false;
            // Blank or whitespace input returns false without queuing anything and without raising
            // BarcodeScanCompleted.
            if (!string.IsNullOrWhiteSpace(barcodeData))
            {
                // Queued before the event is raised, so handlers receive an id they can look up in
                // BarcodeList.
                Guid barcodeId = BarcodeList.AddBarcodeToList(barcodeData);

                if (BarcodeScanned != null)
                {
                    // raise the event only if the it has a subscriber
                    retVal = await BarcodeScanned.Invoke(barcodeId);
                    // Only a handled scan triggers the retry pass. For example, if an earlier scan
                    // A is still queued and not marked processing, and the new scan B is handled,
                    // the event is raised again for A. A's result is ignored, and retVal reflects
                    // B alone.
                    if (retVal)
                    {
                        // The event has been handled
                        System.Console.WriteLine("Processed Barcode " + barcodeId.ToString());
                        var unprocessedBarcodeIds = BarcodeList.GetUnprocessedBarcodeIds();
                        // Fire the subscribers for any unprocessed barcodes.
                        foreach (Guid unprocessedBarcodeId in unprocessedBarcodeIds)
                        {
                            await BarcodeScanned.Invoke(unprocessedBarcodeId);
                        }
                    }
                }
                // Raised after the scan has been offered, whether or not any handler accepted it.
                BarcodeScanCompleted?.Invoke();
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when no dialog service can be resolved.
        /// </summary>
        public static async Task<DialogButton?> DisplayAlertAsync(string Title, string Message, string Button1Text, string Button2Text = "", string Button3Text = "")
        {
            IDialogService dlgService = null;
            try
            {
                // Resolved on every call rather than through the cached DialogService property.
                dlgService = Mvx.IoCProvider.Resolve<IDialogService>();
            }
            catch
            {

            }

            return dlgService == null ? null : await dlgService.DisplayAlertAsync(Title, Message, Button1Text, Button2Text, Button3Text);
        }

        public static async Task ShowToast(string Message)
        {
            IDialogService dlgService = null;
            try
            {
                dlgService = Mvx.IoCProvider.Resolve<IDialogService>();
            }
            catch
            {

            }

            // Without a dialog service the toast is silently skipped.
            if (dlgService != null)
                await dlgService.ShowToastAsync(Message);
        }
    }
}
