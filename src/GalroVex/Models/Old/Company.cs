/*
 * A company row with an int key, taken from BaseIdModel. SQLiteNetExtensions attributes link it to
 * one Location through a string key and to its jobs and company services.
 */
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace GalroVex.Models.Old
{
    public class Company : BaseIdModel
    {
        public Company()
        {
        }

        public string Name { get; set; }
        /// <summary>
        /// Saving a company from a cloud CompanyDTO always sets this to true.
        /// </summary>
        public bool IsActive { get; set; }

        [ForeignKey(typeof(Location))]
        public string LocationId { get; set; }

        [OneToOne]
        public Location Location { get; set; }

        [OneToMany]
        public List<Job> Jobs { get; set; }

        [OneToMany]
        public List<CompanyService> CompanyServices { get; set; }

    }

}
