// Stand-in for Xamarin.Forms.Maps, whose renderer and geocoding service can't run here: the map,
// its pins and span, and a geocoder that finds only the addresses it is given.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Miles { get { return Meters / MetersPerMile; } }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>
        /// A span of twice the radius each way; a degree of latitude is about 69 miles.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Miles / 69.0;
            var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 0.01);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public Map(MapSpan region)
        {
            VisibleRegion = region;
            Pins = new ObservableCollection<Pin>();
        }

        public MapSpan VisibleRegion { get; private set; }
        public MapType MapType { get; set; }
        public IList<Pin> Pins { get; private set; }
    }

    public class Geocoder
    {
        /// <summary>
        /// The addresses that can be found, with their positions (the host fills it from its settings).
        /// </summary>
        public static readonly Dictionary<string, Position> Places = new Dictionary<string, Position>();

        /// <summary>
        /// The positions of the addresses in Places that equal this one, case and runs of spaces aside.
        /// </summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            Func<string, string> words = a => string.Join(" ", (a ?? "").ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            lock (Places)
                return Task.FromResult<IEnumerable<Position>>(Places.Where(p => words(p.Key) == words(address)).Select(p => p.Value).ToList());
        }
    }
}
