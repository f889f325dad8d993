/*
 * Carries one user's permission flags as strings and turns them into a local UserPermission row.
 * ToUserPermission looks for a stored row with the same Id. If it finds one, it overwrites the
 * row's seventeen flag fields; if not, it builds a new row that also records the company and user
 * ids. SaveLocallyAsync runs that conversion, clears IsDirty and passes the row to
 * InsertOrReplaceAsync.
 */
using Newtonsoft.Json;
using GalroVex.Database;
using GalroVex.Models.Old;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalroVex.Models.Server
{
    public class UserPermissionDto 
    {
        public UserPermissionDto() { }
        public string Id { get; set; }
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
        /// IsDirty is cleared on every row written here, including an existing stored row that had
        /// it set, so the saved row no longer carries that flag.
        /// </summary>
        public async Task SaveLocallyAsync(int companyId, int userId)
        {
            var localPermission = await ToUserPermission(companyId, userId);
            localPermission.IsDirty = false;
            await DatabaseConnection.Instance.InsertOrReplaceAsync(localPermission);
        }

        public async Task<UserPermission> ToUserPermission(int companyId, int userId)
        {

            // The match is on the string Id alone; companyId and userId play no part in finding a
            // row.
            var dbUserPermission = await DatabaseConnection.Instance.Table<UserPermission>().Where(l => l.Id == Id)?.FirstOrDefaultAsync();

            // For an existing row only the flags change and CompanyId and UserId keep their stored
            // values. A row stored with CompanyId 5 stays at 5 even when this is called with
            // companyId 7.
            if (dbUserPermission != null)
            {
                dbUserPermission.Client = Client;
                dbUserPermission.ClientAdd = ClientAdd;
                dbUserPermission.Employee = Employee;
                dbUserPermission.EmployeeAdd = EmployeeAdd;
                dbUserPermission.EmployeeTerminate = EmployeeTerminate;
                dbUserPermission.Finances = Finances;
                dbUserPermission.Invoices = Invoices;
                dbUserPermission.JobAdd = JobAdd;
                dbUserPermission.JobDelete = JobDelete;
                dbUserPermission.JobSummary = JobSummary;
                dbUserPermission.PaymentGateway = PaymentGateway;
                dbUserPermission.Reports = Reports;
                dbUserPermission.ServiceActualPrice = ServiceActualPrice;
                dbUserPermission.ServiceAdd = ServiceAdd;
                dbUserPermission.ServiceBasePrice = ServiceBasePrice;
                dbUserPermission.ServiceDelete = ServiceDelete;
                dbUserPermission.ServiceQuantity = ServiceQuantity;

            }
            else
            {
                // No stored row, so the new row takes its Id from this object and its CompanyId
                // and UserId from the arguments. IsDirty is not set here.
                dbUserPermission = new UserPermission()
                {
                    Id = Id,
                    Client = Client,
                    ClientAdd = ClientAdd,
                    Employee = Employee,
                    EmployeeAdd = EmployeeAdd,
                    EmployeeTerminate = EmployeeTerminate,
                    Finances = Finances,
                    Invoices = Invoices,
                    JobAdd = JobAdd,
                    JobDelete = JobDelete,
                    JobSummary = JobSummary,
                    PaymentGateway = PaymentGateway,
                    Reports = Reports,
                    ServiceActualPrice = ServiceActualPrice,
                    ServiceAdd = ServiceAdd,
                    ServiceBasePrice = ServiceBasePrice,
                    ServiceDelete = ServiceDelete,
                    ServiceQuantity = ServiceQuantity,
                    CompanyId = companyId,
                    UserId = userId
                };
            }

            // The row is only built or updated in memory; nothing is written until a caller such
            // as SaveLocallyAsync inserts it.
            return dbUserPermission;
        }

    }
}
