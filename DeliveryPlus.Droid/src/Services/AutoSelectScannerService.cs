/*
 * Presents one scanner to callers, and the choice of hardware backend is made once, in the
 * constructor, and never revisited. After construction, the chosen backend's state changes are
 * re-raised through this object's own ScannerStateChanged event, so subscribers attach here rather
 * than to the backend. Every other member tests the held service for null before forwarding.
 */
using DeliveryPlus.Core;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Droid.Services;
using System.Collections.Generic;

namespace DeliveryPlus.Droid.Services
{
    /// <summary>
    /// Wraps the first scanner service that can be constructed, trying Zebra before Bluetooth. If
    /// neither can be built, every member is a no-op or returns NotAvailable, None or an
    /// empty list.
    /// </summary>
    internal class AutoSelectScannerService : IScannerService
    {
        /// <summary>
        /// Assigned at most once, in the constructor. It stays null when both backend constructors
        /// throw.
        /// </summary>
        private readonly IScannerService Current;

        public AutoSelectScannerService()
        {
            // Any exception from the Zebra constructor is swallowed and Current stays null, so the
            // Bluetooth attempt below runs.
            try 
            {
                Current = new ZebraScannerService();
            }
            catch
            {
                // Do nothing 
            }

            if (Current == null)
            {
                try
                {
                    Current = new BluetoothScannerService();
                }
                catch
                {
                    // Do nothing 
                }
            }

            // The backend event is hooked only when a backend exists. Without this line, hardware
            // state changes would never reach subscribers of this wrapper.
            if (Current != null)
            {
                Current.ScannerStateChanged += Current_ScannerStateChanged;
            }
        }

        /// <summary>
        /// Detaches the forwarding handler from the held backend, if one was chosen.
        /// </summary>
        ~AutoSelectScannerService()
        {
            if (Current != null)
            {
                Current.ScannerStateChanged -= Current_ScannerStateChanged;
            }
        }

        /// <summary>
        /// Passes the backend's new state through unchanged. The null-conditional call does nothing
        /// when no one has subscribed.
        /// </summary>
        private void Current_ScannerStateChanged(ScanerState newState)
        {
            ScannerStateChanged?.Invoke(newState);
        }

        public ScanerState CurrentScannerStatus
        {
            get
            {
                return (Current == null) ? ScanerState.NotAvailable : Current.CurrentScannerStatus;
            }
        }

        public bool IsInitialized
        {
            get
            {
                // With no backend this yields false rather than throwing, matching the
                // NotAvailable status above.
                return (Current != null) && Current.IsInitialized;
            }
        }

        public ScannerType AttachedScannerType
        {
            get
            {
                // Having no scanner at all is reported as None.
                return (Current==null) ? ScannerType.None : Current.AttachedScannerType;
            }
        }

        public event ScanerStateChangedCallback ScannerStateChanged;

        public List<ScannerDeviceData> GetAvailableDevices()
        {
            return (Current == null) ? new List<ScannerDeviceData>() : Current.GetAvailableDevices();
        }

        public void EnableScanning(bool state)
        {
            if (Current != null)
                Current.EnableScanning(state);
        }

        public void InitializeScanner(string hardwareAddress)
        {
            if (Current != null)
                Current.InitializeScanner(hardwareAddress);
        }
        public void OnPause()
        {
            if (Current != null)
                Current.OnPause();
        }

        public void OnResume()
        {
            if (Current != null)
                Current.OnResume();
        }

        public void ResetScanner()
        {
            if (Current != null)
                Current.ResetScanner();
        }


    }
}
