using System.Threading.Tasks;

using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the obscure functionality of the Job Service Service!
    /// </summary>
    public interface IJobServiceService
    {
        /// <summary>
        /// Loads the data for the given job service into the instance passed in.
        /// </summary>
        Task LoadService(Models.Old.JobService jobService);

        /// <summary>
        /// Removes the service from the bid, with the bid's own copy of the service.
        /// </summary>
        Task RemoveService(Models.Old.CompanyService service, JobBid jobBid);
    }
}
