using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidStub;
using DeliveryPlus.Core;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeliveryPlus.Tests
{
    /// <summary>
    /// The test's phone: its own device folder for this run, the app started through Setup,
    /// and a dialog service that records each alert and answers from a queue (OK by default).
    /// </summary>
    public static class Device
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "deliveryplus-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly ScriptedDialogs Dialogs = new ScriptedDialogs();

        static Device()
        {
            Environment.SetEnvironmentVariable("ANDROID_STUB_DIR", Folder);
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        public static MvxViewModelStackPresenter Presenter => (MvxViewModelStackPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        public static IMvxViewModel Top => Presenter.Top;

        /// <summary>A fresh start of the app on a device with no settings and an empty database.</summary>
        public static async Task Start(Action before = null)
        {
            File.Delete(Path.Combine(DeviceStorage.Root, "settings.txt"));
            before?.Invoke();
            Dialogs.Clear();
            var setup = new TestSetup();
            setup.Initialize();
            await DeliveryPlusDB.ClearAllTables();
            await setup.StartAsync();
        }

        /// <summary>A start with the privacy policy accepted and the server settings pointing at 127.0.0.1:port.</summary>
        public static Task StartPointedAt(int port, string systemID = "DPTEST") => Start(() =>
        {
            Settings.PrivacyPolicyAccepted = true;
            Settings.SystemID = systemID;
            Settings.InternalIP = "127.0.0.1";
            Settings.InternalPort = port;
        });

        public static int ClosedPort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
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

        private class TestSetup : MvxSetup<App>
        {
            protected override void InitializeFirstChance()
            {
                Mvx.IoCProvider.RegisterSingleton<IDialogService>(Dialogs);
                Mvx.IoCProvider.RegisterSingleton<IFileService>(new DeviceFiles());
            }
        }
    }

    public class ScriptedDialogs : IDialogService
    {
        public readonly List<string> Shown = new List<string>();
        public readonly Queue<DialogButton?> Answers = new Queue<DialogButton?>();

        public void Clear()
        {
            lock (Shown) Shown.Clear();
            Answers.Clear();
        }

        public bool Saw(string text)
        {
            lock (Shown) return Shown.Any(s => s.Contains(text));
        }

        public Task<DialogButton?> DisplayAlertAsync(string Title, string Message, string Button1Text, string Button2Text, string Button3Text)
        {
            lock (Shown) Shown.Add(Title + ": " + Message);
            return Task.FromResult(Answers.Count > 0 ? Answers.Dequeue() : DialogButton.OKButton);
        }

        public void WarningBeep() { }
        public void ShortBeep() { }

        public Task ShowToastAsync(string Message)
        {
            lock (Shown) Shown.Add(Message);
            return Task.CompletedTask;
        }
    }

    internal class DeviceFiles : IFileService
    {
        public string GetPhotoDir() => DeviceStorage.Folder("Pictures");
        public string GetLocalFilePath(string fileName) => Path.Combine(DeviceStorage.Root, fileName);
        public List<FilenameInfo> GetAllFilesInDirectory(string dirName) => new List<FilenameInfo>();
        public string SaveScreenshot(string fileName) => null;

        public async Task<string> SaveTextAsync(string filename, string[] text)
        {
            var path = GetLocalFilePath(filename);
            await File.WriteAllLinesAsync(path, text);
            return path;
        }

        public Task<bool> CopyFile(string sourceFile, string destinationFile, bool placeInPublicDir = true) => Task.FromResult(false);
        public void OpenURL(string urlstring) { }
    }
}
