/*
 * A local table row for one client contact, tied to its client by the ClientId foreign key.
 */
using SQLiteNetExtensions.Attributes;
using System;

namespace GalroVex.Models.Old
{
    /// <summary>
    /// A person to reach at a client.
    /// </summary>
    public class Contact : BaseGUIDModel
    {
        public Contact()
        {
        }

        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Title { get; set; }
        public String Email { get; set; }
        public String Phone { get; set; }

        [ForeignKey(typeof(Client))]
        public String ClientId { get; set; }

        /// <summary>
        /// This column has no foreign key attribute, so no relation is loaded from it.
        /// </summary>
        public String LocationId { get; set; }
    }
}
