/*
 * Copies a job service received from the server, along with its tasks, into local SQLite rows.
 * SaveLocallyAsync converts it with ToJobService, attaches the job id and inserts or replaces the
 * row. It then stamps each task with this Id and saves the task under the same company and job.
 * ToJobService reuses an existing row by Id, or builds a new one whose ServiceId comes from the
 * nested Service. FromJobService goes the other way and fills only Id, price and quantity.
 */
using GalroVex.Database;
using GalroVex.Models.Old;
using System.Threading.Tasks;
using SQLite.Net.Async;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;

namespace GalroVex.Models.Server
{
    public class JobServiceDto
    {
        public JobServiceDto() { }

        public string Id { get; set; }
        public double? ActualPrice { get; set; }
        public int? Quantity { get; set; }

        public List<JobTaskDto> Tasks { get; set; }
        public CompanyServiceDto Service { get; set; }

        public async Task SaveLocallyAsync(int companyId, string jobId)
        {
            JobService jobService = await this.ToJobService(companyId);
            jobService.JobId = jobId;

            await DatabaseConnection.Instance.InsertOrReplaceAsync(jobService);

            // Tasks must be non-null here; an empty list saves only the job service row.
            foreach (var task in this.Tasks)
            {
                // The parent Id is set before each save so that every task row links back to this
                // job service.
                task.JobServiceId = this.Id;
                await task.SaveLocallyAsync(companyId, jobId);
            }
        }

        /// <summary>
        /// The userId argument is not used; the call just forwards to the other overload with its
        /// arguments swapped.
        /// </summary>
        public Task SaveLocallyAsync(string jobId, int companyId, int? userId)
        {
            return SaveLocallyAsync(companyId, jobId);
        }

        public async Task UpdateLocallyAsync()
        {
            //Get the job service object that represents this one
            JobService jobService = await DatabaseConnection.Instance.GetAsync<JobService>(this.Id);
            jobService.Id = this.Id;

            //How much the client is charged for the job service
            jobService.ActualPrice = this.ActualPrice.HasValue? this.ActualPrice.Value : 0;

            // Only ActualPrice changes here; Quantity and ServiceId keep their stored values.
            await DatabaseConnection.Instance.UpdateAsync(jobService);
        }

        public static JobServiceDto FromJobService(JobService jobService)
        {
            // A null input gives a null DTO.
            if (jobService == null)
                return null;

            // Tasks and Service are left null on the returned DTO.
            return new JobServiceDto
            {
                Id = jobService.Id,
                ActualPrice = jobService.ActualPrice,

                Quantity = jobService.Quantity
            };
        }

        public async Task<JobService> ToJobService(int companyId)
        {
            // Find the job service (if it exists locally), and update it with this object's information.
            // Else, make a new one with this object's properties.
            JobService ret = await DatabaseConnection.Instance.Table<JobService>().Where(l => l.Id == this.Id).FirstOrDefaultAsync();

            if (ret != null)
            {
                // On an existing row, a missing price or quantity becomes 0, and ServiceId is left
                // as it was.
                ret.ActualPrice = this.ActualPrice.HasValue ? this.ActualPrice.Value : 0;
                ret.Quantity = this.Quantity.HasValue ? this.Quantity.Value : 0;

                return ret;
            }

            // A new row defaults a missing quantity to 1, whereas an existing row gets 0. Service
            // must be set, because ServiceId comes from its ToService; that company service is
            // only built, not saved.
            ret = new JobService()
            {
                Id = this.Id,
                ActualPrice = this.ActualPrice.HasValue ? this.ActualPrice.Value : 0,

                Quantity = this.Quantity.HasValue ? this.Quantity.Value : 1,
                ServiceId = (await this.Service.ToService(companyId)).Id
            };

            return ret;
        }
    }
}
