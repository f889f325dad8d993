/*
 * Records clock and job punches for time-clock users. Each public punch method loads the user row
 * by id, checks its status, saves the changed row, then starts EnqueueClockChange on a pool thread
 * with a TimeEntryDTO. That method stamps the entry and keeps it in a holding list saved to
 * Settings while it waits for a GPS fix, then moves it to the shared Queue as an AddTimeEntry
 * call. The constructor queues any entries left in the saved list, so an entry still waiting for
 * GPS when the app stops is sent on the next start.
 */
using GalroVex.Database;
using GalroVex.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Models.Old;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using Newtonsoft.Json;
using XLabs.Platform.Services.Geolocation;
using GalroVex.Core;
using Xamarin;

namespace GalroVex.Services
{
	public class TimePunchService : ITimePunchService
	{
		/// <summary>
		/// ClockedIn and ClockedOut are stored in ClockStatus and also sent as an entry Type; the
		/// two job codes below are only ever sent as Type.
		/// </summary>
		private const string ClockedIn = "CIN";
		private const string ClockedOut = "COUT";
		private const string JobClockedIn = "IN";
		private const string JobClockedOut = "OUT";
		private readonly IGeolocator _geolocator;
		/// <summary>
		/// Holds entries that are stamped but not yet queued; it is also the lock object for every
		/// change to it.
		/// </summary>
		private List<TimeEntryDTO> _holdingPond;

		public TimePunchService(IGeolocator geolocator) 
		{
			_geolocator = geolocator;
			var serializedHolderObject = Settings.TimeEntryHoldingPond;
			var jsonSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
			};
			_holdingPond = JsonConvert.DeserializeObject<List<TimeEntryDTO>>(serializedHolderObject, jsonSettings);
			ProcessHoldingPond();
		}

		private void ProcessHoldingPond()
		{
			var queue = IoC.Resolve<Queue>();
			foreach(var timeEntry in _holdingPond){
				queue.Enqueue(new QueueItem{CloudCall = CloudCallEnum.AddTimeEntry, CloudParameters = new List<object>{timeEntry}});
			}
			// Clearing and saving right after queueing keeps the next start from queueing the same
			// entries again.
			_holdingPond.Clear();
			PersistHoldingPond();

		}

		private void PersistHoldingPond()
		{
			var jsonSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
			};
			var serializedHolderObject = JsonConvert.SerializeObject(_holdingPond, jsonSettings);
			Settings.TimeEntryHoldingPond = serializedHolderObject;
		}

		public async Task<bool> ClockInUser(int userID)
		{
			var db = DatabaseConnection.Instance;
			var user = await db.Table<TimeClockUser>().Where(s => s.Id == userID).FirstOrDefaultAsync();

			// Only a user already at CIN is refused; any other status, including none, is clocked
			// in.
			if (user.ClockStatus == ClockedIn)
			{
				return false;
			}

			user.ClockStatus = ClockedIn;
			user.TimeIn = DateTime.UtcNow;
			await db.UpdateOrInsertByIdAsync(user);

			var timeEntry = new TimeEntryDTO
			{
				UserId = user.Id.GetValueOrDefault(),
				CompanyId = Settings.CurrentCompany,
				Type = ClockedIn
			};

			// Not awaited, so true comes back before the GPS lookup or queueing has finished.
			Task.Run(()=>{ EnqueueClockChange(timeEntry); });

			return true;
		}

		public async Task<bool> ClockOutUser(int userID)
		{
			var db = DatabaseConnection.Instance;
			var user = await db.Table<TimeClockUser>().Where(s => s.Id == userID).FirstOrDefaultAsync();

			if (user.ClockStatus == ClockedOut)
			{
				return false;
			}

			// The open job is ended before the status changes, because EndWorkOn returns false
			// once ClockStatus is COUT and the job hours would not be added.
			if(user.ClockStatus == ClockedIn)
			{
				await this.EndWorkOn(user);
			}

			user.ClockStatus = ClockedOut;
			user.TimeIn = null;
			await db.UpdateOrInsertByIdAsync(user);

			var timeEntry = new TimeEntryDTO
			{
				UserId = user.Id.GetValueOrDefault(),
				CompanyId = Settings.CurrentCompany,
				Type = ClockedOut
			};

			Task.Run(() => { EnqueueClockChange(timeEntry); });

			return true;
		}

		public async Task<bool> BeginWorkOn(int userID, string jobID)
		{
			var db = DatabaseConnection.Instance;
			var user = await db.Table<TimeClockUser>().Where(s => s.Id == userID).FirstOrDefaultAsync();

			// Only COUT blocks a job start; a job already on the row is replaced and its start
			// time overwritten.
			if(user.ClockStatus == ClockedOut){
				return false;
			}

			user.ClockedJob = jobID;
			user.JobTimeIn = DateTime.UtcNow;
			await db.UpdateOrInsertByIdAsync(user);

			var timeEntry = new TimeEntryDTO
			{
				JobId = jobID,
				UserId = user.Id.GetValueOrDefault(),
				CompanyId = Settings.CurrentCompany,
				Type = JobClockedIn
			};

			Task.Run(() => { EnqueueClockChange(timeEntry); });

			return true;
		}

		public async Task<bool> EndWorkOn(int userID)
		{
			var db = DatabaseConnection.Instance;
			var user = await db.Table<TimeClockUser>().Where(s => s.Id == userID).FirstOrDefaultAsync();

			return await EndWorkOn(user);
		}
			
		private async Task<bool> EndWorkOn(TimeClockUser user)
		{
			var db = DatabaseConnection.Instance;

			// Returns false with no row changes and no entry sent when no job is open.
			if (user.ClockStatus == ClockedOut || String.IsNullOrEmpty(user.ClockedJob))
			{
				// Hasn't clocked in yet
				return false;
			}

			// The job id and start time are copied before the row is cleared, since both are
			// needed for the hours and the OUT entry.
			var jobID = user.ClockedJob;
			var timeIn = user.JobTimeIn;
			var timeOut = DateTime.UtcNow;
			user.ClockedJob = null;
			user.JobTimeIn = null;
			await db.UpdateOrInsertByIdAsync(user);

			// The TimeEntry row is matched by the job id, not by the user.
			var jobTimeEntry = await db.Table<TimeEntry>().Where(s => s.Id == jobID).FirstOrDefaultAsync();
			if (jobTimeEntry != null)
			{
				var totalTime = (timeOut - timeIn).Value;
				// Elapsed seconds become hours, so 90 minutes is 5400 / 60 / 60 = 1.5 hours added
				// to ManHours.
				jobTimeEntry.ManHours += (totalTime.TotalSeconds / 60.0 / 60.0);
				await db.UpdateOrInsertByGUIDAsync(jobTimeEntry);
			}

			var timeEntry = new TimeEntryDTO
			{
				JobId = jobID,
				UserId = user.Id.GetValueOrDefault(),
				CompanyId = Settings.CurrentCompany,
				Type = JobClockedOut
			};

			Task.Run(() => { EnqueueClockChange(timeEntry); });

			return true;
		}

		public async Task<List<TimeClockUser>> GetClockedInUsers()
		{
			var db = DatabaseConnection.Instance;
			var users = await db.Table<TimeClockUser>().Where(s => s.ClockStatus == ClockedIn).ToListAsync();

			return users;
		}

		public async Task<int> NumberWorkersOnJob(string jobID)
		{
			var db = DatabaseConnection.Instance;
			// Counts rows by ClockedJob alone, without looking at ClockStatus.
			var count = await db.Table<TimeClockUser>().Where(s => s.ClockedJob == jobID).CountAsync();
			return count;
		}

		public async Task<List<TimeClockUser>> GetListOfUsers()
		{
			var db = DatabaseConnection.Instance;
			// Rows that record work on a job (JobService.StartJob's) are not users of the clock.
			return await db.Table<TimeClockUser>().Where(s => s.TimeClockId == null).ToListAsync();
		}

		private async void EnqueueClockChange(TimeEntryDTO timeEntry)
		{
			// Stamped before the GPS wait, so the time is that of the punch rather than of the
			// fix.
			timeEntry.TimeStamp = DateTime.UtcNow;
			HoldEntryForGPS(timeEntry);
			
			// try to get gps/coordinates - may be slow
			if (_geolocator.IsGeolocationEnabled)
			{
				try
				{
					// Waits up to the given timeout; a failure or timeout is caught below and the
					// entry is sent without coordinates.
					var pos = await _geolocator.GetPositionAsync(10000);
					timeEntry.Latitude = pos.Latitude;
					timeEntry.Longitude = pos.Longitude;
				}
				catch 
				{
					// No biggie not a huge deal if we couldn't get the location :(
					Insights.Track("GPSFailed", new Dictionary<string, string>{
							{ "JobID", timeEntry.JobId },
							{ "UserID", timeEntry.UserId.ToString() },
							{ "CompanyID", timeEntry.CompanyId.ToString() },
							{ "Type", timeEntry.Type },
							{ "TimeStamp", DateTime.Now.ToString() }
							}
					);
				}
			}

			// Taken out of the saved list just before it is handed to the queue.
			PopEntryForGPS(timeEntry);

			var queue = IoC.Resolve<Queue>();
			var queueItem = new QueueItem { CloudCall = CloudCallEnum.AddTimeEntry, CloudParameters = new List<object> { timeEntry } };
			queue.Enqueue(queueItem);
		}

		/// <summary>
		/// Punches run on pool threads at once, so the pond is changed and saved under a lock.
		/// </summary>
		private void HoldEntryForGPS(TimeEntryDTO timeEntry)
		{
			lock (_holdingPond)
			{
				_holdingPond.Add(timeEntry);
				PersistHoldingPond();
			}
		}

		private void PopEntryForGPS(TimeEntryDTO timeEntry)
		{
			lock (_holdingPond)
			{
				// Remove matches by reference, so only this exact entry object is dropped.
				_holdingPond.Remove(timeEntry);
				PersistHoldingPond();
			}
		}
	}

}
