using SQLiteNetExtensions.Attributes;

namespace GalroVex.Models.Old
{
	/// <summary>
	/// Has exactly the fields of Job and adds nothing of its own.
	/// </summary>
	public class JobBid: Job
	{
        public JobBid()
        {
        }
	}
}
