using DeliveryPlus.Core;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Droid.Services;
using MvvmCross;
using MvvmCross.Platforms.Android.Core;

namespace DeliveryPlus.Droid
{
    /// <summary>
    /// Registers each Android service under the core interface it implements, before
    /// App.Initialize resolves them.
    /// </summary>
    public class Setup : MvxAndroidSetup<App>
    {
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDialogService, DisplayAlert>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileService, FileService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IImageService, ImageService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMapService, MapService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVersionService, VersionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IScannerService, AutoSelectScannerService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISpeechToTextService, SpeechToTextService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPrinterDiscoveryService, PrinterDiscoveryService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothSearchService, BluetoothSearchService>();

            // The recognizer must be made on the UI thread, which runs the setup.
            DeliveryPlusSpeechService.Initialize();
        }
    }
}
