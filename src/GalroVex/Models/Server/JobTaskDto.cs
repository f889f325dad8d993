/*
 * Carries a job task between the server shape and the local JobTask table. SaveLocallyAsync
 * converts through ToTask, which updates the stored row with the same Id or makes a new one. It
 * writes that row and then saves each note under the task's Id. UpdateLocallyAsync refreshes only
 * the description of an existing row, and FromJobTask builds a DTO from a stored task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;

namespace GalroVex.Models.Server
{
    public class JobTaskDto : BaseGUIDDto
    {
        public JobTaskDto() : base() { }

        public string Description { get; set; }

        public List<NoteDto> Notes { get; set; }
        public JobServiceDto JobService { get; set; }
        public string JobServiceId { get; set; }

        public DateTime? CompletedOn { get; set; }
        public int? CompletedBy { get; set; }

        /// <summary>
        /// A null JobServiceId in the DTO keeps the service link already on the stored row, so a
        /// payload without it does not detach the task.
        /// </summary>
        public async Task SaveLocallyAsync(int companyId, string jobId)
        {
            Debug.WriteLine("SAVING TASK " + this.Id);
            JobTask jt = await this.ToTask(jobId);
            jt.JobServiceId = JobServiceId ?? jt.JobServiceId;
            await DatabaseConnection.Instance.InsertOrReplaceAsync(jt);

            if (Notes != null && Notes.Count > 0)
            {
                foreach (var note in this.Notes)
                {
                    await note.SaveLocallyAsync(companyId, this.Id, NoteDto.Type.Task);
                }
            }
        }

        /// <summary>
        /// Reorders the arguments for the other overload. The userId argument is not used.
        /// </summary>
        public Task SaveLocallyAsync(string jobId, int companyId, int? userId)
        {
            return SaveLocallyAsync(companyId, jobId);
        }

        /// <summary>
        /// An existing row is loaded by Id, only Description changes, and IsDirty is cleared before
        /// the update.
        /// </summary>
        public async Task UpdateLocallyAsync()
        {
            var jobTask = await DatabaseConnection.Instance.GetAsync<JobTask>(this.Id);
            jobTask.Id = this.Id;
            jobTask.Description = this.Description;
            jobTask.IsDirty = false;

            await DatabaseConnection.Instance.UpdateAsync(jobTask);
        }

        /// <summary>
        /// IsNew is false in both branches, so a task arriving here is never marked new. The caller
        /// still has to write the returned object.
        /// </summary>
        public async Task<JobTask> ToTask(string jobId)
        {
            var task = await DatabaseConnection.Instance.Table<JobTask>().Where(l => l.Id == this.Id).FirstOrDefaultAsync();

            // Update
            if (task != null)
            {
                task.JobId = jobId;
                task.Description = this.Description;
                task.IsNew = false;

                return task;
            }
            else // Create New
            {

                var jobTask = new JobTask { Id = this.Id, JobId = jobId, Description = this.Description, IsNew = false };
                return jobTask;
            }
        }

        /// <summary>
        /// Links the task to jobService by its Id and writes it. Going through ToTask also rewrites
        /// JobId and Description from this DTO.
        /// </summary>
        public async Task AssociateJobService(string jobId, JobService jobService)
        {
            var jobTask = await this.ToTask(jobId);

            if (jobTask != null)
            {
                jobTask.JobServiceId = jobService.Id;

                await DatabaseConnection.Instance.InsertOrReplaceAsync(jobTask);
            }
        }

        /// <summary>
        /// A task without a loaded JobService gets a DTO made from an empty JobService, so
        /// JobService is never null. Notes, JobServiceId and the completion fields are not copied.
        /// </summary>
        public static JobTaskDto FromJobTask(JobTask t)
        {
            var jobTask = new JobTaskDto
            {
                Id = t.Id,
                Description = t.Description,
                JobService = JobServiceDto.FromJobService(t.JobService ?? new JobService())
            };
            return jobTask;
        }
    }
}
