/*
 * Maps address data between this transfer shape and the local Location table, renaming Providence
 * to State and PostalCode to Zip in both directions. ToLocation fetches the stored row with the
 * same Id and overwrites its address fields, or builds a new row when none exists.
 * SaveLocallyAsync runs that, clears IsDirty and writes the result. FromLocation goes the other
 * way and gives null for a null input.
 */
using GalroVex.Database;
using GalroVex.Models.Old;
using SQLite.Net.Async;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalroVex.Models.Server
{
    public class LocationDto
    {
        public LocationDto() { }

        public string Id { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string Providence { get; set; }
        public string PostalCode { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        public async Task SaveLocallyAsync()
        {
            var loc = await ToLocation();

            // IsDirty is cleared before the write, so the stored row is not flagged dirty after
            // this save.
            loc.IsDirty = false;

            // Insert-or-replace covers both the updated existing row and a brand-new one from
            // ToLocation, so one call handles either case.
            await DatabaseConnection.Instance.InsertOrReplaceAsync(loc);
        }

        /// <summary>
        /// Saves the location of a job and answers it.
        /// </summary>
        public async Task<LocationDto> SaveJobLocationAsync(string jobId)
        {
            // Delegates to SaveLocallyAsync and returns the same instance, not a copy.
            await SaveLocallyAsync();
            return this;
        }

        public static LocationDto FromLocation(Location l)
        {
            if (l == null)
                return null;
            return new LocationDto
            {
                Id = l.Id,
                Street1 = l.Street1,
                Street2 = l.Street2,
                City = l.City,
                Providence = l.State,
                PostalCode = l.Zip,
                Latitude = l.Latitude,
                Longitude = l.Longitude
            };
        }

        public async Task<Location> ToLocation()
        {
            var location = await DatabaseConnection.Instance.Table<Location>().Where(l => l.Id == Id).FirstOrDefaultAsync();

            // Reusing the fetched row keeps the stored values of any Location columns that are not
            // assigned here.
            if (location != null)
            {
                location.Street1 = Street1;
                location.Street2 = Street2;
                location.City = City;
                location.State = Providence;
                location.Zip = PostalCode;
                location.Latitude = Latitude;
                location.Longitude = Longitude;
            }
            else
            {
                // No stored row has this Id, so a fresh one is built; columns not set here keep
                // their defaults.
                location = new Location
                {
                    Id = Id,
                    Street1 = Street1,
                    Street2 = Street2,
                    City = City,
                    State = Providence,
                    Zip = PostalCode,
                    Latitude = Latitude,
                    Longitude = Longitude
                };
            }

            return location;
        }
    }
}
