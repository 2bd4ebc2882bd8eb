// Stand-in for Xam.Plugin.Geolocator: the GPS answers the position written in position.txt in
// the device folder ("latitude,longitude"); without it there is no fix.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using AndroidStub;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new FileGeolocator();
    }

    internal class FileGeolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// The timeout is ignored and the answer comes at once from the file. The plug-in waits for
        /// a fix for up to that time.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var file = Path.Combine(DeviceStorage.Root, "position.txt");
            if (!File.Exists(file))
                throw new TaskCanceledException("No GPS fix");
            var parts = File.ReadAllText(file).Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            });
        }
    }
}
