/*
 * Saves job tasks to the local SQLite database and announces each change through MessagingCenter.
 * The plain create, update and delete methods also add a cloud call to the resolved Queue so the
 * server is updated later, while the bid variants do only the local work. Creating or updating a
 * task writes the task, then its JobService and Service, and creating also saves the job with its
 * children. Completing a task stamps the time and user and tries to record the device position in
 * the background.
 */
using Newtonsoft.Json;
using GalroVex.Cloud;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;

namespace GalroVex.Core.Services
{
    public class JobTaskService : ITaskService
    {
        IGeolocator _geolocator;
        public JobTaskService(IJobService jobService, IGeolocator geolocator)
        {
            JobService = jobService;
            _geolocator = geolocator;
        }
        IJobService JobService { get; set; }


        /// <summary>
        /// Saves a new task
        /// </summary>
        public async Task<JobTask> CreateTask(Models.Old.Job job, JobTask task)
        {
            // CreateTask clears IsNew while CreateBidTask sets it, so the two paths leave tasks
            // with different flag values.
            task.IsDirty = true;
            task.IsNew = false;
            //save the task
            await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(task);

            // UpdateJobService reads task.JobService.Service, so the task must already have a
            // JobService with a Service before this call.
            await UpdateJobService(task);

            //update the task on the job
            await DatabaseConnection.Instance.GetChildrenAsync(job);

            // The job's children are reloaded just above, so this save writes the job together
            // with its current task list.
            job.IsDirty = true;
            await DatabaseConnection.Instance.UpdateWithChildrenAsync(job);

            //send a message out to the message center so a client can pick it up (IF NEEDED)
            MessagingCenter.Send<JobTaskService, JobTask>(this, "TaskCreated", task);

            // The queued parameters hold job.Id and a JSON snapshot of the task as it is now, so
            // changes made to the task afterwards are not part of this call.
            var queue = IoC.Resolve<Queue>();
            queue.Enqueue(new QueueItem()
            {
                CloudCall = CloudCallEnum.AddJobTaskAsync,
                CloudParameters = new List<object> { job.Id, JsonConvert.SerializeObject(task) }

            });

            return task;
        }

        public async Task<JobTask> CreateBidTask(Models.Old.Job job, JobTask task)
        {
            task.IsDirty = true;
            task.IsNew = true;
            //save the task
            await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(task);
            await UpdateJobService(task);

            //update the task on the job
            await DatabaseConnection.Instance.GetChildrenAsync(job);

            job.IsDirty = true;
            await DatabaseConnection.Instance.UpdateWithChildrenAsync(job);

            //send a message out to the message center so a client can pick it up (IF NEEDED)
            MessagingCenter.Send<JobTaskService, JobTask>(this, "TaskCreated", task);
            return task;
        }
        /// <summary>
        /// Saves a task
        /// </summary>
        public async Task<JobTask> UpdateTask(JobTask task)
        {
            task.IsDirty = true;

            await DatabaseConnection.Instance.UpdateAsync(task);
            await UpdateJobService(task);

            MessagingCenter.Send(this, "TaskUpdated", task);

            // The cloud update is queued only after the local save and the message have been sent.
            QueueTaskUpdate(task);
            return task;
        }

        private static void QueueTaskUpdate(JobTask task)
        {
            var queue = IoC.Resolve<Queue>();
            // The parameters go in the order JobId, Id, task JSON.
            queue.Enqueue(new QueueItem()
            {
                CloudCall = CloudCallEnum.UpdateJobTaskAsync,
                CloudParameters = new List<object> {task.JobId, task.Id, JsonConvert.SerializeObject(task)}
               
            });

        }
        public async Task<JobTask> UpdateBidTask(JobTask task)
        {
            task.IsDirty = true;

            await DatabaseConnection.Instance.UpdateAsync(task);

            await UpdateJobService(task);

            MessagingCenter.Send(this, "TaskUpdated", task);
            return task;
        }

        public async Task<JobTask> UpdateJobService(JobTask task)
        {
            task.IsDirty = true;

            // The Service is upserted before the JobService that refers to it.
            await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(task.JobService.Service);

            await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(task.JobService);


            return task;
        }
        public async Task DeleteTask(JobTask task)
        {
            //do a delete on all the child
            await DatabaseConnection.Instance.RunInTransactionAsync((conn) =>
            {
                // Only the task row is deleted here, inside a transaction.
                conn.Delete(task);
            });

            var queue = IoC.Resolve<Queue>();
            // The remote delete carries only the job and task ids, because the local row is
            // already gone.
            queue.Enqueue(new QueueItem()
            {
                CloudCall = CloudCallEnum.DeleteJobTaskAsync,
                CloudParameters = new List<object> { task.JobId, task.Id }

            });

        }

        public async Task DeleteBidTask(JobTask task)
        {
            //do a delete on all the child
            await DatabaseConnection.Instance.RunInTransactionAsync((conn) =>
            {
                // Nothing is queued for bid tasks, so the deletion stays local.
                conn.Delete(task);
            });

        }
        public async Task<List<JobTask>> GetTasks(Models.Old.Job job)
        {
            // A non-null list counts as loaded, even when it is empty, so the database is read
            // only when Tasks is null.
            if (job.Tasks != null)
            {
                return job.Tasks;
            }

            await DatabaseConnection.Instance.GetChildrenAsync(job);

            return job.Tasks;
        }

        public Task<CompanyService> GetServiceType(string serviceId)
        {
            return DatabaseConnection.Instance.FindWithPredicateAsync<CompanyService>(s => s.Id == serviceId);
        }

        public async Task LoadNotes(JobTask task)
        {
            await DatabaseConnection.Instance.GetChildAsync(task, t => t.Notes);
        }
        public async Task<JobTask> CompleteTask(JobTask task, int userID)
        {
            // UpdateTaskLocation is async void and is not awaited, so the save below can run
            // before a position arrives, and the coordinates are then written by a second
            // UpdateAsync.
            UpdateTaskLocation(task);

            task.CompletedOn = DateTime.Now;
            task.CompletedBy = userID;
            await DatabaseConnection.Instance.UpdateAsync(task);
            MessagingCenter.Send(this, "TaskUpdated", task);

            return task;
        }

        async void UpdateTaskLocation(JobTask task)
        {
            // Any failure, including a timeout, is swallowed and leaves the coordinates null.
            try
            {
                // The position is looked up only when both coordinates are missing and geolocation
                // is enabled, with a 10000 ms timeout.
                if (!task.Latitude.HasValue && !task.Longitude.HasValue && _geolocator.IsGeolocationEnabled)
                {

                    var pos = await _geolocator.GetPositionAsync(10000);

                    task.Latitude = pos.Latitude;
                    task.Longitude = pos.Longitude;

                    await DatabaseConnection.Instance.UpdateAsync(task);
                }
            }
            catch { }
        }
        public async Task<JobTask> ResetCompleteTask(JobTask task, int userID)
        {
            task.CompletedOn = null;
            task.CompletedBy = null;
            // Clearing the coordinates here lets a later CompleteTask record a fresh position,
            // since the lookup runs only when both are null.
            task.Latitude = null;
            task.Longitude = null;
            await DatabaseConnection.Instance.UpdateAsync(task);

            MessagingCenter.Send(this, "TaskUpdated", task);

            return task;
        }
    }
}
