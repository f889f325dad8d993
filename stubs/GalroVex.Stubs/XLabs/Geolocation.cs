// Stand-in for XLabs' geolocation, a device service: the position comes from a setting, and
// geolocation is off while it is unset.
using System;
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Geolocation
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(int timeout);
    }

    public class Geolocator : IGeolocator
    {
        /// <summary>
        /// The device's position, set by the host from its settings; null turns geolocation off.
        /// </summary>
        public static Position CurrentPosition { get; set; }

        public bool IsGeolocationEnabled
        {
            get { return CurrentPosition != null; }
        }

        public Task<Position> GetPositionAsync(int timeout)
        {
            var position = CurrentPosition;
            if (position == null)
                return Task.FromException<Position>(new InvalidOperationException("Geolocation is off"));
            return Task.FromResult(new Position { Latitude = position.Latitude, Longitude = position.Longitude });
        }
    }
}
