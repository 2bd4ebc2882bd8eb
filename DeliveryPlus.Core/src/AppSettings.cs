/*
 * Declares the shared callback delegates for scanner state, barcode scans, voice input and
 * diagnostic collection, plus the printer connection kinds. The barcode-scanned and voice-input
 * callbacks return Task<bool>, so a handler reports its result asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeliveryPlus.Core.Abstractions;

namespace DeliveryPlus.Core
{
    public delegate void ScanerStateChangedCallback(DeliveryPlus.Core.Services.ScanerState newState);
    public delegate Task<bool> BarcodeScannedCallBack(Guid barcodeId);
    public delegate Task BarcodeScanCompletedCallBack();

	public delegate void VoicePickStateChangedCallback(DeliveryPlus.Core.Services.ListenStatus newListenStatus);
	public delegate Task<bool> VoiceInputReceivedCallback(List<string> commandList);

    public delegate void CollectDiagnosticDataCallback(object sender, DiagnosticDataListEventArgs e);

    /// <summary>
    /// NoConnection is pinned to 0, so a default-initialized value means no connection; the other
    /// members count up from 1.
    /// </summary>
    public enum PrinterConnTypes
    {
        NoConnection = 0,
        Multicast,
        DirectedBroadcast,
        LocalBroadcast,
        IP,
        Bluetooth,
        SerialPort,
        USB
    }
}
