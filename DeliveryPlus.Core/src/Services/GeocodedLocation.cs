/*
 * Holds a name and address with a stop status and a Plugin.Geolocator Position, as plain settable
 * properties.
 */
using DeliveryPlus.Core.Enums;
using Plugin.Geolocator.Abstractions;

namespace DeliveryPlus.Core.Services
{
    public class GeocodedLocation
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public StopStatus StopStatus { get; set; }

        public Position Position { get; set; }
    }
}
