using System;
using System.Threading.Tasks;
using GalroVex.Core;

namespace GalroVex.Database
{
    /// <summary>
    /// Brings the cloud up to date with what this device holds.
    /// </summary>
    public class SyncWorker
    {
        public static SyncWorker Instance { get; } = new SyncWorker();

        /// <summary>
        /// How long Sync waits for the upload queue to empty.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Sends what the upload queue holds, waiting until it is empty or the time is up; what
        /// could not be sent stays queued.
        /// </summary>
        public async Task Sync()
        {
            var queue = IoC.Resolve<Queue>();
            queue.Start();
            var end = DateTime.UtcNow + Timeout;
            // Changes made just before (such as time entries waiting for their position) are
            // given a moment to join the queue.
            await Task.Delay(200);
            while (queue.Count > 0 && DateTime.UtcNow < end)
            {
                await Task.Delay(100);
            }
        }
    }
}
