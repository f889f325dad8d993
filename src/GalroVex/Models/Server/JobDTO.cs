/*
 * Maps a job received from the server into the local SQLite tables and back. SaveLocallyAsync goes
 * through ToJob, which reuses the stored Job row with the same Id or builds a new one. It writes
 * that row, then hands the job's Id to each task, note and service DTO so each saves itself under
 * that job. UpdateLocallyAsync refreshes only the job's own fields, client and signature on a row
 * that already exists. FromJob builds a partial DTO for the opposite direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Cloud;
using PCLStorage;
using System.Net.Http;
using SQLiteNetExtensions.Extensions;

namespace GalroVex.Models.Server
{
    public class JobDto : BaseGUIDDto
    {
        public JobDto() : base() { }

        public string Name { get; set; }
        public DateTime? Appointment { get; set; }
        public int? Duration { get; set; }
        public DateTime? Completed { get; set; }

        public LocationDto Location { get; set; }
        public AttachmentDto Signature { get; set; }

        /// <summary>
        /// Each child list may be null or empty, and SaveLocallyAsync skips it in either case.
        /// </summary>
        public List<JobTaskDto> Tasks { get; set; }
        public List<NoteDto> Notes { get; set; }
        public List<JobServiceDto> Services { get; set; }

        public ClientDto Client { get; set; }

        /// <summary>
        /// The job row is written first so that each child saved afterwards can refer to j.Id,
        /// which equals this.Id in both ToJob branches.
        /// </summary>
        public async Task SaveLocallyAsync(int companyId)
        {
            Job j = await this.ToJob(companyId);
            // ToJob may return an existing row, which is then replaced.
            await DatabaseConnection.Instance.InsertOrReplaceAsync(j);

            if (this.Tasks != null && Tasks.Count > 0)
            {
                foreach (var task in this.Tasks)
                {
                    await task.SaveLocallyAsync(companyId, j.Id);
                }
            }

            if (this.Notes != null && Notes.Count > 0)
            {
                foreach (var note in this.Notes)
                {
                    // Job notes are tagged NoteDto.Type.Job, while notes saved from a task use
                    // NoteDto.Type.Task under the task's Id.
                    await note.SaveLocallyAsync(companyId, j.Id, NoteDto.Type.Job);
                }
            }

            if (this.Services != null && Services.Count > 0)
            {
                foreach (var service in this.Services)
                {
                    await service.SaveLocallyAsync(companyId, j.Id);
                }
            }
        }

        /// <summary>
        /// The job must already exist, since the row is loaded rather than created. Tasks, notes,
        /// services and CompanyId keep their stored values.
        /// </summary>
        public async Task UpdateLocallyAsync(int companyId)
        {
            var job = await DatabaseConnection.Instance.GetWithChildrenAsync<Job>(this.Id);

            job.Id = this.Id;
            job.Name = this.Name;
            job.Appointment = this.Appointment;
            job.Duration = this.Duration;
            job.Completed = this.Completed;

            // A null Client keeps the client already on the row instead of clearing it.
            if (this.Client != null)
                job.Client = await this.Client.ToClient(companyId);

            // The signature is written through its own update, separately from the job row.
            if (Signature != null)
                await Signature.UpdateLocallyAsync();

            await DatabaseConnection.Instance.UpdateAsync(job);
        }

        /// <summary>
        /// Client, Client.Location and at least one entry in Client.Contacts must be present, or
        /// this throws. Only the first contact is carried over, so a client with three contacts is
        /// stored with one.
        /// </summary>
        public async Task<Job> ToJob(int companyId)
        {
            var job = await DatabaseConnection.Instance.Table<Job>().Where(l => l.Id == this.Id).FirstOrDefaultAsync();

            List<Contact> contacts = new List<Contact>();
            contacts.Add(new Contact
            {
                ClientId = this.Client.Id,
                Email = this.Client.Contacts[0].Email,
                FirstName = this.Client.Contacts[0].FirstName,
                Id = this.Client.Contacts[0].Id,
                LastName = this.Client.Contacts[0].LastName,
                Phone = this.Client.Contacts[0].Phone,
                Title = this.Client.Contacts[0].Title
            });

            // Both branches build the same Client from the DTO. The existing row only supplies the
            // record to overwrite, so stored values of fields not set here survive.
            if (job != null)
            {
                job.Name = this.Name;
                job.Appointment = this.Appointment;
                job.Duration = this.Duration;
                job.CompanyId = companyId;
                job.Completed = this.Completed;
                job.Client = new Models.Old.Client
                {
                    CompanyId = this.Client.CompanyId,
                    Contacts = contacts,
                    Id = this.Client.Id,
                    JobId = this.Id,
                    Location = await this.Client.Location.ToLocation(),
                    LocationId = this.Client.Location.Id,
                    Name = this.Client.Name
                };

                return job;
            }
            else
            {
                var freshJob = new Job
                {
                    Id = this.Id,
                    Appointment = this.Appointment,
                    Duration = this.Duration,
                    Completed = this.Completed,
                    CompanyId = companyId,
                    Name = this.Name,
                    Client = new Models.Old.Client
                    {
                        CompanyId = this.Client.CompanyId,
                        Contacts = contacts,
                        Id = this.Client.Id,
                        JobId = this.Id,
                        Location = await this.Client.Location.ToLocation(),
                        LocationId = this.Client.Location.Id,
                        Name = this.Client.Name
                    }
                };

                return freshJob;
            }
        }

        /// <summary>
        /// Only Id, Appointment, Completed, Name and Signature are copied. Duration, Location,
        /// Client and the child lists stay null in the result.
        /// </summary>
        public static JobDto FromJob(Job j)
        {
            var jobDto = new JobDto
            {
                Id = j.Id,
                Appointment = j.Appointment,
                Completed = j.Completed,
                Name = j.Name,
                Signature = AttachmentDto.FromAttachment(j.Signature)
            };
            return jobDto;
        }
    }
}
