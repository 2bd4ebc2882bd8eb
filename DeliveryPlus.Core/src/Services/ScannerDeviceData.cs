/*
 * Holds a scanner device's name and address as settable strings.
 */
namespace DeliveryPlus.Core.Services
{
    public class ScannerDeviceData
    {
        public string Name { get; set; }

        public string Address { get; set; }
    }
}
