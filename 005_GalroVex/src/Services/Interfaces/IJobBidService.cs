using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Submits a job bid without waiting for a result.
    /// </summary>
    public interface IJobBidService
    {
        void SubmitBid(JobBid bid);
    }

}
