// Stand-in for the phone itself: the host's settings (hostsettings.json), the things a real phone
// would supply: the cloud address the app is pointed at, the photo its camera takes, its position and the
// addresses its geocoder finds.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GalroVex.Host
{
    public class HostSettings
    {
        /// <summary>
        /// The cloud the app talks to; empty starts the stand-in cloud server in-process.
        /// </summary>
        public string BaseURL { get; set; }

        public string SingleSignOnURL { get; set; }

        /// <summary>
        /// The photo the camera takes (a JPEG or PNG file); empty means no camera.
        /// </summary>
        public string CameraPhoto { get; set; }

        /// <summary>
        /// The phone's position; geolocation is off unless both are set.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// The addresses the map's geocoder finds, each with its position.
        /// </summary>
        public List<Place> Places { get; set; } = new List<Place>();

        /// <summary>
        /// Reads the settings; a relative CameraPhoto is taken from the settings file's folder.
        /// </summary>
        public static HostSettings Load(string path)
        {
            var settings = JsonConvert.DeserializeObject<HostSettings>(File.ReadAllText(path)) ?? new HostSettings();
            if (!string.IsNullOrEmpty(settings.CameraPhoto))
            {
                settings.CameraPhoto = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), settings.CameraPhoto));
            }
            return settings;
        }
    }

    public class Place
    {
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
