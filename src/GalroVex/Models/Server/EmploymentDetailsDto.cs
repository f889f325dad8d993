/*
 * Stores an employment record received from the server in the local SQLite database, together with
 * its company and permissions. SaveLocallyAsync builds the local EmploymentDetails row through
 * ToEmploymentDetails and writes it. It then saves the company, saves the permissions under that
 * company's id, and writes the row again with its relationships. Company, Permissions and
 * Company.Id must be set, because .Value on an empty nullable throws.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using GalroVex.Core;
using Newtonsoft.Json;
using GalroVex.Database;
using GalroVex.Models.Old;
using SQLite.Net.Async;
using SQLiteNetExtensions.Extensions;
using GalroVex.Cloud;
using PCLStorage;

namespace GalroVex.Models.Server
{
    public class EmploymentDetailsDto : BaseGUIDDto
    {
        public EmploymentDetailsDto() : base()
        {
        }

        public string Title { get; set; }

        public CompanyDto Company { get; set; }

        public UserPermissionDto Permissions { get; set; }

        public async Task SaveLocallyAsync(int userId)
        {
            EmploymentDetails ed = await ToEmploymentDetails(userId);
            await DatabaseConnection.Instance.InsertOrReplaceAsync(ed);

            // The company and permissions are saved after the first insert and before
            // UpdateWithChildrenAsync, so the final relationship write finds the related rows
            // already stored.
            await Company.SaveLocallyAsync();
            Company c = await Company.ToCompany();
            await Permissions.SaveLocallyAsync(c.Id.Value, userId);

            await DatabaseConnection.Instance.UpdateWithChildrenAsync(ed);
        }

        private async Task<EmploymentDetails> ToEmploymentDetails(int userId)
        {
            // Looks up an existing row by this DTO's Id. A found row is edited in place so its
            // other columns survive; otherwise a new row is built.
            var user = await DatabaseConnection.Instance.Table<EmploymentDetails>().Where(l => l.Id == this.Id).FirstOrDefaultAsync();

            EmploymentDetails ed;

            if (user != null)
            {
                // Update user
                user.CompanyId = Company.Id.Value;
                user.Title = Title;
                user.Permissions = await Permissions.ToUserPermission(Company.Id.Value, userId);
                ed = user;
            }
            else
            {
                // Add user

                ed = new EmploymentDetails()
                {
                    Id = this.Id,
                    UserId = userId,
                    CompanyId = Company.Id.Value,
                    Title = Title,
                    Permissions = await Permissions.ToUserPermission(Company.Id.Value, userId)
                };
            }

            return ed;
        }
    }
}
