using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the interface for the time clock service.
    /// </summary>
    public interface ITimePunchService : IService
    {
        /// <summary>
        /// Clocks the in the specified user.
        /// </summary>
        /// <param name="userID">The user id to clock in.</param>
        /// <returns>True if successful, otherwise False.</returns>
        Task<bool> ClockInUser(int userID);

        /// <summary>
        /// Clocks the out the specified user.
        /// </summary>
        /// <param name="userID">The user id to clock out.</param>
        /// <returns>True if successful, otherwise false.</returns>
        Task<bool> ClockOutUser(int userID);

        /// <summary>
        /// Begins work on the specified job by signalling that the logged in user has started work.
        /// </summary>
        /// <param name="userID">The user id to begin work.</param>
        /// <param name="jobID">The id of the job to start work on.</param>
        /// <returns>True if successful, otherwise False.</returns>
        Task<bool> BeginWorkOn(int userID, string jobID);

        /// <summary>
        /// Ends work on the currently selected job.
        /// </summary>
        /// <param name="userID">The user id that is ending work.</param>
        /// <returns>True if successful, otherwise False.</returns>
        Task<bool> EndWorkOn(int userID);

        /// <summary>
        /// Gets the list of clocked in users.
        /// </summary>
        /// <returns>The clocked in users.</returns>
        Task<List<TimeClockUser>> GetClockedInUsers();

        /// <summary>
        /// Returns the number of workers currently working on a specified job.
        /// Uses the GetJobUsers API method.
        /// </summary>
        /// <returns>The number of workers assigned to the job.</returns>
        /// <param name="jobID">The job ID.</param>
        Task<Int32> NumberWorkersOnJob(string jobID);

        /// <summary>
        /// Gets the list of users to use in the 
        /// </summary>
        /// <returns>The list of users.</returns>
        Task<List<TimeClockUser>> GetListOfUsers();
    }
}
