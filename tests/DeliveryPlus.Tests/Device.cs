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
    /// button (or the answers queued) and remembers what it said.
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

        /// <summary>A fresh start of the app on a device with no settings and an empty database.</summary>
        public static async Task Start(Action before = null)
        {
            File.Delete(Path.Combine(DeviceStorage.Root, "settings.txt"));
            if (_started)
                await DeliveryPlusDB.ClearAllTables();
            _started = true;
            before?.Invoke();
            Dialogs.Clear();
            Phone = new Phone(TextWriter.Null);
            await Task.Run(() => Phone.Launch());
        }

        /// <summary>A start with the privacy policy accepted and the server settings pointing at 127.0.0.1:port.</summary>
        public static Task StartPointedAt(int port, string systemID = "DPTEST") => Start(() =>
        {
            AcceptedPrivacyPolicy();
            Settings.SystemID = systemID;
            Settings.InternalIP = "127.0.0.1";
            Settings.InternalPort = port;
        });

        /// <summary>The policy accepted for this version of the app (its manifest's versionName).</summary>
        public static void AcceptedPrivacyPolicy()
        {
            Settings.PrivacyPolicyAccepted = true;
            Settings.PrivacyPolicyVersion = "1.0";
        }

        public static int ClosedPort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>One action on the screen, as the host takes it, and the screen after it.</summary>
        public static string Do(string action)
        {
            Phone.Do(action);
            return Phone.Render();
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
        public readonly Queue<DialogButton> Answers = new Queue<DialogButton>();

        public void Clear()
        {
            lock (Shown) Shown.Clear();
            lock (Answers) Answers.Clear();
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
            if (alert == null || !open) return;
            lock (Shown) Shown.Add(alert.Title + ": " + alert.Message);
            DialogButton answer;
            lock (Answers) answer = Answers.Count > 0 ? Answers.Dequeue() : DialogButton.OKButton;
            Task.Run(() => alert.Choose(alert.Buttons[Math.Min((int)answer, alert.Buttons.Count - 1)].Key));
        }
    }
}
