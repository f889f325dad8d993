using GalroVex.Database;
using GalroVex.Services.Interfaces;
using GalroVex.Models.Old;
using System;
using System.Threading.Tasks;

namespace GalroVex.Services
{
    public class JobBidService : IJobBidService
    {
        public JobBidService() { }

        /// <summary>
        /// The caller awaits the insert and sees its failure.
        /// </summary>
        public async Task SubmitBid(JobBid bid)
        {
            await DatabaseConnection.Instance.InsertAsync(bid);
        }
    }
}
