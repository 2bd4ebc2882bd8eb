/*
 * Drives a built-in Zebra barcode scanner through EMDK and reports its state to shared code.
 * InitializeScanner asks EMDK for its manager; OnOpened then fetches the barcode manager,
 * subscribes to connection changes and picks the default scanner. EnableScanning(true) creates,
 * enables and configures that scanner on demand and starts a read. After each decode, the Idle
 * status starts the next read while scanning is marked enabled, and each decoded value goes to
 * App.ProcessBarcode. Connection events, OnClosed and the finalizer tear things down, and
 * ScannerStateChanged reports status changes.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using System.Linq;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Droid.Views;

namespace DeliveryPlus.Droid.Services
{
    internal class ZebraScannerService : Java.Lang.Object, IScannerService, EMDKManager.IEMDKListener
    {
        /// <summary>
        /// emdkManager comes from OnOpened, barcodeManager from OnOpened or EnableScanner, and
        /// scanner from InitScanner. Each is set back to null when it is torn down.
        /// </summary>
        private EMDKManager emdkManager;
        private BarcodeManager barcodeManager;
        private Scanner scanner;

        bool _initialized = false;
        /// <summary>
        /// Records what the caller last asked for through EnableScanning, separately from whether
        /// the hardware is reading. OnResume and the Idle status handler use it to decide whether
        /// to start reads again.
        /// </summary>
        bool _scannerMarkedEnabled = false;
        /// <summary>
        /// Chosen by FindDefaultScannerInfo; while it is null, InitScanner creates no scanner.
        /// </summary>
        ScannerInfo _defaultScanner;
        private DeliveryPlus.Core.Services.ScanerState _currentScannerStatus = ScanerState.NotAvailable;
 
        public event Core.ScanerStateChangedCallback ScannerStateChanged;

        public Core.Services.ScannerType AttachedScannerType => ScannerType.InternalZebra;



        public ZebraScannerService()
        {
        }

        /// <summary>
        /// Raises ScannerStateChanged only when the value changes; ResetScanner raises the event
        /// directly to report even an unchanged state.
        /// </summary>
        public Core.Services.ScanerState CurrentScannerStatus
        {
            get { return _currentScannerStatus; }
            private set
            {
                if (_currentScannerStatus != value)
                {
                    _currentScannerStatus = value;
                    ScannerStateChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread and repeats the OnClosed teardown
        /// without touching IsInitialized. DeInitScanner may raise ScannerStateChanged from that
        /// thread.
        /// </summary>
        ~ZebraScannerService()
        {
            DeInitScanner();

            if (barcodeManager != null)
            {
                // Unsubscribe from scanner events
                barcodeManager.Connection -= BarcodeManager_Connection;
                barcodeManager = null;
            }

            // Release keeps the EMDKManager from leaking.
            if (emdkManager != null)
            {
                emdkManager.Release();
                emdkManager = null;
            }
        }

        /// <summary>
        /// Always reports the same single entry; the device is not queried.
        /// </summary>
        public List<Core.Services.ScannerDeviceData> GetAvailableDevices()
        {
            List<ScannerDeviceData> list = new List<ScannerDeviceData>();
            list.Add(new ScannerDeviceData()
            {
                Name = "Internal Zebra Scanner",
            });

            return list;

        }

        /// <summary>
        /// InitializeScanner sets this to true even when EMDK was unavailable, so only the
        /// NotAvailable status tells that case apart. Only OnClosed and a null manager in OnOpened
        /// set it back to false.
        /// </summary>
        public bool IsInitialized
        {
            get { return _initialized; }
            private set
            {
                _initialized = value;
            }
        }

        /// <summary>
        /// Static, so every instance shares this lock. It keeps the IsReadPending check and Read
        /// together in EnableScanner and in Scanner_Status.
        /// </summary>
        static object lockerObject = new object();
        /// <summary>
        /// The manager itself arrives later through OnOpened. A success result sets Off and
        /// IsInitialized true; a failed result sets NotAvailable, yet IsInitialized is still true;
        /// an exception sets NotAvailable and leaves IsInitialized unchanged.
        /// </summary>
        public void InitializeScanner(string hardwareAddress)
        {
            try
            {
                EMDKResults results = EMDKManager.GetEMDKManager(Android.App.Application.Context, this);
                if (results != null && results.StatusCode == EMDKResults.STATUS_CODE.Success)
                {
                    CurrentScannerStatus = ScanerState.Off;
                }
                else
                {
                    CurrentScannerStatus = ScanerState.NotAvailable;
                }
                this.IsInitialized = true;
            }
            catch (Exception ex)
            {
                CurrentScannerStatus = ScanerState.NotAvailable;
            }

        }

        /// <summary>
        /// Enabling calls EnableScanner only when there is no scanner, the scanner is disabled, or
        /// no read is pending, so a scanner that is already reading is left alone. The flag is set
        /// whatever EnableScanner achieved, and disabling cancels the pending read but keeps the
        /// scanner.
        /// </summary>
        public void EnableScanning(bool state)
        {
            if (state)
            {
                if (scanner == null || !scanner.IsEnabled || !scanner.IsReadPending)
                {
                    EnableScanner();
                }
                _scannerMarkedEnabled = true;
            }
            else
            {
                DisableScanner();
                _scannerMarkedEnabled = false;
            }
        }

        /// <summary>
        /// Only the pending read is cancelled, so the scanner stays enabled and held, and
        /// EnableScanner can read again without recreating it. A CancelRead failure marks the
        /// scanner NotAvailable.
        /// </summary>
        void DisableScanner()
        {
            if (scanner != null)
            {
                try
                {
                    scanner.CancelRead();
                    CurrentScannerStatus = ScanerState.Off;
                }
                catch (Symbol.XamarinEMDK.Barcode.ScannerException ex)
                {
                    CurrentScannerStatus = ScanerState.NotAvailable;
                    System.Console.WriteLine(ex.StackTrace);
                }
            }
        }


        /// <summary>
        /// Teardown happens only when a scanner exists, and it also drops the barcode manager. The
        /// InitScanner call below then has no manager and does nothing, and EnableScanner fetches
        /// the manager again, finds the default scanner and creates a new one.
        /// </summary>
        public void ResetScanner()
        {
            if (scanner != null)
            {
                DisableScanner();
                DeInitScanner();
                if (barcodeManager != null)
                {
                   // Unsubscribe from scanner events
                   barcodeManager.Connection -= BarcodeManager_Connection;
                   barcodeManager = null;
                }
            }
            InitScanner();
            EnableScanner();
            ScannerStateChanged?.Invoke(CurrentScannerStatus);
        }


        /// <summary>
        /// Builds whatever is missing, barcode manager first and then scanner, and then starts a
        /// read. Example: on the first call after OnOpened, the manager already exists, so
        /// InitScanner creates and enables the scanner; IsReadPending is false, so Read is called
        /// and the status becomes On.
        /// </summary>
        void EnableScanner()
        {
            try
            {
                // Reaching here before OnOpened leaves emdkManager null, and the outer catch sets
                // NotAvailable.
                if (barcodeManager == null)
                {
                    barcodeManager = (BarcodeManager)emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
                    if (barcodeManager != null)
                    {
                        // Add connection listener
                        barcodeManager.Connection += BarcodeManager_Connection;
                    }
                    FindDefaultScannerInfo();
                }
                if (scanner == null)
                {
                    InitScanner();
                }
                if (scanner != null )
                {
                    try
                    {
                        // The lock keeps the Idle status handler from calling Read between this
                        // check and this Read.
                        lock (lockerObject)
                        {
                            if (scanner.IsEnabled)
                            {
                                if (!scanner.IsReadPending)
                                {
                                    scanner.Read();
                                }
                                CurrentScannerStatus = DeliveryPlus.Core.Services.ScanerState.On;
                            }
                            else
                            {
                                CurrentScannerStatus = DeliveryPlus.Core.Services.ScanerState.Off;
                            }
                        }
                    }
                    catch (Symbol.XamarinEMDK.Barcode.ScannerException ex)
                    {
                        CurrentScannerStatus = ScanerState.NotAvailable;
                        System.Console.WriteLine(ex.StackTrace);
                    }

                }
            }
            catch (Exception ex)
            {
                CurrentScannerStatus = ScanerState.NotAvailable;
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Nothing is released on pause; the scanner keeps its state until OnResume or a teardown.
        /// </summary>
        public void OnPause()
        {
        }


        /// <summary>
        /// Reading restarts only when the EMDK manager is still open and scanning was last marked
        /// enabled.
        /// </summary>
        public void OnResume()
        {
            if (emdkManager != null)
            {
                try
                {
                    if (_scannerMarkedEnabled)
                    {
                        EnableScanner();
                    }
                }
                catch (Exception ex)
                {
                    CurrentScannerStatus = ScanerState.NotAvailable;
                    System.Console.WriteLine("Exception: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// After EMDK closes, the scanner is released and every manager reference is dropped;
        /// scanning needs InitializeScanner again to get a new manager and scanner.
        /// </summary>
        public void OnClosed()
        {
            // The EMDK manager has died. The reference needs to be cleared.
            try
            {
                if (emdkManager != null)
                {
                    DeInitScanner();
                    if (barcodeManager != null)
                    {
                        // Clean up the objects created by EMDK manager
                        barcodeManager.Connection -= BarcodeManager_Connection;
                        barcodeManager = null;
                    }
                    //  release all the resources
                    emdkManager.Release();
                    emdkManager = null;
                }
            }
            catch { }
            // Status and IsInitialized are reset even when the teardown above threw.
            CurrentScannerStatus = ScanerState.NotAvailable;
            IsInitialized = false;
        }


        /// <summary>
        /// Runs as the EMDK callback after InitializeScanner. It prepares only the barcode manager
        /// and the default scanner info; the scanner itself is created later by EnableScanner or by
        /// a Connected event.
        /// </summary>
        public async void OnOpened(EMDKManager p0)
        {
            // Set a reference to the EMDK manager since it just came online
            emdkManager = p0;

            // Set a reference to the barcode and profile managers since they are ready to go
            if (emdkManager != null)
            {

                // Get the device's barcode manager object
                try
                {
                    barcodeManager = (BarcodeManager)emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
                    if (barcodeManager != null)
                    {
                        // Add connection listener
                        barcodeManager.Connection += BarcodeManager_Connection;
                    }
                    FindDefaultScannerInfo();
                }
                catch (Exception ex)
                {
                    // The failure is written to the comm log first, so the Off status is set only
                    // after that await completes.
                    await Core.DBServices.DeliveryPlusDB.AddToCommLogAsync(Guid.Empty, "ZebraScanner.OnOpenend", "Exception : " + ex.Message);

                    CurrentScannerStatus = ScanerState.Off;
                    System.Console.WriteLine("Exception:" + ex.StackTrace);
                }
            }
            else
            {
                CurrentScannerStatus = ScanerState.NotAvailable;
                this.IsInitialized = false;
            }
        }

        /// <summary>
        /// Clears the previous choice, then checks every supported device. When several are flagged
        /// as default, the last one wins; when none is, the field stays null. Exceptions are
        /// swallowed.
        /// </summary>
        void FindDefaultScannerInfo()
        {
            try
            {
                if (barcodeManager != null)
                {
                    List<ScannerInfo> list = barcodeManager.SupportedDevicesInfo.ToList();
                    _defaultScanner = null;
                    foreach (var s in barcodeManager.SupportedDevicesInfo)
                    {
                        if (s.IsDefaultScanner)
                        {
                            _defaultScanner = s;
                        }
                    }
                }

            }
            catch
            {
                
            }
        }

        /// <summary>
        /// A scanner whose enable or configuration fails stays assigned, status Off, and
        /// the next EnableScanner does not recreate it.
        /// </summary>
        void InitScanner()
        {
            if (scanner == null)
            {
                // Needs both a default scanner and a barcode manager; without either, nothing
                // happens and the status is unchanged.
                if (_defaultScanner != null &&  barcodeManager != null)
                {  
                    // Get the device's default barcode scanner, this returns a scanner object
                    scanner = barcodeManager.GetDevice(_defaultScanner);
                    if (scanner != null)
                    {
                        // Add listeners
                        scanner.Data += Scanner_Data;
                        // The handlers are attached before Enable, so the status event that
                        // enabling produces is received.
                        scanner.Status += Scanner_Status;

                        try
                        {
                            // Enable the device
                            scanner.Enable();

                            scanner.TriggerType = Scanner.TriggerTypes.Hard; 


                            // Set the symbologies we care about
                            ScannerConfig config = scanner.GetConfig();
                            config.DecoderParams.Ean8.Enabled = true;
                            config.DecoderParams.Ean13.Enabled = true;
                            config.DecoderParams.Code39.Enabled = true;
                            config.DecoderParams.Code128.Enabled = true;
                            scanner.SetConfig(config);
                        }
                        catch (Symbol.XamarinEMDK.Barcode.ScannerException ex)
                        {
                            CurrentScannerStatus = ScanerState.Off;
                            System.Console.WriteLine(ex.StackTrace);
                        }
                    }
                    else
                    {
                        CurrentScannerStatus = ScanerState.Off;
                    }
                }
            }
        }


        /// <summary>
        /// Each step is tried on its own and a failure is only logged, so the handlers are always
        /// detached and the reference is always cleared. The status becomes Off only when there was
        /// a scanner to release.
        /// </summary>
        void DeInitScanner()
        {
            if (scanner != null)
            {
                try
                {
                    scanner.CancelRead();
                    scanner.Disable();
                }
                catch (Symbol.XamarinEMDK.Barcode.ScannerException ex)
                {
                    System.Console.WriteLine(ex.StackTrace);
                }
                // Remove listeners
                scanner.Data -= Scanner_Data;
                scanner.Status -= Scanner_Status;

                try
                {
                    scanner.Release();
                }
                catch (Symbol.XamarinEMDK.Barcode.ScannerException ex)
                {
                    System.Console.WriteLine(ex.StackTrace);
                }
                scanner = null;
                CurrentScannerStatus = DeliveryPlus.Core.Services.ScanerState.Off;
            }

        }


        // Called whenever the default scanner's state changes, such as when a scan is made or screen trigger button is pressed
        // Called once when scanner is enabled and re-enabled
        void Scanner_Status(object sender, Scanner.StatusEventArgs e)
        {
            // Only the Idle, Disabled and Error states are acted on.
            StatusData.ScannerStates state = e.P0.State;
            if (state == StatusData.ScannerStates.Idle)
            {
                try
                {
                    // Add some delay between decodes
                    try
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.StackTrace);
                    }
                    lock (lockerObject)
                    {
                        // A new read starts only while the scanner exists, is enabled, has no read
                        // pending and is marked enabled, so after EnableScanning(false) the next
                        // Idle starts nothing.
                        if (scanner != null && scanner.IsEnabled && !scanner.IsReadPending)
                        {
                            if (_scannerMarkedEnabled )
                            {
                                scanner.Read();
                                CurrentScannerStatus = Core.Services.ScanerState.On; 
                            }
                        }
                    }
                }
                catch (Symbol.XamarinEMDK.Barcode.ScannerException ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine(ex.StackTrace);
                }
                catch (NullReferenceException ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine(ex.StackTrace);
                } catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine(ex.StackTrace);
                }
            }
            if (state == StatusData.ScannerStates.Disabled)
            {
                CurrentScannerStatus = ScanerState.Off;
            }
            // Both Disabled and Error map to Off rather than NotAvailable.
            if (state == StatusData.ScannerStates.Error)
            {
                CurrentScannerStatus = ScanerState.Off;
            }
        }



        // Called whenever a new decode is available
        async void Scanner_Data(object sender, Scanner.DataEventArgs e)
        {
            ScanDataCollection scanDataCollection = e.P0;
            // Only successful decodes are handled, and each value is processed in order. With a
            // main activity, processing is posted to its UI thread without being awaited, so the
            // loop and the return to On can finish before the barcodes are processed. Without one,
            // each barcode is awaited in turn.
            if ((scanDataCollection != null) && (scanDataCollection.Result == ScannerResults.Success))
            {
                CurrentScannerStatus = ScanerState.Busy;
                var scanData = scanDataCollection.GetScanData();
                foreach (var data in scanData)
                {
                    string dataValue = data.Data;
                    if (MainView.LastMainViewActivity != null)
                    {
                        MainView.LastMainViewActivity.RunOnUiThread(async () => await DeliveryPlus.Core.App.ProcessBarcode(dataValue));
                    }
                    else
                    {
                        await DeliveryPlus.Core.App.ProcessBarcode(dataValue);
                    }
                }
                // Returns to On only if no other state change happened while the barcodes
                // were processed.
                if (CurrentScannerStatus == ScanerState.Busy)
                {
                    CurrentScannerStatus = Core.Services.ScanerState.On;
                }
            }
        }



        /// <summary>
        /// P1 is the connection state. Connected rebuilds the scanner from scratch, enabled and
        /// configured but not put into Read here, and Disconnected releases it. Other states are
        /// ignored.
        /// </summary>
        void BarcodeManager_Connection(object sender, BarcodeManager.ScannerConnectionEventArgs e)
        {
            BarcodeManager.ConnectionState state = e.P1;
            if (state == BarcodeManager.ConnectionState.Connected)
            {
                // Clean up device if existing
                DeInitScanner();

                // Init the scanner object
                InitScanner();
            }
            if (state == BarcodeManager.ConnectionState.Disconnected)
            {
                // Clean up device
                DeInitScanner();
            }

        }

    }
}
