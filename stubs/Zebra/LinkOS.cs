// Stand-in for the Zebra LinkOS printer SDK. The printers nearby, which discovery finds, are the
// lines of printers.txt in the device folder ("BT", "TCP" or "USB", address, name); a connection
// opens only to one of them, and everything a printer is sent is appended to its own file in
// the device folder's printers folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AndroidStub;
using LinkOS.Plugin.Abstractions;

namespace LinkOS.Plugin.Abstractions
{
    public interface IConnection
    {
        bool IsConnected { get; }
        void Open();
        void Close();
        void Write(byte[] data);
    }

    public interface IConnectionBuilder
    {
        IConnection Build(string description);
    }

    public enum PrinterLanguage
    {
        ZPL,
        CPCL,
        LINE_PRINT
    }

    public interface IPrinterStatus
    {
        bool IsReadyToPrint { get; }
        int LabelsRemainingInBatch { get; }
        int NumberOfFormatsInReceiveBuffer { get; }
        string Status { get; }
    }

    public interface IZebraPrinter
    {
        IConnection Connection { get; }
        PrinterLanguage PrinterControlLanguage { get; }
        IPrinterStatus CurrentStatus { get; }
        void PrintImage(object image, int x, int y, int width, int height, bool insideFormat);
    }

    public interface IZebraPrinterFactory
    {
        IZebraPrinter GetInstance(IConnection connection);
    }

    public interface IDiscoveredPrinter
    {
        string Address { get; }
    }

    public interface IDiscoveredPrinterBluetooth : IDiscoveredPrinter
    {
        string FriendlyName { get; }
    }

    public interface IDiscoveryHandler
    {
        void FoundPrinter(IDiscoveredPrinter discoveredPrinter);
        void DiscoveryFinished();
        void DiscoveryError(string message);
    }

    public interface IBluetoothDiscoverer
    {
        void FindPrinters(object context, IDiscoveryHandler handler);
    }

    public interface INetworkDiscoverer
    {
        void FindPrinters(IDiscoveryHandler handler);
    }

    public interface IUsbDiscoverer
    {
        void FindPrinters(object context, IDiscoveryHandler handler);
    }

    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message) { }
    }
}

namespace LinkOS.Plugin
{
    public static class ConnectionBuilder
    {
        public static IConnectionBuilder Current { get; } = new FileConnectionBuilder();
    }

    public static class ZebraPrinterFactory
    {
        public static IZebraPrinterFactory Current { get; } = new FilePrinterFactory();
    }

    public static class BluetoothDiscoverer
    {
        public static IBluetoothDiscoverer Current { get; } = new NearbyDiscoverer("BT");
    }

    public static class NetworkDiscoverer
    {
        public static INetworkDiscoverer Current { get; } = new NearbyDiscoverer("TCP");
    }

    public static class UsbDiscoverer
    {
        public static IUsbDiscoverer Current { get; } = new NearbyDiscoverer("USB");
    }

    /// <summary>Finds, on another thread, the nearby printers of one kind.</summary>
    internal class NearbyDiscoverer : IBluetoothDiscoverer, INetworkDiscoverer, IUsbDiscoverer
    {
        private readonly string _kind;

        public NearbyDiscoverer(string kind)
        {
            _kind = kind;
        }

        public void FindPrinters(object context, IDiscoveryHandler handler) => FindPrinters(handler);

        public void FindPrinters(IDiscoveryHandler handler)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var p in NearbyPrinters.All.Where(p => p.Kind == _kind))
                    handler.FoundPrinter(_kind == "BT" ? new DiscoveredBluetoothPrinter(p.Address, p.Name) : new DiscoveredPrinter(p.Address));
                handler.DiscoveryFinished();
            });
        }
    }

    internal class DiscoveredPrinter : IDiscoveredPrinter
    {
        public DiscoveredPrinter(string address)
        {
            Address = address;
        }

        public string Address { get; }
        public override string ToString() => Address;
    }

    internal class DiscoveredBluetoothPrinter : DiscoveredPrinter, IDiscoveredPrinterBluetooth
    {
        public DiscoveredBluetoothPrinter(string address, string name) : base(address)
        {
            FriendlyName = name;
        }

        public string FriendlyName { get; }
        public override string ToString() => FriendlyName + " (" + Address + ")";
    }

    /// <summary>The printers nearby, from printers.txt in the device folder.</summary>
    public static class NearbyPrinters
    {
        public class Entry
        {
            public string Kind;
            public string Address;
            public string Name;
        }

        public static IReadOnlyList<Entry> All
        {
            get
            {
                var file = Path.Combine(DeviceStorage.Root, "printers.txt");
                if (!File.Exists(file)) return new List<Entry>();
                return File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length >= 2)
                    .Select(p => new Entry { Kind = p[0].Trim(), Address = p[1].Trim(), Name = p.Length > 2 ? p[2].Trim() : p[1].Trim() })
                    .ToList();
            }
        }
    }

    internal class FileConnectionBuilder : IConnectionBuilder
    {
        /// <summary>"TCP:address:port" or "BT:address".</summary>
        public IConnection Build(string description)
        {
            var parts = description.Split(new[] { ':' }, 2);
            if (parts.Length < 2) throw new ConnectionException("Invalid connection string " + description);
            var address = parts[0] == "TCP" ? parts[1].Split(':')[0] : parts[1];
            return new FileConnection(parts[0], address);
        }
    }

    internal class FileConnection : IConnection
    {
        private readonly string _kind;
        private readonly string _address;

        public FileConnection(string kind, string address)
        {
            _kind = kind;
            _address = address;
        }

        public bool IsConnected { get; private set; }

        public string FilePath => Path.Combine(DeviceStorage.Folder("printers"),
            _kind + "_" + new string(_address.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()) + ".prn");

        public void Open()
        {
            if (!NearbyPrinters.All.Any(p => p.Kind == _kind && string.Equals(p.Address, _address, StringComparison.OrdinalIgnoreCase)))
                throw new ConnectionException("Could not connect to printer " + _address);
            IsConnected = true;
        }

        public void Close() => IsConnected = false;

        public void Write(byte[] data)
        {
            if (!IsConnected) throw new ConnectionException("The connection is not open");
            using (var fs = new FileStream(FilePath, FileMode.Append))
                fs.Write(data, 0, data.Length);
        }
    }

    internal class FilePrinterFactory : IZebraPrinterFactory
    {
        public IZebraPrinter GetInstance(IConnection connection)
        {
            if (!connection.IsConnected) throw new ConnectionException("The connection is not open");
            return new FilePrinter(connection);
        }
    }

    internal class FilePrinter : IZebraPrinter, IPrinterStatus
    {
        public FilePrinter(IConnection connection)
        {
            Connection = connection;
        }

        public IConnection Connection { get; }
        /// <summary>
        /// Always CPCL in this stub, while the real factory reads the language from the printer
        /// over the connection.
        /// </summary>
        public PrinterLanguage PrinterControlLanguage => PrinterLanguage.CPCL;
        public IPrinterStatus CurrentStatus => this;
        /// <summary>
        /// Ready whenever the connection is open. A real printer's status also covers conditions
        /// such as paper out or head open, which this stub never reports.
        /// </summary>
        public bool IsReadyToPrint => Connection.IsConnected;
        /// <summary>
        /// Both counts are fixed at zero here, unlike the real status, which reads them from the
        /// printer.
        /// </summary>
        public int LabelsRemainingInBatch => 0;
        public int NumberOfFormatsInReceiveBuffer => 0;
        public string Status => Connection.IsConnected ? "Ready" : "Offline";

        /// <summary>The image goes to the printer as a line naming its size and place.</summary>
        public void PrintImage(object image, int x, int y, int width, int height, bool insideFormat)
        {
            // Only the size and placement are written, as a text line, while the real PrintImage
            // sends the image data in the printer's language. Here an image that is not a Bitmap
            // is reported as 0x0.
            var bitmap = image as Android.Graphics.Bitmap;
            Connection.Write(Encoding.UTF8.GetBytes("[image " + (bitmap?.Width ?? 0) + "x" + (bitmap?.Height ?? 0)
                + " at " + x + "," + y + " scaled " + width + "x" + height + "]\r\n"));
        }
    }
}
