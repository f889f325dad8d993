using System;

namespace GalroVex.Models.Old
{
	/// <summary>
	/// Older time-clock user, keyed by an integer id.
	/// </summary>
	public class TimeClockUser : BaseIdModel
	{
		public TimeClockUser()
		{
		}

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Email { get; set; }

		/// <summary>
		/// Clock state is stored as free text.
		/// </summary>
		public string ClockStatus { get; set; }

		public DateTime? TimeIn { get; set; }

		public string ClockedJob { get; set; }

		public DateTime? JobTimeIn { get; set; }

		public string Pin { get; set; }

		/// <summary>
		/// On a row that records work on a job: the job, the user and the minutes worked.
		/// </summary>
		public string TimeClockId { get; set; }

		public int? UserId { get; set; }

		public int MinutesWorked { get; set; }
	}
}
