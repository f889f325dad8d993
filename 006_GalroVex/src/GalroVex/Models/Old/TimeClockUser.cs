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
	}
}
