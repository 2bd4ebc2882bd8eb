// Stand-in for the Zebra EMDK scanner SDK (Symbol.XamarinEMDK): the phone has one built-in
// scanner; once enabled and reading, a barcode handed to ScannerHardware.Scan arrives as the
// scanner's data, and the scanner goes back to idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Symbol.XamarinEMDK.Barcode;

namespace Symbol.XamarinEMDK
{
    public class EMDKResults
    {
        public enum STATUS_CODE
        {
            Success,
            Failure
        }

        public STATUS_CODE StatusCode { get; internal set; }
    }

    public class EMDKManager : Java.Lang.Object
    {
        public enum FEATURE_TYPE
        {
            Barcode
        }

        public interface IEMDKListener
        {
            void OnOpened(EMDKManager p0);
            void OnClosed();
        }

        private BarcodeManager _barcodeManager;

        /// <summary>Opens the manager; the listener hears of it on another thread, as on the device.</summary>
        public static EMDKResults GetEMDKManager(Android.Content.Context context, IEMDKListener listener)
        {
            var manager = new EMDKManager();
            // Opening always reports Success here and the Context is ignored, while the real SDK
            // can return a failure status.
            Task.Run(() => listener.OnOpened(manager));
            return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Success };
        }

        public Java.Lang.Object GetInstance(FEATURE_TYPE featureType) => _barcodeManager ?? (_barcodeManager = new BarcodeManager());

        public void Release()
        {
            _barcodeManager = null;
        }
    }
}

namespace Symbol.XamarinEMDK.Barcode
{
    public class ScannerException : Exception
    {
        public ScannerException(string message) : base(message) { }
    }

    public class ScannerInfo
    {
        public string FriendlyName { get; } = "Internal Imager";
        public bool IsDefaultScanner => true;
        public override string ToString() => FriendlyName;
    }

    public enum ScannerResults
    {
        Success,
        Failure
    }

    public class StatusData
    {
        public enum ScannerStates
        {
            Idle,
            Waiting,
            Scanning,
            Disabled,
            Error
        }

        public ScannerStates State { get; internal set; }
    }

    public class ScanDataCollection
    {
        public class ScanData
        {
            public string Data { get; internal set; }
        }

        private readonly List<ScanData> _data;

        internal ScanDataCollection(string barcode)
        {
            _data = new List<ScanData> { new ScanData { Data = barcode } };
        }

        public ScannerResults Result => ScannerResults.Success;
        public IList<ScanData> GetScanData() => _data;
    }

    public class BarcodeManager : Java.Lang.Object
    {
        public enum ConnectionState
        {
            Connected,
            Disconnected
        }

        public class ScannerConnectionEventArgs : EventArgs
        {
            public ScannerInfo P0 { get; internal set; }
            public ConnectionState P1 { get; internal set; }
        }

        private static readonly ScannerInfo Internal = new ScannerInfo();

        /// <summary>
        /// This stub never raises the event, so scanner connect and disconnect go unreported, while
        /// the real BarcodeManager raises it for them.
        /// </summary>
        public event EventHandler<ScannerConnectionEventArgs> Connection;

        public IList<ScannerInfo> SupportedDevicesInfo => new List<ScannerInfo> { Internal };

        /// <summary>
        /// The ScannerInfo is ignored and each call returns a new Scanner, whereas the real SDK
        /// returns the scanner that the info names.
        /// </summary>
        public Scanner GetDevice(ScannerInfo info) => new Scanner();
    }

    public class ScannerConfig
    {
        public class Dec
        {
            public bool Enabled { get; set; }
        }

        public class DecoderParams_
        {
            public Dec Ean8 { get; } = new Dec();
            public Dec Ean13 { get; } = new Dec();
            public Dec Code39 { get; } = new Dec();
            public Dec Code128 { get; } = new Dec();
        }

        public DecoderParams_ DecoderParams { get; } = new DecoderParams_();
    }

    public class Scanner : Java.Lang.Object
    {
        public enum TriggerTypes
        {
            Hard,
            Soft
        }

        public class DataEventArgs : EventArgs
        {
            public ScanDataCollection P0 { get; internal set; }
        }

        public class StatusEventArgs : EventArgs
        {
            public StatusData P0 { get; internal set; }
        }

        private ScannerConfig _config = new ScannerConfig();

        public event EventHandler<DataEventArgs> Data;
        public event EventHandler<StatusEventArgs> Status;

        public bool IsEnabled { get; private set; }
        public bool IsReadPending { get; private set; }
        public TriggerTypes TriggerType { get; set; }

        public ScannerConfig GetConfig() => _config;
        public void SetConfig(ScannerConfig config) => _config = config;

        public void Enable()
        {
            IsEnabled = true;
            ScannerHardware.Attached = this;
            RaiseStatus(StatusData.ScannerStates.Idle);
        }

        public void Disable()
        {
            IsEnabled = false;
            IsReadPending = false;
            RaiseStatus(StatusData.ScannerStates.Disabled);
        }

        public void Read()
        {
            if (!IsEnabled) throw new ScannerException("The scanner is not enabled");
            IsReadPending = true;
        }

        public void CancelRead() => IsReadPending = false;

        public void Release()
        {
            IsEnabled = false;
            IsReadPending = false;
            if (ScannerHardware.Attached == this) ScannerHardware.Attached = null;
        }

        internal bool Deliver(string barcode)
        {
            if (!IsEnabled || !IsReadPending) return false;
            IsReadPending = false;
            Data?.Invoke(this, new DataEventArgs { P0 = new ScanDataCollection(barcode) });
            Task.Run(() => RaiseStatus(StatusData.ScannerStates.Idle));
            return true;
        }

        private void RaiseStatus(StatusData.ScannerStates state)
            => Status?.Invoke(this, new StatusEventArgs { P0 = new StatusData { State = state } });
    }

    /// <summary>The scanner's trigger: what the driver scans.</summary>
    public static class ScannerHardware
    {
        internal static Scanner Attached { get; set; }

        /// <summary>False when no scanner is enabled and waiting for a read.</summary>
        public static bool Scan(string barcode) => Attached?.Deliver(barcode) ?? false;
    }
}
