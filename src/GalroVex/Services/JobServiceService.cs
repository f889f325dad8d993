/*
 * Keeps job-to-service links in the local SQLite store through the shared DatabaseConnection
 * instance, loading a job service's related service and removing a service from a job bid.
 */
using System.Threading.Tasks;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using SQLiteNetExtensions.Extensions;

namespace GalroVex.Services
{
	public class JobServiceService : IJobServiceService
	{
        public JobServiceService() { }

        /// <summary>
        /// Fills jobService.Service in place from the local store; callers read the loaded record
        /// from the same jobService object.
        /// </summary>
        public async Task LoadService(Models.Old.JobService jobService)
        {
            await DatabaseConnection.Instance.GetChildAsync(jobService, js => js.Service);
        }

        public async Task RemoveService(Models.Old.CompanyService service, JobBid jobBid)
        {
            if (service == null)
                return;
            // Matches both ids, so this service's links to other jobs stay.
            var jobServices = await DatabaseConnection.Instance.Table<Models.Old.JobService>().Where(js => js.JobId == jobBid.Id && js.ServiceId == service.Id).ToListAsync();
            foreach (var jobService in jobServices)
                await DatabaseConnection.Instance.DeleteAsync(jobService);
            // Runs only after every matching link row is deleted; services marked OriginalService
            // keep their own record.
            if (!service.OriginalService)
                await DatabaseConnection.Instance.DeleteAsync(service);
        }
    }
}
