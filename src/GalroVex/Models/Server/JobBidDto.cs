/*
 * Maps a job bid between its server form and the local SQLite database. SaveLocallyAsync converts
 * the DTO with ToJobBid and stores the row. It then saves every task, note and service under the
 * job's id, company and user, and stores the location and signature. Finally it reloads the job
 * with its children and writes it back so the relationships are persisted. UpdateLocallyAsync
 * copies only the scalar fields onto the stored job, and FromJob builds a DTO from a local job.
 */
using System;
using System.Collections.Generic;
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
    public class JobBidDto : BaseGUIDDto
    {
        public JobBidDto() : base()
        {
        }
        public string Name { get; set; }

        public DateTime? Appointment { get; set; }

        public int? Duration { get; set; }

        public DateTime? Completed { get; set; }

        public LocationDto Location { get; set; }

        public AttachmentDto Signature { get; set; }

        public List<JobTaskDto> Tasks { get; set; }

        public List<NoteDto> Notes { get; set; }

        public List<JobServiceDto> Services { get; set; }

        public async Task SaveLocallyAsync(int companyId)
        {
            // The JobBid is stored first; children refer to it by j.Id.
            JobBid j = await ToJobBid(companyId);
            await DatabaseConnection.Instance.InsertOrReplaceAsync(j);

            // Tasks, Notes and Services must not be null here, while an empty list just saves
            // nothing. j.UserId holds whatever the stored row had, since ToJobBid never sets it.
            foreach (var item in Tasks)
            {
                await item.SaveLocallyAsync(j.Id, companyId, j.UserId);
            }

            foreach (var item in Notes)
            {
                await item.SaveLocallyAsync(j.Id, companyId, j.UserId);
            }

            foreach (var item in Services)
            {
                await item.SaveLocallyAsync(j.Id, companyId, j.UserId);
            }

            // The DTO's Location and Signature now hold whatever these calls return.
            Location = await Location.SaveJobLocationAsync(j.Id);
            Signature = await Signature.SaveLocallyAsync();

            // Reloading with children picks up the rows written above before
            // UpdateWithChildrenAsync writes the relationships.
            j = await DatabaseConnection.Instance.GetWithChildrenAsync<JobBid>(j.Id);

            await DatabaseConnection.Instance.UpdateWithChildrenAsync(j);
        }

        public async Task UpdateLocallyAsync()
        {
            // Expects the job to exist locally. UpdateAsync changes only the job's own columns,
            // and the signature is updated through its own DTO.
            var local = await DatabaseConnection.Instance.GetWithChildrenAsync<JobBid>(id: this.Id);

            local.Id = this.Id;
            local.Name = Name;
            local.Appointment = Appointment;
            local.Duration = Duration;
            local.Completed = Completed;

            if (Signature != null)
                await Signature.UpdateLocallyAsync();

            await DatabaseConnection.Instance.UpdateAsync(local);
        }

        public static JobBidDto FromJob(JobBid j)
        {
            // Duration, Location and the child lists are not copied and stay null.
            var jobDto = new JobBidDto()
            {
                Id = j.Id,
                Appointment = j.Appointment,
                Completed = j.Completed,
                Name = j.Name,
                Signature = AttachmentDto.FromAttachment(j.Signature)
            };
            return jobDto;
        }

        public async Task<JobBid> ToJobBid(int companyId)
        {
            // A found row is edited in place, so columns not set here, such as UserId, are kept. A
            // new row gets only these fields.
            var job = await DatabaseConnection.Instance.Table<JobBid>().Where(l => l.Id == this.Id).FirstOrDefaultAsync();

            JobBid j;

            if (job != null)
            {
                // Update job
                job.Name = Name;
                job.Appointment = Appointment;
                job.Duration = Duration;
                job.CompanyId = companyId;
                job.Completed = Completed;
                j = job;
            }
            else
            {
                // Add job

                j = new JobBid()
                {
                    Id = this.Id,
                    Appointment = Appointment,
                    Duration = Duration,
                    Completed = Completed,
                    CompanyId = companyId,
                    Name = Name
                };
            }

            return j;
        }
    }
}
