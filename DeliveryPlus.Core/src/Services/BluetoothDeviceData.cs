/*
 * Holds a Bluetooth device's name, address and pairing state as plain settable properties.
 */
namespace DeliveryPlus.Core.Services
{
    public class BluetoothDeviceData
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public BluetoothPairingState PairingStatus { get; set; }
    }
}
