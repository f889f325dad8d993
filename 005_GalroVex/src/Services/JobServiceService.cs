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
    }
}
