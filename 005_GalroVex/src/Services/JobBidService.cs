using GalroVex.Database;
using GalroVex.Services.Interfaces;
using GalroVex.Models.Old;
using System;

namespace GalroVex.Services
{
    public class JobBidService : IJobBidService
    {
        public JobBidService() { }

        /// <summary>
        /// async void: the caller cannot await the insert or catch its failure.
        /// </summary>
        public async void SubmitBid(JobBid bid)
        {
            await DatabaseConnection.Instance.InsertAsync(bid);
        }
    }
}
