using System.Collections.Generic;
using System.Threading.Tasks;

using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the obscurities of the job task service.
    /// </summary>
    public interface ITaskService : IService
    {
        /// <summary>
        /// Creates the task for the specified job.
        /// </summary>
        /// <param name="job">The job to add the task to.</param>
        /// <param name="task">The task to create.</param>
        Task<JobTask> CreateTask(Job job, JobTask task);

        /// <summary>
        /// Updates the specified task.
        /// </summary>
        /// <param name="task">The task to update.</param>
        Task<JobTask> UpdateTask(JobTask task);

        /// <summary>
        /// Completes the specified task.
        /// </summary>
        /// <param name="task">The task to complete.</param>
        Task<JobTask> CompleteTask(JobTask task, int userID);

        /// <summary>
        /// Resets the complete task and clears all of its completed data.
        /// </summary>
        /// <param name="task">The Task to reset.</param>
        Task<JobTask> ResetCompleteTask(JobTask task, int userID);

        /// <summary>
        /// Updates a single service attached to a single JobTask.
        /// </summary>
        /// <returns>The updated task.</returns>
        /// <param name="task">Task.</param>
        Task<JobTask> UpdateJobService(JobTask task);

        /// <summary>
        /// Deletes the specified task.
        /// </summary>
        /// <param name="task">The task to delete.</param>
        Task DeleteTask(JobTask task);

        /// <summary>
        /// Gets the list of tasks for the specified job.
        /// </summary>
        /// <returns>The list of tasks.</returns>
        /// <param name="job">The job.</param>
        Task<List<JobTask>> GetTasks(Job job);

        /// <summary>
        /// Loads the notes for the specified job task.
        /// </summary>
        /// <param name="task">Task - the task to load the notes for.</param>
        Task LoadNotes(JobTask task);

        /// <summary>
        /// Creates the bid task.
        /// </summary>
        /// <returns>The bid task.</returns>
        /// <param name="job">Job - the job to create the task to.</param>
        /// <param name="task">The task to create.</param>
        Task<JobTask> CreateBidTask(Job job, JobTask task);

        /// <summary>
        /// Updates the bid task.
        /// </summary>
        /// <returns>The bid task.</returns>
        /// <param name="task">The task to update.</param>
        Task<JobTask> UpdateBidTask(JobTask task);

        /// <summary>
        /// Deletes the bid task.
        /// </summary>
        /// <returns>The bid task.</returns>
        /// <param name="task">The task to delete.</param>
        Task DeleteBidTask(JobTask task);

        /// <summary>
        /// Gets the company service with the specified id.
        /// </summary>
        /// <param name="serviceId">The company service's id.</param>
        Task<Models.Old.CompanyService> GetServiceType(string serviceId);
    }
}
