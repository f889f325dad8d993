/*
 * Shows a job's location on a street map inside MapContainer, centred on a half-mile radius with a
 * single pin labelled with the job's name and full address. InitAsync awaits the view model's
 * initialisation before BuildMap, so BuildMap reads Job only after that step. Stored coordinates
 * are used when both are present; otherwise the address text is geocoded. A job with no location
 * gets an alert and the page pops itself.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalroVex.ViewModels;
using Xamarin.Forms.Maps;

namespace GalroVex
{
    public partial class MapItPage : ContentPage
    {
        /// <summary>
        /// The delegate matches the constructor's signature, so a caller can create pages by
        /// supplying only the view model.
        /// </summary>
        public delegate MapItPage Factory(MapItViewModel vm);
        public MapItPage(MapItViewModel vm)
        {
            InitializeComponent();
            BindingContext = ViewModel = vm;
        }

        MapItViewModel ViewModel { get; set; }

        public async Task InitAsync()
        {
            await ViewModel.InitAsync();
            await BuildMap();
        }

        public async Task BuildMap()
        {
            if (ViewModel.Job.Location == null)
            {
                await DisplayAlert("Invalid Location", "Invalid location data", "Ok");
                await Navigation.PopAsync();
                return;
            }

            // Clearing first makes a repeated BuildMap replace the earlier map rather than add a
            // second one.
            MapContainer.Children.Clear();
            // This stays at (0, 0) if geocoding returns no positions.
            Position position = new Position(0, 0);
            if (ViewModel.Job.Location.Latitude == null || ViewModel.Job.Location.Longitude == null)
            {
                var geocoder = new Geocoder();
                var approximateLocations = await geocoder.GetPositionsForAddressAsync(ViewModel.Job.Location.Full);
                // Each match overwrites the last, so with several geocoded matches the final one
                // is used.
                foreach (Position p in approximateLocations)
                {
                    position = p;
                }
            }
            else
            {
                position = new Position(ViewModel.Job.Location.Latitude.Value, ViewModel.Job.Location.Longitude.Value);
            }

            Distance mileRadius = Distance.FromMiles(0.5);
            var mapSpan = MapSpan.FromCenterAndRadius(position, mileRadius);
            var map = new Map(mapSpan);
            map.MapType = MapType.Street;

            map.VerticalOptions = LayoutOptions.FillAndExpand;
            MapContainer.Children.Add(map);
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = position,
                Label = ViewModel.Job.Name,
                Address = ViewModel.Job.Location.Full
            };

            map.Pins.Add(pin);
            // For a bid, the button caption changes to name the bid action.
            if (ViewModel.IsBid)
            {
                noteItBtn.Text = "Bid It";
            }
        }
    }
}
