using System;
using System.IO;
using System.Threading.Tasks;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Droid.Services;
using MvvmCross;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The app's start on the Android host stand-in, and the first screens on it.</summary>
    public class StartTests
    {
        [Fact]
        public async Task TheStartRegistersTheDroidServicesAndOpensThePrivacyPolicy()
        {
            await Device.Start();

            Assert.IsType<DisplayAlert>(Mvx.IoCProvider.Resolve<IDialogService>());
            Assert.IsType<FileService>(Mvx.IoCProvider.Resolve<IFileService>());
            Assert.IsType<ImageService>(Mvx.IoCProvider.Resolve<IImageService>());
            Assert.IsType<MapService>(Mvx.IoCProvider.Resolve<IMapService>());
            Assert.IsType<VersionService>(Mvx.IoCProvider.Resolve<IVersionService>());
            Assert.IsType<AutoSelectScannerService>(Mvx.IoCProvider.Resolve<IScannerService>());
            Assert.IsType<SpeechToTextService>(Mvx.IoCProvider.Resolve<ISpeechToTextService>());
            Assert.IsType<PrinterDiscoveryService>(Mvx.IoCProvider.Resolve<IPrinterDiscoveryService>());
            Assert.IsType<BluetoothSearchService>(Mvx.IoCProvider.Resolve<IBluetoothSearchService>());
            Device.Shows("== Privacy Policy ==", Device.Phone.Render());
        }

        [Fact]
        public async Task AcceptingThePrivacyPolicyOnItsScreenOpensTheMainScreen()
        {
            await Device.Start();
            Device.Do("check checkBoxPrivacyPolicyAccept");
            Device.Do("check switchCamera");
            Device.Do("check switchMicrophone");
            var screen = await Device.Reach("== Delivery Plus ==", "tap btnAccept");
            Device.Shows("[ibtnRefresh]", screen);
            Assert.True(Settings.PrivacyPolicyAccepted);
        }

        [Fact]
        public async Task ThePrivacyPolicyIsRefusedUntilItsBoxIsChecked()
        {
            await Device.Start();
            Device.Do("tap btnAccept");

            await Device.Until(() => Device.Dialogs.Saw("You must accept privacy policy"));
            Device.Shows("== Privacy Policy ==", Device.Phone.Render());
            Assert.False(Settings.PrivacyPolicyAccepted);
        }

        [Fact]
        public async Task TheSetupScreenSavesTheServerSettingsAndRefusesABadAddress()
        {
            await Device.Start(() =>
            {
                Device.AcceptedPrivacyPolicy();
                Settings.AllowCamera = true;
                Settings.AllowMicrophone = true;
            });
            await Device.Reach("== Setup ==", "tap ibtnSettings");
            Device.Do("type txtSystemID DPTEST", "type txtInternalIP 300.1.2.3", "type txtInternalPort 1951", "tap btnSaveSettings");
            await Device.Until(() => Device.Dialogs.Saw("Internal IP is Invalid"));
            Device.Shows("== Setup ==", Device.Phone.Render());
            Assert.Equal(string.Empty, Settings.SystemID);

            await Device.Reach("== Delivery Plus ==", "type txtInternalIP 127.0.0.1", "tap btnSaveSettings");
            Assert.Equal("DPTEST", Settings.SystemID);
            Assert.Equal("127.0.0.1", Settings.InternalIP);
            Assert.Equal(1951, Settings.InternalPort);
        }

        [Fact]
        public async Task TheFileServiceSavesTextIntoTheDeviceFolder()
        {
            await Device.Start();
            var path = await Mvx.IoCProvider.Resolve<IFileService>().SaveTextAsync("notes.txt", new[] { "first", "second" });

            Assert.StartsWith(Device.Folder, path);
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(path));
        }
    }
}
