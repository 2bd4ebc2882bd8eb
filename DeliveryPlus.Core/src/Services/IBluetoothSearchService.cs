/*
 * Contract for Bluetooth device discovery, connection checks and pairing, with devices identified
 * by string addresses. The three methods return void, so their results come back through the
 * events: each device through BluetoothDeviceFound, the full list through
 * BluetoothDiscoveryComplete, and error, connection and pairing-state changes through the others.
 * Handlers must be attached before a method is called in order to receive its events.
 */
using System.Collections.Generic;

namespace DeliveryPlus.Core.Services
{
	public enum BluetoothErrorType
	{
		NoDevice,
		Error,
		Initializing,
		Information,
		Success
	}

	public enum BluetoothPairingState
	{
		Paired,
		NotPaired,
		Pairing,
		Unknown
	}

	/// <summary>
	/// errorType sets whether the message is a failure, a progress note or a success, so this one
	/// event carries all of them.
	/// </summary>
	public delegate void BluetoothErrorEvent(object sender, string errorMessage, BluetoothErrorType errorType);

	public delegate void BluetoothDiscoveryCompleteEvent(object sender, List<BluetoothDeviceData> devicesFound);

	public delegate void BluetoothDeviceFoundEvent(object sender, BluetoothDeviceData device);

	public delegate void BluetoothConnectionEvent(object sender, BluetoothDeviceData device, BluetoothStatus deviceStatus);

	public delegate void BluetoothPairingStatusChangedEvent(object sender, BluetoothDeviceData device);

	public interface IBluetoothSearchService
	{
		void StartBluetoothDiscoveryAsync(bool pairedDevicesOnly);
		void CheckForConnectionAsync(string deviceAddress);
		void StartPairDeviceAsync(string deviceAddress);

		event BluetoothDeviceFoundEvent BluetoothDeviceFound;
		event BluetoothDiscoveryCompleteEvent BluetoothDiscoveryComplete;
		event BluetoothErrorEvent BluetoothError;
		event BluetoothConnectionEvent BluetoothConnection;
		event BluetoothPairingStatusChangedEvent BluetoothPairingStatusChanged;
    }
}
