using System.Threading.Tasks;
using GalroVex.Services.Interfaces;

namespace GalroVex.Core.Services
{
    /// <summary>
    /// The job in progress, as the session leaves it.
    /// </summary>
    public class Job
    {
        public static Job Instance { get; } = new Job();

        /// <summary>
        /// Pauses the running job and clocks everyone out, as the logout warning says.
        /// </summary>
        public async Task ClearCurrentJob()
        {
            var jobService = IoC.Resolve<IJobService>();
            var timePunchService = IoC.Resolve<ITimePunchService>();

            var job = await jobService.GetCurrentJob();
            if (job != null && await timePunchService.NumberWorkersOnJob(job.Id) > 0)
            {
                await jobService.PauseJob(job);
            }

            foreach (var user in await timePunchService.GetClockedInUsers())
            {
                await timePunchService.ClockOutUser(user.Id.Value);
            }
        }
    }
}
