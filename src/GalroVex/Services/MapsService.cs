using System;
using System.Globalization;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace GalroVex.Services
{
    /// <summary>
    /// Hands a position to the phone's maps app.
    /// </summary>
    public class MapsService : IMapsService
    {
        public void NavigateTo(Position position)
        {
            Device.OpenUri(new Uri(string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={0},{1}", position.Latitude, position.Longitude)));
        }
    }
}
