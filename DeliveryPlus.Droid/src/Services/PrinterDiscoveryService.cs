/*
 * Starts LinkOS printer discovery over Bluetooth, network or USB and reports results through
 * callbacks supplied by the caller. Each call creates a PrinterDiscoveryTask and passes it to the
 * matching discoverer. The discoverer calls back FoundPrinter for each hit, DiscoveryError on
 * failure and DiscoveryFinished at the end. The task keeps its own list of unique printers and
 * hands that list to the completion callback.
 */
using System.Collections.Generic;
using Android.App;
using DeliveryPlus.Core;
using DeliveryPlus.Core.Services;
using LinkOS.Plugin;
using LinkOS.Plugin.Abstractions;

namespace DeliveryPlus.Droid.Services
{
    internal class PrinterDiscoveryService : IPrinterDiscoveryService
    {
        public void StartPrinterDiscoveryAsync(PrinterConnTypes connectionType, PrinterFoundEvent printerFoundCallback, PrinterDiscoveryCompleteEvent printerDiscoveryCompleteCallback, PrinterErrorEvent printerDiscoveryErrorCallback)
        {
            // One handler object is created per call, so lists from separate discovery runs never
            // mix.
            PrinterDiscoveryTask discoveryCallbackObj = new PrinterDiscoveryTask(connectionType, printerFoundCallback, printerDiscoveryCompleteCallback, printerDiscoveryErrorCallback);

            switch (connectionType)
            {
                case PrinterConnTypes.Bluetooth:
                    BluetoothDiscoverer.Current.FindPrinters(Application.Context, discoveryCallbackObj);                        
                    break;

                case PrinterConnTypes.IP:
                    NetworkDiscoverer.Current.FindPrinters(discoveryCallbackObj);
                    break;

                // USB printers are found by the USB discoverer.
                case PrinterConnTypes.USB:
                    UsbDiscoverer.Current.FindPrinters(Application.Context, discoveryCallbackObj);
                    break;

                // An unknown type gets an error followed by a completion with an empty list, so
                // callers waiting on completion still finish.
                default:
                    printerDiscoveryErrorCallback?.Invoke(this, "Unsupported connection type.", PrinterErrorType.Error);
                    printerDiscoveryCompleteCallback?.Invoke(this, connectionType, new List<PrinterInfo>());
                    break;
            }
        }
    }

    public class PrinterDiscoveryTask : IDiscoveryHandler
    {
        /// <summary>
        /// Accumulates printers for this run only. This same instance is handed to the completion
        /// callback.
        /// </summary>
        private List<PrinterInfo> _printers = new List<PrinterInfo>();

        public event PrinterDiscoveryCompleteEvent PrinterDiscoveryComplete;
        private event PrinterErrorEvent PrinterDiscoveryError;
        private event PrinterFoundEvent PrinterFound;
        private PrinterConnTypes ConnectionType { get; set; }

        public PrinterDiscoveryTask(PrinterConnTypes connectionType, PrinterFoundEvent printerFoundCallback, PrinterDiscoveryCompleteEvent completeEvent, PrinterErrorEvent errorCallback)
        {
            PrinterDiscoveryComplete += completeEvent;
            PrinterDiscoveryError += errorCallback;
            PrinterFound += printerFoundCallback;
            ConnectionType = connectionType;
        }

        public void DiscoveryError(string message)
        {
            if (PrinterDiscoveryError != null)
            {
                // Every discovery error is reported as an Error.
                PrinterDiscoveryError(this,message, PrinterErrorType.Error);
            }
        }

        /// <summary>
        /// Passes the connection type given at construction, along with every unique printer
        /// gathered so far.
        /// </summary>
        public void DiscoveryFinished()
        {
            if (PrinterDiscoveryComplete != null)
            {
                PrinterDiscoveryComplete(this, ConnectionType, _printers);
            }
        }

        public void FoundPrinter(IDiscoveredPrinter discoveredPrinter)
        {
            // Printers are keyed by address. A second report for the same address is ignored and
            // raises no PrinterFound.
            if (_printers.FindIndex(x => x.PrinterConnectionAddress == discoveredPrinter.Address) < 0)
            {
                PrinterInfo printerInfo = new PrinterInfo()
                {
                    PrinterConnectionAddress = discoveredPrinter.Address,
                    PrinterConnectionType = ConnectionType,
                    PrinterName = discoveredPrinter.ToString()
                };

                // Bluetooth printers are named by their friendly name. Others keep the ToString
                // text of the discovered printer.
                if (discoveredPrinter is IDiscoveredPrinterBluetooth)
                {
                    printerInfo.PrinterName = (discoveredPrinter as IDiscoveredPrinterBluetooth).FriendlyName;
                }

                _printers.Add(printerInfo);

                if (PrinterFound != null)
                {
                    PrinterFound(this, printerInfo);
                }

            }
        }
    }

}
