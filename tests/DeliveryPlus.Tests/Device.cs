using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using AndroidHost;
using AndroidStub;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeliveryPlus.Tests
{
    /// <summary>
    /// The test's phone: its own device folder for this run, the app started by the Android host
    /// stand-in as a user's launcher starts it, and a user who answers each alert with its first
    /// button and remembers what it said.
    /// </summary>
    public static class Device
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "deliveryplus-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly Dialogs Dialogs = new Dialogs();
        private static bool _started;

        static Device()
        {
            Environment.SetEnvironmentVariable("ANDROID_STUB_DIR", Folder);
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            Screen.Changed += Dialogs.OnScreenChanged;
        }

        public static Phone Phone { get; private set; }

        public static IMvxViewModel Top => MvxAndroidViewPresenter.Current.TopViewModel;

        /// <summary>
        /// A fresh start of the app on a device with no settings and an empty database; without
        /// answerAlerts, the test answers the alerts on the phone.
        /// </summary>
        public static async Task Start(Action before = null, bool answerAlerts = true)
        {
            Dialogs.Answers = answerAlerts;
            File.Delete(Path.Combine(DeviceStorage.Root, "settings.txt"));
            if (_started)
                await DeliveryPlusDB.ClearAllTables();
            _started = true;
            before?.Invoke();
            await Restart();
        }

        /// <summary>The app started again on the same phone: its settings and database stay.</summary>
        public static async Task Restart()
        {
            Dialogs.Clear();
            NewProcess();
            Phone = new Phone(TextWriter.Null);
            await Task.Run(() => Phone.Launch());
        }

        /// <summary>
        /// The app starts in a new process on a phone: the old screens' timers and scanner stop, and the statics
        /// that the last start left in App (its services and the screens subscribed to its events)
        /// go, as the old process did.
        /// </summary>
        private static void NewProcess()
        {
            foreach (var screen in MvxAndroidViewPresenter.Current.Stack)
            {
                foreach (var timer in screen.Key.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Timer)))
                    (timer.GetValue(screen.Key) as Timer)?.Dispose();
            }
            DeliveryPlus.Core.App.EnableScannerDelivery(false);
            foreach (var field in typeof(DeliveryPlus.Core.App).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) || (!field.IsInitOnly && field.FieldType.IsInterface))
                    field.SetValue(null, null);
            }
            DeliveryPlus.Core.BarcodeList.ClearAllBarcodes();
            lock (Screen.Dialogs) Screen.Dialogs.Clear();
        }

        /// <summary>A start with the privacy policy accepted and the server settings pointing at 127.0.0.1:port; before adds the test's own settings.</summary>
        public static Task StartPointedAt(int port, string systemID = "DPTEST", Action before = null, bool answerAlerts = true) => Start(() =>
        {
            AcceptedPrivacyPolicy();
            Settings.SystemID = systemID;
            Settings.InternalIP = "127.0.0.1";
            Settings.InternalPort = port;
            before?.Invoke();
        }, answerAlerts);

        /// <summary>The policy accepted, with camera and microphone allowed, for this version of the app (its manifest's versionName).</summary>
        public static void AcceptedPrivacyPolicy()
        {
            Settings.PrivacyPolicyAccepted = true;
            Settings.PrivacyPolicyVersion = "1.0";
            Settings.AllowCamera = true;
            Settings.AllowMicrophone = true;
        }

        public static int ClosedPort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Actions on the screen, as the host takes them, and the screen after the last.</summary>
        public static string Do(params string[] actions)
        {
            foreach (var action in actions)
            {
                // The user reads and answers an alert before touching the screen again.
                var end = DateTime.Now.AddSeconds(10);
                while (AlertOpen() && DateTime.Now < end)
                    Thread.Sleep(20);
                Phone.Do(action);
            }
            return Phone.Render();
        }

        private static bool AlertOpen()
        {
            lock (Screen.Dialogs) return Screen.Dialogs.OfType<AlertDialog>().Any(a => a.Title != null || a.Message != null);
        }

        /// <summary>Actions on the screen, then a wait until the text shows (a screen, a dialog); the screen then.</summary>
        public static async Task<string> Reach(string expected, params string[] actions)
        {
            if (actions.Length > 0)
                Do(actions);
            var end = DateTime.Now.AddSeconds(15);
            string screen;
            while (!(screen = Phone.Render()).Contains(expected) && DateTime.Now < end)
                await Task.Delay(50);
            Shows(expected, screen);
            return screen;
        }

        /// <summary>Fails with the whole screen when the text is not on it.</summary>
        public static void Shows(string expected, string screen)
        {
            Assert.True(screen.Contains(expected), "Expected \"" + expected + "\" on the screen:\n" + screen + "\ndialogs: " + string.Join(" / ", Dialogs.Shown));
        }

        public static async Task Until(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("The condition was not met in time");
                await Task.Delay(20);
            }
        }
    }

    public class Dialogs
    {
        public readonly List<string> Shown = new List<string>();
        public bool Answers = true;

        public void Clear()
        {
            lock (Shown) Shown.Clear();
        }

        public bool Saw(string text)
        {
            lock (Shown) return Shown.Any(s => s.Contains(text));
        }

        internal void OnScreenChanged(object sender, EventArgs e)
        {
            if (sender is string toast)
            {
                lock (Shown) Shown.Add(toast);
                return;
            }
            var alert = sender as AlertDialog;
            bool open;
            lock (Screen.Dialogs) open = Screen.Dialogs.Contains(alert);
            // A drop-down's list of choices has neither title nor message; the test chooses.
            if (!Answers || alert == null || !open || (alert.Title == null && alert.Message == null)) return;
            // The alert counts as seen once it is answered and gone from the screen.
            Task.Run(() =>
            {
                alert.Choose(alert.Buttons[0].Key);
                lock (Shown) Shown.Add(alert.Title + ": " + alert.Message);
            });
        }
    }
}
