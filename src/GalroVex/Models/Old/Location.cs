/*
 * Stores a postal address with optional coordinates and timestamp, linked to a Client by string
 * id, and builds display strings from the stored parts on each read.
 */
using SQLiteNetExtensions.Attributes;
using System;

namespace GalroVex.Models.Old
{
	public class Location : BaseGUIDModel
	{
		public Location()
		{
		}

		public String Name { get; set; }
		public String Street1 { get; set; }
		public String Street2 { get; set; }
		/// <summary>
		/// A missing Street2 leaves a trailing space, e.g. "12 Main St ".
		/// </summary>
		public String Street
		{
			get {
				return String.Format("{0} {1}", this.Street1, this.Street2);
			}
		}

		public String City { get; set; }
		public String State { get; set; }
		public String Zip { get; set; }
		public String CityStateZip
		{
			get
			{
                // Example: "Austin, TX 78701".
                return string.Format("{0}, {1} {2}", this.City, this.State, this.Zip);
			}
		}
		public String Full
		{
			get
			{
                // Example: "12 Main St Apt 4 Austin, TX 78701"; with no Street2, two spaces appear
                // before the city.
                return String.Format("{0} {1}", this.Street, this.CityStateZip);
			}
		}



        public Double? Latitude { get; set; }

        public Double? Longitude { get; set; }

        public DateTime? TimeStamp { get; set; }

        [ForeignKey(typeof(Client))]
        public String ClientId { get; set; }


	}
}
