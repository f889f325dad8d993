using SQLiteNetExtensions.Attributes;

namespace GalroVex.Models.Old
{
	/// <summary>
	/// Has the fields of Job and the user who wrote the bid.
	/// </summary>
	public class JobBid: Job
	{
        public JobBid()
        {
        }

        public int? UserId { get; set; }
	}
}
