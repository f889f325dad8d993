/*
 * A local table row for a client. It links by foreign key to its company and to one location. Its
 * contacts point back to it through Contact.ClientId.
 */
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace GalroVex.Models.Old
{
    /// <summary>
    /// A company's client, with its location and contacts.
    /// </summary>
    public class Client : BaseGUIDModel
    {
        public Client()
        {
        }

        public String Name { get; set; }

        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }

        public String JobId { get; set; }

        /// <summary>
        /// This key is what the one-to-one Location relation loads by.
        /// </summary>
        [ForeignKey(typeof(Location))]
        public String LocationId { get; set; }

        [OneToOne]
        public Location Location { get; set; }

        /// <summary>
        /// These are the contacts whose ClientId holds this client's Id.
        /// </summary>
        [OneToMany]
        public List<Contact> Contacts { get; set; }
    }
}
