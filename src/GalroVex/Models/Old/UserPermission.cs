/*
 * Permission levels as strings, with checks for them, and a per-user, per-company row of
 * permission strings and role flags. The levels nest: execute passes all three checks, edit passes
 * the edit and view checks, and view passes only the view check. Any other string, including an
 * empty string or null, passes none. The level fields are public static and not readonly, so
 * assigning a new value to one changes what the checks accept.
 */
using System;
using SQLiteNetExtensions.Attributes;

namespace GalroVex.Models.Old
{
    public class PermissionTypes
    {
        public static string execute = "execute";
        public static string edit = "edit";
        public static string view = "view";
        public static string none = "";

        public PermissionTypes() { }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so "Execute" returns false.
        /// </summary>
        public static bool IsExecutable(string permissionString)
        {
            if (permissionString == execute)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Accepts both "edit" and "execute", because execute includes edit.
        /// </summary>
        public static bool IsEditable(string permissionString)
        {
            if (permissionString == execute || permissionString == edit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For example, "view" returns true here but false from IsEditable.
        /// </summary>
        public static bool IsViewable(string permissionString)
        {
            if (permissionString == execute || permissionString == edit || permissionString == view )
            {
                return true;
            }
            return false;
        }

    }

    /// <summary>
    /// One row for each user and company, linked to the company by an int key and to the employment
    /// details by a string key. The string fields hold values for each feature area, and the
    /// booleans record the user's roles at that company.
    /// </summary>
    public class UserPermission : BaseGUIDModel
    {
        public UserPermission()
        {
        }

        public int? UserId { get; set; }

        [ForeignKey(typeof(Company))]
        public int CompanyId { get; set; }

        [ForeignKey(typeof(EmploymentDetails))]
        public String EmploymentDetailsId { get; set; }

        public string Client { get; set; }
        public string ClientAdd { get; set; }
        public string Employee { get; set; }
        public string EmployeeAdd { get; set; }
        public string EmployeeTerminate { get; set; }
        public string Finances { get; set; }
        public string Invoices { get; set; }
        public string JobAdd { get; set; }
        public string JobDelete { get; set; }
        public string JobSummary { get; set; }
        public string PaymentGateway { get; set; }
        public string Reports { get; set; }
        public string ServiceActualPrice { get; set; }
        public string ServiceAdd { get; set; }
        public string ServiceBasePrice { get; set; }
        public string ServiceDelete { get; set; }
        public string ServiceQuantity { get; set; }

        /// <summary>
        /// Stored as a string like the other feature fields above.
        /// </summary>
        public string AccessBackend { get; set; }

        // The company and the user's roles there
        public string CompanyName { get; set; }
        public string CompanyImageUrl { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsTeamManager { get; set; }
        public bool IsLocationManager { get; set; }
        public bool IsJobCreator { get; set; }
        public string PayrollSystem { get; set; }

    }
}
