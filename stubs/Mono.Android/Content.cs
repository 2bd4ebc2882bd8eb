// Stand-in for Android.App, Android.Content and Android.OS of Mono.Android: the application
// context, activities with their lifecycle and views, fragments, dialogs, intents and broadcasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidStub;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public PackageManager PackageManager => new PackageManager();
        /// <summary>
        /// The package name here is the namespace of the app's Application type, or "app" before
        /// one exists; Android gives the package name from the manifest.
        /// </summary>
        public string PackageName => Android.App.Application.Context?.GetType().Namespace ?? "app";

        public Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(DeviceStorage.Folder(Path.Combine("files", type ?? string.Empty)));

        /// <summary>
        /// Only the audio service is known: any other name gives null here, where Android returns
        /// the named system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == AudioService ? new Android.Media.AudioManager() : null;

        /// <summary>An activity started for an intent (a web page, say) is noted in the device folder's intents.txt.</summary>
        public void StartActivity(Intent intent)
        {
            // No activity is started here, unlike Android, which launches the one matching the
            // intent.
            File.AppendAllText(Path.Combine(DeviceStorage.Root, "intents.txt"), intent.Action + " " + intent.Data + System.Environment.NewLine);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers) Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers) Receivers.RemoveAll(r => r.Key == receiver);
        }

        /// <summary>Hands the intent to every receiver registered for its action.</summary>
        public static void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Receivers match on action alone and run at once, one after another, on the caller's
            // thread, unlike Android, which delivers broadcasts asynchronously on the main thread.
            lock (Receivers) targets = Receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList();
            foreach (var t in targets)
                t.OnReceive(Android.App.Application.Context, intent);
        }
    }

    public class ContentResolver
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        public readonly List<string> Actions = new List<string>();

        public void AddAction(string action) => Actions.Add(action);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Util.Locale value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { _extras[name] = value; return this; }

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which = -1)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }
}

namespace Android.Content.PM
{
    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        /// <summary>The version is the versionName of the app's Properties/AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Path.Combine(Path.GetDirectoryName(AndroidStub.Resources.AppAssembly.Location), "Properties", "AndroidManifest.xml");
            // The package name and flags are ignored, where Android looks the package up by name
            // and throws NameNotFoundException when it is not installed.
            var version = System.Xml.Linq.XDocument.Load(manifest).Root.Attributes().First(a => a.Name.LocalName == "versionName").Value;
            return new PackageInfo { VersionName = version };
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutStringArrayList(string key, IList<string> value) => _values[key] = value;

        public IList<string> GetStringArrayList(string key) => _values.TryGetValue(key, out var v) ? v as IList<string> : null;
    }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        M = 23,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API level 28 here; Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(DeviceStorage.Folder(type));
    }

    /// <summary>Counts down on a timer thread, ticking each interval and finishing at the end.</summary>
    public abstract class CountDownTimer : Java.Lang.Object
    {
        private readonly long _millisInFuture;
        private readonly long _interval;
        private System.Threading.Timer _timer;
        private long _left;

        protected CountDownTimer(long millisInFuture, long countDownInterval)
        {
            _millisInFuture = millisInFuture;
            _interval = Math.Max(1, countDownInterval);
        }

        public CountDownTimer Start()
        {
            Cancel();
            _left = _millisInFuture;
            // Ticks and the finish run on thread-pool threads, where Android posts them to a
            // Handler on the thread that made the timer; each tick takes a fixed interval off, so
            // 1000 ms at 300 gives ticks at 700, 400 and 100, then the finish.
            _timer = new System.Threading.Timer(_ =>
            {
                _left -= _interval;
                if (_left <= 0)
                {
                    Cancel();
                    OnFinish();
                }
                else
                    OnTick(_left);
            }, null, _interval, _interval);
            return this;
        }

        public void Cancel()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public abstract void OnFinish();
        public abstract void OnTick(long millisUntilFinished);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    public class Application : Context
    {
        public static Context Context { get; protected set; }

        /// <summary>The runtime's text encodings include the code pages, as Android's do.</summary>
        protected Application()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Context = this;
            AndroidStub.Resources.AppAssembly = GetType().Assembly;
        }

        public virtual void OnCreate()
        {
        }
    }

    /// <summary>
    /// An activity: the lifecycle calls come from whoever starts it (the host or a presenter),
    /// its content is the view tree that SetContentView builds from the app's layout.
    /// </summary>
    public class Activity : Context
    {
        private FragmentManager _fragmentManager;

        public View ContentView { get; private set; }
        public bool IsFinishing { get; private set; }
        public Window Window { get; } = new Window();
        public FragmentManager FragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this));
        public MenuInflater MenuInflater => new MenuInflater();
        public IMenu OptionsMenu { get; private set; }

        /// <summary>Raised when the activity asks to be finished, for whoever shows it.</summary>
        public static event EventHandler Finished;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>The lifecycle steps, called in Android's order by whoever shows the activity.</summary>
        public void PerformCreate(Bundle state) => OnCreate(state);
        public void PerformStart() => OnStart();
        public void PerformResume()
        {
            Screen.Activity = this;
            OnResume();
            IsResumed = true;
        }
        public void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        /// <summary>Whether its creation or return has run through OnResume and it has not paused since: only then does it take touches.</summary>
        public bool IsResumed { get; private set; }
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();

        public void SetContentView(int layoutResID)
        {
            ContentView = new LayoutInflater(this).Inflate(layoutResID, null);
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(ContentView);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        /// <summary>
        /// Runs the action at once on the calling thread; Android does so only when already on the
        /// UI thread and otherwise posts it.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        /// <summary>Builds the options menu again from OnCreateOptionsMenu.</summary>
        public void InvalidateOptionsMenu()
        {
            var menu = new Menu();
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public string Tag { get; internal set; }
    }

    /// <summary>
    /// A dialog fragment: shown, its view comes from OnCreateView and it stays on the screen's
    /// dialog list until dismissed; back or a touch outside cancels it.
    /// </summary>
    public class DialogFragment : Fragment, IDialogInterface
    {
        public View View { get; private set; }
        public bool Cancelable { get; set; } = true;

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }

        public int Show(FragmentTransaction transaction, string tag)
        {
            Activity = transaction.Manager.Owner;
            Tag = tag;
            // The view is made here at once, where Android builds it later, after the transaction
            // commits.
            View = OnCreateView(new LayoutInflater(Activity), null, null);
            transaction.Manager.Added.Add(this);
            Screen.Open(this);
            return 0;
        }

        public void Dismiss()
        {
            if (!Screen.Close(this)) return;
            Activity?.FragmentManager.Added.Remove(this);
            OnDismiss(this);
        }

        /// <summary>Back, or a touch outside the dialog.</summary>
        public void Cancel()
        {
            if (!Cancelable) return;
            OnCancel(this);
            Dismiss();
        }
    }

    public class FragmentManager
    {
        internal readonly List<Fragment> Added = new List<Fragment>();

        internal FragmentManager(Activity owner)
        {
            Owner = owner;
        }

        internal Activity Owner { get; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => Added.FirstOrDefault(f => f.Tag == tag);
    }

    public class FragmentTransaction
    {
        internal FragmentTransaction(FragmentManager manager)
        {
            Manager = manager;
        }

        internal FragmentManager Manager { get; }

        public FragmentTransaction Remove(Fragment fragment)
        {
            (fragment as DialogFragment)?.Dismiss();
            Manager.Added.Remove(fragment);
            return this;
        }

        /// <summary>
        /// The back stack is ignored here, so back does not reverse the transaction as it does on
        /// Android.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;
    }

    /// <summary>An alert on the screen's dialog list; choosing a button runs its handler and closes it.</summary>
    public class AlertDialog : IDialogInterface
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public void Show() => Screen.Open(this);

        public void Dismiss() => Screen.Close(this);

        public void Choose(string text)
        {
            var button = Buttons.First(b => string.Equals(b.Key, text, StringComparison.OrdinalIgnoreCase));
            Dismiss();
            button.Value?.Invoke(this, new DialogClickEventArgs(Buttons.IndexOf(button)));
        }

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _dialog.Cancelable = cancelable; return this; }
            /// <summary>
            /// Which is the button's place in Buttons here, not Android's BUTTON_POSITIVE,
            /// BUTTON_NEGATIVE and BUTTON_NEUTRAL (-1, -2, -3): a positive goes first, a negative
            /// second and a neutral last, so setting a negative and then a positive gives 0 to the
            /// positive and 1 to the negative.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(0, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(1, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(_dialog.Buttons.Count, text, handler);

            /// <summary>A list to choose from; the handler hears which item was chosen.</summary>
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                for (var i = 0; i < items.Length; i++)
                {
                    var which = i;
                    _dialog.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(items[i], (s, e) => handler(s, new DialogClickEventArgs(which))));
                }
                return this;
            }

            private Builder Add(int position, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Insert(Math.Min(position, _dialog.Buttons.Count), new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
                return this;
            }

            public AlertDialog Create() => _dialog;
        }
    }
}

namespace AndroidStub
{
    /// <summary>What is on the phone's screen above the activities: open dialogs and the toasts shown.</summary>
    public static class Screen
    {
        public static readonly List<object> Dialogs = new List<object>();
        public static readonly List<string> Toasts = new List<string>();

        /// <summary>The activity last resumed.</summary>
        public static Android.App.Activity Activity { get; internal set; }

        /// <summary>When the tone that is sounding ends.</summary>
        public static DateTime ToneEnds { get; internal set; }

        public static event EventHandler Changed;

        internal static void Open(object dialog)
        {
            lock (Dialogs) Dialogs.Add(dialog);
            Changed?.Invoke(dialog, EventArgs.Empty);
        }

        internal static bool Close(object dialog)
        {
            bool removed;
            lock (Dialogs) removed = Dialogs.Remove(dialog);
            if (removed) Changed?.Invoke(dialog, EventArgs.Empty);
            return removed;
        }

        internal static void Toast(string text)
        {
            lock (Toasts) Toasts.Add(text);
            Changed?.Invoke(text, EventArgs.Empty);
        }
    }
}
