// Stand-in for the device parts of Mono.Android: Bluetooth (the devices nearby are the lines of
// bluetooth.txt in the device folder, "address<TAB>name<TAB>paired"), audio and tones, speech
// recognition (what AndroidStub.Speech.Say hands in), the geocoder (geocodes.txt,
// "address<TAB>latitude<TAB>longitude"), the secure Android ID, and the runtime attributes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using AndroidStub;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// Always on here; Android reports whether the radio is switched on.
        /// </summary>
        public bool IsEnabled => true;

        internal static List<BluetoothDevice> Nearby
        {
            get
            {
                var file = Path.Combine(DeviceStorage.Root, "bluetooth.txt");
                if (!File.Exists(file)) return new List<BluetoothDevice>();
                return File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length >= 2)
                    .Select(p => new BluetoothDevice(p[0].Trim(), p[1].Trim(), p.Length > 2 && p[2].Trim() == "paired")).ToList();
            }
        }

        public ICollection<BluetoothDevice> BondedDevices => Nearby.Where(d => d.BondState == Bond.Bonded).ToList();

        /// <summary>Every nearby device is found, then discovery finishes; each arrives as a broadcast.</summary>
        public bool StartDiscovery()
        {
            // Discovery ends at once here, with none of Android's inquiry time, and every listed
            // device is reported found.
            Task.Run(() =>
            {
                foreach (var d in Nearby)
                    Context.SendBroadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, d));
                Context.SendBroadcast(new Intent(ActionDiscoveryFinished));
            });
            return true;
        }

        /// <summary>
        /// Does nothing here; Android stops a running discovery.
        /// </summary>
        public bool CancelDiscovery() => true;
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address, string name, bool paired)
        {
            Address = address;
            Name = name;
            BondState = paired ? Bond.Bonded : Bond.None;
        }

        public string Address { get; }
        public string Name { get; }
        public Bond BondState { get; private set; }

        /// <summary>
        /// Always the serial port UUID alone, whatever services the device offers on Android.
        /// </summary>
        public Android.OS.ParcelUuid[] GetUuids() => new[] { new Android.OS.ParcelUuid(Java.Util.UUID.FromString(AndroidStub.Bluetooth.SerialPortUuid)) };

        /// <summary>Pairs at once: the device is marked paired in bluetooth.txt and the change is broadcast.</summary>
        public bool CreateBond()
        {
            var file = Path.Combine(DeviceStorage.Root, "bluetooth.txt");
            var lines = File.ReadAllLines(file).Select(l =>
            {
                var p = l.Split('\t');
                return p[0].Trim() == Address ? p[0] + "\t" + (p.Length > 1 ? p[1] : Name) + "\tpaired" : l;
            }).ToArray();
            File.WriteAllLines(file, lines);
            // Goes straight to Bonded with no Bonding step or pairing prompt, and the broadcast
            // lacks Android's bond state extras.
            BondState = Bond.Bonded;
            Task.Run(() => Context.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this)));
            return true;
        }

        /// <summary>
        /// The UUID is ignored here.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    /// <summary>A serial link to a nearby device; what the device sends (AndroidStub.Bluetooth.Send) is read from InputStream.</summary>
    public class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothDevice _device;

        internal BluetoothSocket(BluetoothDevice device)
        {
            _device = device;
        }

        public bool IsConnected { get; private set; }
        public System.IO.Stream InputStream { get; private set; }

        /// <summary>An RFCOMM connect takes a moment, as on the phone.</summary>
        public void Connect()
        {
            System.Threading.Thread.Sleep(300);
            if (!BluetoothAdapter.Nearby.Any(d => d.Address == _device.Address))
                throw new Java.IO.IOException("read failed, socket might closed or timeout");
            InputStream = AndroidStub.Bluetooth.Open(_device.Address);
            IsConnected = true;
        }

        public Task ConnectAsync() => Task.Run(Connect);

        public void Close()
        {
            IsConnected = false;
            InputStream?.Dispose();
        }
    }
}

namespace Android.OS
{
    public class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }

        public override string ToString() => Uuid.ToString();
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3,
        Notification = 5
    }

    public enum Adjust
    {
        Lower = -1,
        Same = 0,
        Raise = 1,
        Mute = -100,
        Unmute = 100
    }

    public enum Tone
    {
        CdmaAlertCallGuard = 27,
        PropBeep = 24
    }

    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// Empty here: the volume never changes, unlike Android.
        /// </summary>
        public void AdjustStreamVolume(Stream streamType, Adjust direction, int flags)
        {
        }
    }

    /// <summary>A beep is a bell on the console.</summary>
    public class ToneGenerator : Java.Lang.Object
    {
        public ToneGenerator(Stream streamType, int volume)
        {
        }

        /// <summary>
        /// Stream, volume and tone type are ignored; only the length counts, kept in
        /// Screen.ToneEnds.
        /// </summary>
        public bool StartTone(Tone toneType, int durationMs)
        {
            AndroidStub.Screen.ToneEnds = DateTime.Now.AddMilliseconds(durationMs);
            Console.Error.Write('\a');
            return true;
        }

        public void Release()
        {
        }
    }
}

namespace Android.Speech
{
    public enum SpeechRecognizerError
    {
        NetworkTimeout = 1,
        Network = 2,
        Audio = 3,
        Server = 4,
        Client = 5,
        SpeechTimeout = 6,
        NoMatch = 7,
        RecognizerBusy = 8
    }

    public interface IRecognitionListener
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError([Android.Runtime.GeneratedEnum] SpeechRecognizerError error);
        void OnEvent(int eventType, Bundle @params);
        void OnPartialResults(Bundle partialResults);
        void OnReadyForSpeech(Bundle @params);
        void OnResults(Bundle results);
        void OnRmsChanged(float rmsdB);
    }

    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraCallingPackage = "calling_package";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
    }

    /// <summary>Listens until words are said (AndroidStub.Speech.Say), then hands them to its listener as the result.</summary>
    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        private IRecognitionListener _listener;

        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer();

        public void SetRecognitionListener(IRecognitionListener listener) => _listener = listener;

        public void StartListening(Intent recognizerIntent)
        {
            // The intent's language, model, result count and silence extras are ignored, and only
            // one recognizer listens at a time: starting another displaces this one.
            AndroidStub.Speech.Listening = this;
            _listener?.OnReadyForSpeech(new Bundle());
        }

        public void StopListening()
        {
            if (AndroidStub.Speech.Listening == this) AndroidStub.Speech.Listening = null;
        }

        public void Cancel() => StopListening();

        /// <summary>Releases the recognizer: it stops listening and hears nothing more.</summary>
        public void Destroy()
        {
            StopListening();
            _listener = null;
        }

        internal void Hear(string words)
        {
            StopListening();
            var results = new Bundle();
            results.PutStringArrayList(ResultsRecognition, new List<string> { words });
            // Only these three callbacks come, with one result; Android may also report RMS
            // changes and partial results, and errors such as SpeechTimeout or NoMatch, which
            // never come here.
            _listener?.OnBeginningOfSpeech();
            _listener?.OnEndOfSpeech();
            _listener?.OnResults(results);
        }
    }
}

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
        {
            var file = Path.Combine(DeviceStorage.Root, "geocodes.txt");
            // Only names equal to a line's first field, ignoring case, are found, where Android's
            // geocoder resolves free-form text; each result carries latitude and longitude only.
            IList<Address> found = !File.Exists(file) ? new List<Address>() : File.ReadAllLines(file).Select(l => l.Split('\t'))
                .Where(p => p.Length >= 3 && string.Equals(p[0].Trim(), locationName?.Trim(), StringComparison.OrdinalIgnoreCase))
                .Take(maxResults)
                .Select(p => new Address { Latitude = double.Parse(p[1], CultureInfo.InvariantCulture), Longitude = double.Parse(p[2], CultureInfo.InvariantCulture) })
                .ToList();
            return Task.FromResult(found);
        }
    }
}

namespace Android.Provider
{
    public class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's ID, made once and kept in the device folder.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                var file = Path.Combine(DeviceStorage.Root, name + ".txt");
                // Any setting name gets a random 16-hex-digit value on first read, where Android
                // returns null for a setting that is not set.
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file).Trim();
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>The libraries' resource ids are the app's, which its generated Resource class assigns.</summary>
    public static class ResourceIdManager
    {
        private static bool _done;

        public static void UpdateIdValues()
        {
            if (_done) return;
            _done = true;
            var resource = AndroidStub.Resources.AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            resource?.GetMethod("UpdateIdValues")?.Invoke(null, null);
        }
    }

    public class JniHandleOwnership
    {
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public bool Refreshing { get; set; }

        /// <summary>
        /// Raised by PullToRefresh alone, which leaves Refreshing false, unlike Android, where a
        /// pull sets it refreshing before this fires.
        /// </summary>
        public event EventHandler Refresh;

        /// <summary>The user's pull-down.</summary>
        public void PullToRefresh() => Refresh?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>Play services are there.</summary>
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always Success here; Android checks the installed Play services version.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace AndroidStub
{
    public static class Bluetooth
    {
        public const string SerialPortUuid = "00001101-0000-1000-8000-00805f9b34fb";

        private static readonly ConcurrentDictionary<string, BlockingStream> Links = new ConcurrentDictionary<string, BlockingStream>();

        internal static System.IO.Stream Open(string address) => Links[address] = new BlockingStream();

        /// <summary>The device at the address sends text down its open serial link.</summary>
        public static bool Send(string address, string text)
        {
            if (!Links.TryGetValue(address, out var link) || link.Closed) return false;
            link.Feed(System.Text.Encoding.ASCII.GetBytes(text));
            return true;
        }

        public static IEnumerable<string> Connected => Links.Keys;

        private class BlockingStream : System.IO.Stream
        {
            private readonly BlockingCollection<byte> _bytes = new BlockingCollection<byte>();

            public bool Closed => _bytes.IsAddingCompleted;

            public void Feed(byte[] data)
            {
                foreach (var b in data) _bytes.Add(b);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // A read blocks until bytes come; closing the socket ends it, as on the phone.
                if (!_bytes.TryTake(out var first, -1)) throw new Java.IO.IOException("bt socket closed, read return: -1");
                buffer[offset] = first;
                var n = 1;
                while (n < count && _bytes.TryTake(out var b)) buffer[offset + n++] = b;
                return n;
            }

            protected override void Dispose(bool disposing)
            {
                _bytes.CompleteAdding();
                base.Dispose(disposing);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => 0; set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    public static class Speech
    {
        internal static Android.Speech.SpeechRecognizer Listening { get; set; }

        /// <summary>The driver says the words; false when no recognizer is listening.</summary>
        public static bool Say(string words)
        {
            var r = Listening;
            if (r == null) return false;
            r.Hear(words);
            return true;
        }
    }
}
