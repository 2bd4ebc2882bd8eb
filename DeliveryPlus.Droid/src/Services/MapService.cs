/*
 * Answers whether Google Play Services geocoding can be used, asks for or checks location
 * permission, and turns a street address into a latitude and longitude. The geocoding call keeps
 * only the first match from Android's Geocoder and wraps it with the caller's name, address and
 * stop status. A lookup with no match, or one that throws, yields null.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Android.Locations;
using DeliveryPlus.Core.Services;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace DeliveryPlus.Droid.Services
{
    internal class MapService : IMapService
    {
        public bool GeocodingAvailable
        {
            get
            {
                bool bAvailable = false;
                try
                {
                    // Any result other than ConnectionResult.Success, such as services missing or
                    // needing an update, counts as unavailable. An exception also leaves false.
                    bAvailable = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context) == ConnectionResult.Success;
                }
                catch
                {
                    // Do nothing
                }
                return bAvailable;
            }
        }

        public async Task<bool> RequestLocationAccess()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
            {
                // Location permission access automatically granted for devices < 23
                return true;
            }


            // Checks before requesting, so an already granted permission never shows a prompt. A
            // single denial returns false.
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

            if (status != PermissionStatus.Granted)
            {
                System.Console.WriteLine("Does not have location permission granted, requesting.");
                status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();

                if (status != PermissionStatus.Granted)
                {
                    System.Console.WriteLine("Location permission Denied.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike RequestLocationAccess, this only reads the current status and never prompts, so
        /// it can be called without interrupting the user.
        /// </summary>
        public static async Task<bool> IsLocationAccessAvailable()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
            {
                // Location permission access automatically granted for devices < 23
                return true;
            }

            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

            return status == PermissionStatus.Granted;
        }

        public async Task<GeocodedLocation> GeocodeLocationAsync(string LocationDescription, DeliveryPlus.Core.Enums.StopStatus LocationStatus, string LocationAddress)
        {
            Geocoder gc = new Geocoder(Application.Context);
            GeocodedLocation retVal = null;

            try
            {
                // Asks for at most one result, so the loop below runs at most once.
                var address = await gc.GetFromLocationNameAsync(LocationAddress, 1);

                foreach (var a in address)
                {
                    retVal = new GeocodedLocation()
                    {
                        Name = LocationDescription,
                        Address = LocationAddress,
                        StopStatus = LocationStatus,
                        Position = new Position() { Latitude = a.Latitude, Longitude = a.Longitude }
                    };
                    break;
                }
                
            }
            catch(Exception exc)
            {
                Console.WriteLine("Exception : " + exc.Message);
                Console.WriteLine("Stack Trace : " + exc.StackTrace);
            }

            // Null when the geocoder found nothing or threw. The exception is only written to the
            // console.
            return retVal;
        }

    }
}
