/*
 * Holds a printer's connection text, status text and the color to show them in.
 */
using MvvmCross.UI;

namespace DeliveryPlus.Core.Services
{
    public class CurrentPrinterStatus
    {
        public string ConnectionText { get; set; }
        public string StatusText { get; set; }

        public MvxColor TextColor { get; set; }
    }
}
