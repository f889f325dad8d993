/*
 * Copies a company service received from the server into the local SQLite CompanyService table.
 * ToService looks up the local row by ID and either overwrites its name, description, price and
 * company, or builds a new unsaved object. SaveLocallyAsync persists that result with
 * InsertOrReplaceAsync. UpdateLocallyAsync instead needs the row to exist already and copies only
 * name, description and price.
 */
using GalroVex.Database;
using GalroVex.Models.Old;
using System.Threading.Tasks;
using SQLite.Net.Async;
using System.Linq.Expressions;
using System;

namespace GalroVex.Models.Server
{
    public class CompanyServiceDto
    {
        public CompanyServiceDto() { }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double BasePrice { get; set; }

        public async Task SaveLocallyAsync(int companyId)
        {
            CompanyService service = await this.ToService(companyId);
            // Rows written from server data are stored with IsDirty cleared.
            service.IsDirty = false;
            await DatabaseConnection.Instance.InsertOrReplaceAsync(service);
        }

        public async Task UpdateLocallyAsync()
        {
            // GetAsync looks the row up by primary key and, unlike ToService, has no branch that
            // creates a missing row.
            CompanyService service = await DatabaseConnection.Instance.GetAsync<CompanyService>(this.ID);
            service.BasePrice = this.BasePrice;
            service.Description = this.Description;
            service.Name = this.Name;
            await DatabaseConnection.Instance.UpdateAsync(service);
        }

        public async Task<CompanyService> ToService(int companyId)
        {
            /* Find the company service (if it exists locally), and update it with this object's information.
             * Else, make a new one with this object's properties. */
            CompanyService ret = await DatabaseConnection.Instance.Table<CompanyService>().Where(s => s.Id == this.ID).FirstOrDefaultAsync();

            if (ret != null)
            {
                ret.Name = this.Name;
                ret.Description = this.Description;
                ret.BasePrice = this.BasePrice;
                // CompanyId is overwritten as well, so an existing row is reassigned to whatever
                // company the caller passes.
                ret.CompanyId = companyId;

                // The object is changed in memory only; the caller is responsible for writing it
                // back.
                return ret;
            }

            ret = new CompanyService
            {
                Id = this.ID,
                Name = this.Name,
                Description = this.Description,
                BasePrice = this.BasePrice,
                CompanyId = companyId
            };

            return ret;
        }

    }
}
