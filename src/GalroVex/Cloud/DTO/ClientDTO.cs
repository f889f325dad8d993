namespace GalroVex.Cloud.DTO
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// A client with its contacts and locations.
    /// </summary>
    public class ClientDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int? CompanyID { get; set; }
        public List<ContactDTO> Contacts { get; set; }
        public List<LocationDTO> Locations { get; set; }

        /// <summary>
        /// The client's own record, as it is kept locally, at its first location.
        /// </summary>
        [JsonIgnore]
        public Models.Old.Client CompanyClient
        {
            get
            {
                var location = Locations != null && Locations.Count > 0 ? Locations[0].ID : null;
                return new Models.Old.Client { Id = ID, Name = Name, CompanyId = CompanyID, LocationId = location };
            }
        }
    }

    /// <summary>
    /// A client as the client search lists it.
    /// </summary>
    public class SimpleClientDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class ContactDTO
    {
        public string ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public class LocationDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
