/*
 * Bundles status and connection texts, a PrinterErrorType and a LinkOS IConnection into one
 * settable result object.
 */
using LinkOS.Plugin.Abstractions;

namespace DeliveryPlus.Core.Services
{
    public class PrinterOpenStatus
    {
        public string StatusText { get; set;  }

        public string ConnectionText { get; set; }

        public PrinterErrorType ErrorStatus { get; set; }

        public IConnection PrinterConnection { get; set; }

    }
}
