/*
 * Turns a company sent by the server into a local Company row and writes it, then its location, to
 * the local database. SaveLocallyAsync calls ToCompany, which looks up a row with the same Id,
 * then inserts or replaces the result before saving any nested location.
 */
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GalroVex.Models.Server
{
    using Database;
    using Old;

    public class CompanyDto
    {
        public int? Id { get; set; }

        public LocationDto Location { get; set; }

        public string Name { get; set; }

        public async Task SaveLocallyAsync()
        {
            var company = await this.ToCompany();
            await DatabaseConnection.Instance.InsertOrReplaceAsync(company);

            if (this.Location != null)
            {
                await this.Location.SaveLocallyAsync();
            }
        }

        public async Task<Company> ToCompany()
        {
            var existing = await (from l in DatabaseConnection.Instance.Table<Company>()
                                   where l.Id == this.Id
                                   select l).FirstOrDefaultAsync();
            // An existing row keeps its other columns; only Name is overwritten.
            if (existing != null)
            {
                existing.Name = this.Name;
                return existing;
            }
            else
            {
                return new Company
                {
                    Id = this.Id,
                    Name = this.Name
                };
            }
        }
    }
}
