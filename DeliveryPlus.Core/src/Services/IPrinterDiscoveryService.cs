/*
 * Contract for finding printers over a chosen PrinterConnTypes transport. Results come through
 * callbacks passed straight to StartPrinterDiscoveryAsync instead of events: one call for each
 * printer found, one with the connection type and final list, and one for error or progress
 * messages.
 */
using System.Collections.Generic;
using DeliveryPlus.Core.ViewModels;

namespace DeliveryPlus.Core.Services
{
	public enum PrinterErrorType
	{
	    NoPrinter,
		Error,
		Initializing,
		Information,
		Success
	}

	public delegate void PrinterErrorEvent(object sender, string errorMessage, PrinterErrorType errorType);

	public delegate void PrinterStatusEvent(object sender, CurrentPrinterStatus printerStatus);

	public delegate void PrinterDiscoveryCompleteEvent(object sender, PrinterConnTypes connectionType, List<PrinterInfo> printersFound);

	public delegate void PrinterFoundEvent(object sender, PrinterInfo printer);

	public interface IPrinterDiscoveryService
	{
		void StartPrinterDiscoveryAsync(PrinterConnTypes connectionType, PrinterFoundEvent printerFoundCallback, PrinterDiscoveryCompleteEvent printerDiscoveryCompletedCalleback, PrinterErrorEvent errorMessageCallback);
	}
}
