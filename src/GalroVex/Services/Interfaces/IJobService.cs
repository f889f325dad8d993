using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Core;
using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the obscure functionality of the Job service.
    /// </summary>
    public interface IJobService : IService
    {
        /// <summary>
        /// Gets a job by id.
        /// </summary>
        /// <returns>The job.</returns>
        /// <param name="id">The id of the job to get.</param>
        Task<Job> GetById(string id);

        /// <summary>
        /// Gets the current or next job.
        /// </summary>
        /// <returns>The porper job if any job is available, otherwise NULL.</returns>
        Task<Job> GetCurrentOrNextJob();

        /// <summary>
        /// Gets the current job based on the current time and the jobs assigned to the logged in user.
        /// If the Active property is true then this job is also currently active.
        /// </summary>
        /// <returns>The job or NULL</returns>
        Task<Job> GetCurrentJob();

        /// <summary>
        /// Starts the specified job.
        /// </summary>
        /// <param name="jobId">The id of the job to start</param>
        Task<Job> StartJob(string jobId);

        /// <summary>
        /// Pauses the specified job.
        /// </summary>
        /// <param name="job">The job to pause.</param>
        Task PauseJob(Job job);

        /// <summary>
        /// Resumes the specified job.
        /// </summary>
        /// <param name="job">The job to resume.</param>
        Task ResumeJob(Job job);

        /// <summary>
        /// Completes the specified job.
        /// </summary>
        /// <param name="job">The job to complete.</param>
        Task CompleteJob(Job job);

        /// <summary>
        /// Starts the job time for the specified job.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        Task StartJobTime(String jobId);

        /// <summary>
        /// Stops the job time for the specified job.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        Task StopJobTime(string jobId);

        /// <summary>
        /// Gets the jobs for the current day.
        /// </summary>
        /// <returns>The jobs.</returns>
        Task<List<Job>> GetJobs();

        /// <summary>
        /// Gets the jobs for the specified day.
        /// </summary>
        /// <returns>The jobs.</returns>
        Task<List<Job>> GetJobsForDay(DateTime day);

        /// <summary>
        /// Gets the schedule of jobs for the specified day.
        /// </summary>
        /// <returns>The schedule.</returns>
        /// <param name="day">The day.</param>
        Task<List<ScheduledJob>> GetScheduleOfJobsForDay(DateTime day);

        /// <summary>
        /// Gets the job bids.
        /// </summary>
        /// <returns>The job bids.</returns>
        Task<List<JobBid>> GetJobBids();

        /// <summary>
        /// Gets the clients for the logged in user.
        /// </summary>
        /// <returns>A list of clients.</returns>
        /// <param name="companyId">The company ID.</param>
        Task<List<SimpleClientDTO>> GetClients(int companyId);
        
        /// <summary>
        /// Gets a service provider for a job.
        /// </summary>
        /// <returns>The service provider.</returns>
        /// <param name="id">The provider's id.</param>
        Task<Models.Old.JobService> LoadJobService(string id);

        /// <summary>
        /// Loads the job tasks.
        /// </summary>
        /// <param name="job">The job to load the tasks for.</param>
        Task LoadTasks(Job job);

        /// <summary>
        /// Loads the notes.
        /// </summary>
        /// <param name="job">The job to load the notes for.</param>
        Task LoadNotes(Job job);

        /// <summary>
        /// Loads the location of the job.
        /// </summary>
        /// <param name="job">The job to load the location for.</param>
        Task LoadLocation(Job job);

        /// <summary>
        /// Loads the signature.
        /// </summary>
        /// <param name="job">The job to load the signature for.</param>
        Task LoadSignature(Job job);

        /// <summary>
        /// Signs the specified job.
        /// </summary>
        /// <param name="jobId">The job ID.</param>
        /// <param name="fileName">The path to the image file to use as the signature .</param>
        Task<Job> Sign(string jobId, string fileName, long fileSize);

        /// <summary>
        /// Submits the bid unto the specified job.
        /// </summary>
        /// <param name="jobBid">The job bid to submit.</param>
        Task SubmitBid(JobBid jobBid);

        /// <summary>
        /// Creates a new client.
        /// </summary>
        /// <param name="client">The client to create.</param>
        Task AddClient(Client client);
    }
}
