/*
 * Reads the current company and the signed-in user's permission row from the local database,
 * selecting both by the company and user ids held in Settings.
 */
using GalroVex.Database;
using GalroVex.Services.Interfaces;
using GalroVex.Models.Old;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using GalroVex.Core;

namespace GalroVex.Services
{
    public class CompanyService : ICompanyService, IService
    {
        public CompanyService() { }

        public async Task<Company> GetCurrentCompanyAsync()
        {
            // Returns null when no company matches the current setting.
            var company = await DatabaseConnection.Instance.Table<Company>().Where(c => c.Id == Settings.CurrentCompany).FirstOrDefaultAsync();
            // Only this company's services flagged OriginalService are attached. The null check
            // skips the second query and avoids dereferencing a missing company.
            if (company != null) company.CompanyServices = await DatabaseConnection.Instance.Table<Models.Old.CompanyService>().Where(c => c.CompanyId == company.Id && c.OriginalService).ToListAsync();

            return company;
        }

        public async Task<UserPermission> GetUserPermissionsAsync()
        {
            // The signed-in user's permission row for the current company; null when there is none.
            UserPermission userPermission = await DatabaseConnection.Instance.Table<UserPermission>().Where(c => c.CompanyId == Settings.CurrentCompany && c.UserId == Settings.UserID)?.FirstOrDefaultAsync();
            // The result depends on Settings.CurrentCompany and Settings.UserID being set before
            // the call.
            return userPermission;
        }
    }
}
