/*
 * One user's employment at one company: a title, an int company key, an int user key with no
 * foreign-key link, and a one-to-one link to the permission row for that employment.
 */
using System;
using SQLiteNetExtensions.Attributes;

using static GalroVex.Models.Old.PermissionTypes;

namespace GalroVex.Models.Old
{
    public class EmploymentDetails: BaseGUIDModel
    {
        public EmploymentDetails()
        {

        }


        public string Title { get; set; }

        [ForeignKey(typeof(Company))]
        public int CompanyId { get; set; }

        public int UserId { get; set; }

        [OneToOne]
        public UserPermission Permissions { get; set; }
    }
}
