/*
 * Contract for location permission and geocoding; GeocodingAvailable can be checked before
 * GeocodeLocationAsync is called.
 */
using System.Threading.Tasks;
using DeliveryPlus.Core.Enums;

namespace DeliveryPlus.Core.Services
{
    public interface IMapService
    {
        bool GeocodingAvailable { get; }

        Task<bool> RequestLocationAccess();
        Task<GeocodedLocation> GeocodeLocationAsync(string LocationDescription, StopStatus StopStatus, string LocationAddress);
    }
}
