using System.Threading.Tasks;
using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Submits a job bid; the returned task ends once it is stored.
    /// </summary>
    public interface IJobBidService
    {
        Task SubmitBid(JobBid bid);
    }

}
