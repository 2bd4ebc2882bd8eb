/*
 * Contract for a barcode scanner, internal or Bluetooth, whose state is read from
 * CurrentScannerStatus and pushed through ScannerStateChanged. GetAvailableDevices lists
 * candidates, InitializeScanner binds to one by hardware address, EnableScanning switches
 * scanning, and OnPause and OnResume follow the app lifecycle.
 */
using System.Collections.Generic;

namespace DeliveryPlus.Core.Services
{
    public enum ScanerState
    {
        // Scanner is off and idle
        Off,

        // Scanner on and idle
        On,

        // Barcode scan in progress
        Busy,

        // Scanner not available
        NotAvailable
    }

    public enum ScannerType
    {
        InternalZebra,
        Bluetooth,
        InternalHoneywell,
        None
    }

    public interface IScannerService
    {
        ScanerState CurrentScannerStatus { get; }

        bool IsInitialized { get; }

        ScannerType AttachedScannerType { get;  }

        List<ScannerDeviceData> GetAvailableDevices();

        void ResetScanner();
        void InitializeScanner(string hardwareAddress);
        void EnableScanning(bool state);
        void OnPause();
        void OnResume();

        event ScanerStateChangedCallback ScannerStateChanged;
    }
}
