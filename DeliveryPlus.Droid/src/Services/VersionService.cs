/*
 * Supplies the app's version name and the device's ANDROID_ID to shared code. The version is read
 * once, when the type is first used. The ID is read on every call through the content resolver of
 * the current top activity that MvvmCross reports.
 */
using System;

using Android.App;
using Android.Content.PM;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Android.Provider;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Droid.Services
{
    public class VersionService : IVersionService
    {
        public static string APP_VERSION = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName.ToString();

        public VersionService()
        {
        }

        string IVersionService.Version()
        {
            return APP_VERSION;
        }
        string IVersionService.HardwareID()
        {
            var contentResolver = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()
                .Activity.ContentResolver;
            var deviceId = Settings.Secure.GetString(contentResolver, Android.Provider.Settings.Secure.AndroidId);
            return deviceId;
        }
    }
}
