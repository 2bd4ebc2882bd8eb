/*
 * Describes a printer by its name plus the address, settings string and connection type used to
 * reach it.
 */
namespace DeliveryPlus.Core.Services
{
    public class PrinterInfo
    {
        public string PrinterConnectionAddress { get; set; }

        public string PrinterConnectionSettings { get; set; }

        public PrinterConnTypes PrinterConnectionType { get; set; }

        public string PrinterName { get; set; }
    }
}
