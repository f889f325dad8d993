/*
 * Manages a company's field jobs on the local SQLite database, the time punch service and the
 * cloud. Every query first calls GetCompany, which throws when there is no current company, and
 * filters rows by that company's Id. StartJob, PauseJob, ResumeJob and CompleteJob move users'
 * punches through TimePunchService and open or close the job's TimeEntry through StartJobTime and
 * StopJobTime. Hours are added only when a StopJobTime follows a StartJobTime. Most changes bound
 * for the server become QueueItems on the resolved Queue, but StartJob calls the cloud directly.
 * The Load methods fill one relation on an object already in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Models.Old;
using GalroVex.Database;
using GalroVex.Cloud.DTO;
using GalroVex.Services.Interfaces;
using GalroVex.Cloud;
using GalroVex.Cloud.Response;
using GalroVex.CloudDbMap;
using SQLiteNetExtensions.Extensions;
using SQLite.Net.Async;
using AutoMapper;
using PCLStorage;
using System.IO;
using GalroVex.Core;

namespace GalroVex.Services
{
    public class JobService : IJobService
    {

        #region Attributes

        /// <summary>
        /// Supplies the current company that scopes every query; set once in the constructor.
        /// </summary>
        ICompanyService CompanyService { get; set; }
        /// <summary>
        /// Records user punches on and off jobs; used by the start, pause, resume and complete
        /// methods.
        /// </summary>
        ITimePunchService TimePunchService { get; set; }

        #endregion

        #region Default

        public JobService(ICompanyService companyService,
            ITimePunchService timePunchService)
        {
            this.CompanyService = companyService;
            this.TimePunchService = timePunchService;
        }

        #endregion

        #region Get Jobs

        /// <summary>
        /// Fetches one job by primary key and, if a row comes back, loads its related children in
        /// place before returning it.
        /// </summary>
        public async Task<Job> GetById(string id)
        {
            var item = await DatabaseConnection.Instance.GetAsync<Job>(id);

            if (item != null)
            {
                await DatabaseConnection.Instance.GetChildrenAsync(item);
            }

            return item;
        }

        /// <summary>
        /// Picks the job to show: the active one, otherwise the first uncompleted job today,
        /// otherwise the earliest uncompleted job before today. If today has jobs but all are
        /// completed, the result is null, because the earlier-days search runs only when today has
        /// no jobs at all.
        /// </summary>
        public async Task<Job> GetCurrentOrNextJob()
        {
            var company = await this.GetCompany();

            //current one
            var job = await this.GetCurrentJob();
            if (job == null)
            {
                // These rows come from the column-limited SQL in GetJobsForDay, so they lack
                // children and unselected fields, unlike the fallback result, which gets
                // GetChildrenAsync.
                var jobs = await GetJobsForDay(DateTime.Now);

                if (jobs != null && jobs.Count > 0)
                {
                    jobs = jobs.Where(j => j.Completed == null).ToList();
                    if (jobs != null && jobs.Count > 0)
                    {
                        // The list is ordered by appointment, so index 0 is the earliest open job
                        // today.
                        job = jobs[0];
                    }
                }
                else
                {
                    //uh ok, I guess we need more than that: the earliest open job before today
                    var results = await this.JobQuery(company.Id)
                        .Where(j => j.Appointment < DateTime.Now.Date && j.Completed == null)
                        .OrderBy(j => j.Appointment)
                        .ToListAsync()
                        ;

                    if (results != null && results.Count > 0)
                    {
                        job = results[0];
                        if (job != null)
                        {
                            await DatabaseConnection.Instance.GetChildrenAsync(job);
                        }
                    }
                }
            }

            return job;
        }

        /// <summary>
        /// Returns the first job flagged IsActive for the current company with its children, or
        /// null. StartJob sets the flag and CompleteJob clears it.
        /// </summary>
        public async Task<Job> GetCurrentJob()
        {

            var company = await this.GetCompany();

            // The CompanyId condition repeats the filter that JobQuery already applies; the result
            // is the same.
            var result = await this.JobQuery(company.Id)
                .Where(j => j.IsActive == true && j.CompanyId == company.Id)
                .FirstOrDefaultAsync()
                ;
            if (result != null)
            {
                await DatabaseConnection.Instance.GetChildrenAsync(result);
            }
            return result;
        }


        /// <summary>
        /// Every public query goes through here, so all of them throw when CompanyService has no
        /// current company.
        /// </summary>
        private async Task<Company> GetCompany()
        {
            var item = await this.CompanyService.GetCurrentCompanyAsync();
            if (item == null)
            {
                throw new Exception("Must have an active company to get active jobs");
            }
            return item;
        }


        /// <summary>
        /// Base query for a company's jobs; callers add conditions and ordering before running it.
        /// </summary>
        private AsyncTableQuery<Job> JobQuery(int? companyId)
        {
            return DatabaseConnection.Instance.Table<Job>()
                .Where(job => job.CompanyId == companyId)
                ;
        }
        /// <summary>
        /// Base query for a company's clients, filtered the same way as JobQuery.
        /// </summary>
        private AsyncTableQuery<Client> ClientQuery(int? companyId)
        {
            return DatabaseConnection.Instance.Table<Client>()
                .Where(client => client.CompanyId == companyId)
                ;
        }

        /// <summary>
        /// Base query for a company's bids, filtered the same way as JobQuery.
        /// </summary>
        private AsyncTableQuery<JobBid> JobBidQuery(int? companyId)
        {
            return DatabaseConnection.Instance.Table<JobBid>()
                .Where(job => job.CompanyId == companyId)
                ;
        }


        public async Task<List<Job>> GetJobs()
        {
            var company = await this.GetCompany();
            return await this.JobQuery(company.Id).ToListAsync();
        }

        public async Task<List<JobBid>> GetJobBids()
        {
            var company = await this.GetCompany();
            return await this.JobBidQuery(company.Id).ToListAsync();
        }

        /// <summary>
        /// Reads clients from the cloud service, not from the local database, using the "*" search
        /// term and the caller's company id rather than the current company.
        /// </summary>
        public async Task<List<SimpleClientDTO>> GetClients(int CompanyId)
        {
            GalroVex.Cloud.IGalroVexCloud cloudService = IoC.Resolve<GalroVex.Cloud.IGalroVexCloud>();
            ClientSearchResponse response = await cloudService.ClientSearch(CompanyId, "*");
            return response.Clients;
        }

        
        //by day, ordered by appointment :)
        public async Task<List<Job>> GetJobsForDay(DateTime day)
        {
            // A day value at 15:30 gives startDay at that day's midnight and endDay at the next
            // midnight.
            DateTime startDay = day.Date;
            DateTime endDay = day.Date + TimeSpan.FromDays(1);
            var company = await this.GetCompany();
            
            // The start bound is inclusive and the end bound exclusive, so a job whose stored
            // appointment converts to exactly local midnight belongs to that day. Appointments are
            // turned into local time with datetime(...,'localtime') before being compared with the
            // local start and end of the day.
            return await DatabaseConnection.Instance.QueryAsync<Job>("SELECT "+
                    "Job.Id, "+
                    "Job.Name, "+
                    "Job.Appointment, "+
                    "Job.Duration, "+
                    "Job.Completed, "+
                    "Contact.Phone, "+
                    "Location.Name AS LocationName, "+
                    "Location.Street1, "+
                    "Location.Street2, "+
                    "Location.City, "+
                    "Location.State, " +
                    "Location.Zip " +
                 "FROM Job "+
                 "LEFT JOIN Contact ON Contact.Id = Job.ContactId " +
                 "INNER JOIN Location ON Location.Id = Job.LocationId "+
                 "WHERE Job.CompanyId = ? "+
                 "AND datetime(Job.Appointment, \"localtime\") >= ? "+
                 "AND datetime(Job.Appointment, \"localtime\") < ? "+
                 "ORDER BY Appointment;", company.Id, startDay, endDay
            );
        }

        /// <summary>
        /// Runs the same query as GetJobsForDay but maps rows to ScheduledJob; its 'localtime'
        /// argument is single-quoted.
        /// </summary>
        public async Task<List<ScheduledJob>> GetScheduleOfJobsForDay(DateTime day)
        {
            DateTime startDay = day.Date;
            DateTime endDay = day.Date + TimeSpan.FromDays(1);
            var company = await this.GetCompany();
            return await DatabaseConnection.Instance.QueryAsync<ScheduledJob>("SELECT "+
                    "Job.Id, "+
                    "Job.Name, "+
                    "Job.Appointment, "+
                    "Job.Duration, "+
                    "Job.Completed, "+
                    "Contact.Phone, "+
                    "Location.Name AS LocationName, "+
                    "Location.Street1, "+
                    "Location.Street2, "+
                    "Location.City, "+
                    "Location.State, " +
                    "Location.Zip " +
                    "FROM Job "+
                    "LEFT JOIN Contact ON Contact.Id = Job.ContactId " +
                    "INNER JOIN Location ON Location.Id = Job.LocationId "+
                    "WHERE Job.CompanyId = ? "+
                    "AND datetime(Job.Appointment, 'localtime') >= ? "+
                    "AND datetime(Job.Appointment, 'localtime') < ? "+
                    "ORDER BY Appointment;", company.Id, startDay, endDay
            );
        }



        #endregion

        #region Job Time

        /// <summary>
        /// Punches the signed-in user and every other clocked-in user onto the job, marks it active
        /// and opens its TimeEntry. The first start also records StartedAt and pushes the job to
        /// the cloud. A jobId with no row returns null and changes nothing.
        /// </summary>
        public async Task<Job> StartJob(String jobId)
        {
            var company = await GetCompany();
            // currentJob and company are fetched but not used afterwards; GetCompany still throws
            // when there is no current company.
            var currentJob = await GetCurrentJob ();
            var job = await this.GetById(jobId);

            if (job != null)
            {
                //start time clock punch for this user
                bool success;
                // SUM over no rows is NULL, and that reads as 0 here. A user who has rows that add
                // up to zero minutes therefore gets another TimeClockUser inserted. The filter is
                // on TimeClockId, which the insert below sets.
                int totalMinutesWorked = await DatabaseConnection.Instance.ExecuteScalarAsync<int>("SELECT SUM(MinutesWorked) FROM TimeClockUser WHERE TimeClockId = ? AND UserId = ?", job.Id, Settings.UserID);
                // The first start creates the user's TimeClockUser row for this job. The punch
                // result in this branch is not checked, while the else branch throws on failure.
                if (totalMinutesWorked == 0)
                {
                    var user = new TimeClockUser();
                    user.MinutesWorked = 0;
                    user.TimeClockId = job.Id;
                    user.UserId = Settings.UserID;
                    await DatabaseConnection.Instance.InsertAsync(user);
                    await TimePunchService.BeginWorkOn(user.UserId.Value, user.TimeClockId);
                }
                else
                {
                    success = await TimePunchService.BeginWorkOn(Settings.UserID, job.Id);
                    if (!success)
                    {
                        throw new Exception("Unable to punch user in");
                    }
                }

                // Everyone else clocked in works on the started job too.
                await BeginWorkOnForClockedInUsers(job);

                // Started, the job is the current one.
                job.IsActive = true;
                // IsActive is saved before the cloud call, so GetCurrentJob returns this job even
                // if the cloud update below fails.
                await DatabaseConnection.Instance.UpdateAsync(job);

                await StartJobTime(job.Id);

                // StartedAt is set and the cloud start call is made only the first time. Once the
                // call is made, the new StartedAt is written to the local database.
                if (!job.StartedAt.HasValue)
                {
                    job.StartedAt = DateTime.UtcNow;

                    //call cloud
                    var jobToStartDto = Mapper.Map<JobDTO>(job);

                    // This call is awaited directly rather than queued. If it throws, the
                    // UpdateAsync below is skipped and StartedAt stays only in memory, so a later
                    // StartJob tries the first-start path again.
                    await IoC.Resolve<IGalroVexCloud>().UpdateJobAsync(job.Id, jobToStartDto);
                    await DatabaseConnection.Instance.UpdateAsync(job);
                }
            }

            return job;
        }

        /// <summary>
        /// Ends punches for the job and closes its time interval. The signed-in user's punch is
        /// ended first and throws on failure, which also skips StopJobTime.
        /// </summary>
        public async Task PauseJob(Job job)
        {

            var company = await GetCompany();
            //Punch out on the user time clock for this job if they have it
            var timeClockUsers = await DatabaseConnection.Instance.Table<TimeClockUser>().Where(x => x.TimeClockId == job.Id).ToListAsync();
            if (timeClockUsers != null && timeClockUsers.Count > 0)
            {
                foreach (var user in timeClockUsers)
                {
                    // The current user's punches are closed here, the other staff's below.
                    if (user.UserId == Settings.UserID)
                    {
                        bool success = await TimePunchService.EndWorkOn(user.UserId.Value);
                        if (!success)
                        {
                            throw new Exception("Unable to punch user out");
                        }
                    }
                }
            }
            // Rows whose ClockedJob is this job are ended without checking the result. The value
            // passed is the row's Id, not its UserId.
            foreach (var user in await DatabaseConnection.Instance.Table<TimeClockUser>().Where(x => x.ClockedJob == job.Id).ToListAsync())
            {
                await TimePunchService.EndWorkOn(user.Id.Value);
            }
            //get the job then update it
            await StopJobTime(job.Id);

        }

        /// <summary>
        /// Undoes PauseJob. The signed-in user is punched back in only if they already have a
        /// TimeClockUser row for the job, as StartJob creates. Other clocked-in users are then
        /// added and a new interval is opened.
        /// </summary>
        public async Task ResumeJob(Job job)
        {
            var company = await GetCompany();
            //Punch back in on the user time clock for this job if they have it
            var timeClockUsers = await DatabaseConnection.Instance.Table<TimeClockUser>().Where(x => x.TimeClockId == job.Id).ToListAsync();
            if (timeClockUsers != null && timeClockUsers.Count > 0)
            {
                foreach (var user in timeClockUsers)
                {
                    if (user.UserId == Settings.UserID)
                    {
                        bool success = await TimePunchService.BeginWorkOn(user.UserId.Value, user.TimeClockId);
                        if (!success)
                        {
                            throw new Exception("Unable to punch user in");
                        }
                    }
                }
            }
            await BeginWorkOnForClockedInUsers(job);
            //resume the job
            await StartJobTime(job.Id);
        }

        /// <summary>
        /// Puts everyone clocked in, other than the signed-in user, on the job.
        /// </summary>
        private async Task BeginWorkOnForClockedInUsers(Job job)
        {
            // user.Id.Value throws for a user with a null Id, and a failed BeginWorkOn here is
            // ignored.
            foreach (var user in await TimePunchService.GetClockedInUsers())
            {
                if (user.Id != Settings.UserID)
                {
                    await TimePunchService.BeginWorkOn(user.Id.Value, job.Id);
                }
            }
        }

        /// <summary>
        /// Closes a job. It pauses the job if anyone is still working, stamps Completed in UTC,
        /// clears IsActive, saves locally and queues the cloud update.
        /// </summary>
        public async Task CompleteJob(Job job)
        {
            // The map is declared on each call and skips all related collections, so the queued
            // DTO carries only the job's own fields.
            Mapper.CreateMap<Job, JobDTO>()
                .ForMember(x => x.Location, opt => opt.Ignore())
                .ForMember(x => x.Signature, opt => opt.Ignore())
                .ForMember(x => x.Services, opt => opt.Ignore())
                .ForMember(x => x.Tasks, opt => opt.Ignore())
                .ForMember(x => x.Notes, opt => opt.Ignore())
                .ForMember(x => x.Assignees, opt => opt.Ignore())
                .ForMember(x => x.Contact, opt => opt.Ignore())
                ;

            //pause it, unless it is already paused (no worker is on it)
            if (await TimePunchService.NumberWorkersOnJob(job.Id) > 0)
                await this.PauseJob(job);

            job.Completed = DateTime.UtcNow;
            // Clearing IsActive keeps GetCurrentJob from returning this job, and the non-null
            // Completed filters it out of GetCurrentOrNextJob.
            job.IsActive = false;
            await DatabaseConnection.Instance.UpdateAsync(job);

            var jobToCompleteDto = Mapper.Map<JobDTO>(job);

            //send it to the Queue
            var queue = IoC.Resolve<Queue>();
            // Parameters go in the order the UpdateJobAsync call uses them: job id, then DTO.
            queue.Enqueue(new QueueItem() { CloudCall = CloudCallEnum.UpdateJobAsync, CloudParameters = new List<Object>() { job.Id, jobToCompleteDto } });
        }

        /// <summary>
        /// Opens a work interval on the TimeEntry keyed by the job id. The first call also sets
        /// FirstStart and zeroes the totals, and later calls only reset Start. TotalHours is left
        /// unchanged.
        /// </summary>
        public async Task StartJobTime(string jobId)
        {
            var timeEntry = await DatabaseConnection.Instance.Table<TimeEntry>().Where(s => s.Id == jobId).FirstOrDefaultAsync();
            if (timeEntry == null)
            {
                timeEntry = new TimeEntry();
                timeEntry.Id = jobId;
                timeEntry.FirstStart = DateTime.UtcNow;
                timeEntry.Start = DateTime.UtcNow;
                timeEntry.ManHours = 0;
                timeEntry.TotalHours = 0;
            }
            else
            {
                timeEntry.Start = DateTime.UtcNow;
            }

            // Saves whether the entry is new or existing, matching on its Id.
            await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(timeEntry);
        }

        /// <summary>
        /// Closes the open interval by adding its length to TotalHours. ManHours is not changed
        /// here.
        /// </summary>
        public async Task StopJobTime(string jobId)
        {
            var timeEntry = await DatabaseConnection.Instance.Table<TimeEntry>().Where(s => s.Id == jobId).FirstOrDefaultAsync();
            // Start is set only while a work period is open, so a stopped entry adds nothing.
            if (timeEntry != null && timeEntry.Start != null)
            {
                var start = timeEntry.Start;
                var stop = DateTime.UtcNow;

                // Start is a nullable DateTime, so netTime is a nullable TimeSpan; the check above
                // makes .Value safe.
                var netTime = stop - start;

                // Elapsed time is added as hours. For example, a Start of 10:00 and a stop at
                // 10:45 add 0.75. Start is cleared, so calling this twice without StartJobTime in
                // between counts the interval once.
                timeEntry.TotalHours = timeEntry.TotalHours + netTime.Value.TotalSeconds / 60 / 60;
                timeEntry.Start = null;
                await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(timeEntry);
            }
        }

        #endregion

        #region Sign Job
        /// <summary>
        /// Replaces the job's signature with a new local attachment and queues the upload of the
        /// file's bytes. When a signature already exists, its delete is queued first, so the delete
        /// comes before the add in the queue.
        /// </summary>
        public async Task<Job> Sign(String jobId, String fileName, long fileSize)
        {
            //get the job
            var jobToUpdate = await DatabaseConnection.Instance.GetWithChildrenAsync<Job>(jobId);

            var queue = IoC.Resolve<Queue>();
            if(jobToUpdate.Signature != null)
            {
                queue.Enqueue(new QueueItem(){ CloudCall = CloudCallEnum.DeleteSignatureAsync, CloudParameters = new List<Object>() { jobId } });
            }

            var attachment = new Attachment();
            attachment.LocalUrl = fileName;
            attachment.MimeType = "image/jpg";
            attachment.Size = fileSize;
            attachment.CompanyID = Settings.CurrentCompany;
            attachment.JobID = jobId;
            // The id is built from the current company and user, which are also stored on the
            // attachment.
            attachment.Id = GUID.Attachment(Settings.CurrentCompany, Settings.UserID);

            await DatabaseConnection.Instance.InsertAsync(attachment);

            jobToUpdate.Signature = attachment;
            jobToUpdate.IsDirty = true;
			// IsDirty and the new Signature relation are saved together with the job's children.
			await DatabaseConnection.Instance.UpdateWithChildrenAsync(jobToUpdate);

            //local file
            IFile local = await attachment.LocalUrl.GetFileFromLocal();
            byte[] buffer = new byte[fileSize];
            // The buffer is sized from the fileSize the caller passes in, which must match the
            // file length and fit in an int. A single ReadAsync may return fewer bytes than asked
            // for. The stream is closed so the file can be written again.
            using (Stream localStream = await local.OpenAsync(PCLStorage.FileAccess.Read))
            {
                await localStream.ReadAsync(buffer,0,(int)fileSize);
            }

            // AddSignatureResponseService handles the cloud reply; the parameters are the job id
            // and the raw file bytes.
            queue.Enqueue(new QueueItem(){ CloudCall = CloudCallEnum.AddSignatureAsync, response = AddSignatureResponseService.Instance, CloudParameters = new List<Object>() { attachment.JobID, buffer } });

            return jobToUpdate;
        }
        #endregion

        #region Bid Job
        /// <summary>
        /// Maps a bid to its DTO, fills each service's CompanyService from the local database and
        /// queues the upload. Nothing is saved locally here.
        /// </summary>
        public async Task SubmitBid(JobBid jobBid)
        {
            var jobBidDto = Mapper.Map<JobBidDTO>(jobBid);
            // Each service carries the company service it provides.
            for (int i = 0; i < (jobBid.Services?.Count ?? 0); i++)
            {
                await DatabaseConnection.Instance.GetChildAsync(jobBid.Services[i], js => js.Service);
                // The DTO list is indexed in step with jobBid.Services, so the mapped list must
                // keep the same order and count.
                jobBidDto.Services[i].CompanyService = Mapper.Map<CompanyServiceDTO>(jobBid.Services[i].Service);
            }

            var queue = IoC.Resolve<Queue>();
            queue.Enqueue(new QueueItem() { CloudCall = CloudCallEnum.AddJobBidAsync, CloudParameters = new List<Object>() { jobBidDto } });
        }
        #endregion

        #region  Clients
		/// <summary>
		/// Builds a ClientDTO with one location and at most one contact, queues the cloud add and
		/// stores the DTO locally. client.Location is read without a null check, so it must be set.
		/// </summary>
		public async Task AddClient(Client client)
        {
            //need to create this mapping
            Mapper.CreateMap<Client, ClientDTO>()
                .ForMember(x => x.Locations, opt => opt.Ignore())
                .ForMember(x => x.Contacts, opt => opt.Ignore())
                ;

            // Locations and Contacts are ignored in the map and filled by hand below.
            ClientDTO clientDto = Mapper.Map<ClientDTO>(client);

            //Location starts as list
            clientDto.Locations = new List<LocationDTO>();
            LocationDTO location = new LocationDTO()
            {
                City = client.Location.City,
                ID = client.Location.Id,
                Zip = client.Location.Zip,
                State = client.Location.State,
                Street1 = client.Location.Street1,
                Street2 = client.Location.Street2,
                Latitude = (float?)client.Location.Latitude,
                Longitude = (float?)client.Location.Longitude
            };

            clientDto.Locations.Add(location);

            clientDto.Contacts = new List<ContactDTO>();
            // Only the first contact is sent; any others on the client are dropped from the DTO.
            if (client.Contacts != null && client.Contacts.Count > 0)
            {
                clientDto.Contacts.Add(new ContactDTO()
                {
                    Email = client.Contacts[0].Email,
                    ID = client.Contacts[0].Id,
                    FirstName = client.Contacts[0].FirstName,
                    LastName = client.Contacts[0].LastName,
                    Phone = client.Contacts[0].Phone,
                    Title = client.Contacts[0].Title
                });
            }

            //send it to the Queue
            var queue = IoC.Resolve<Queue>();
            queue.Enqueue(new QueueItem() { CloudCall = CloudCallEnum.AddClientAsync, CloudParameters = new List<Object>() { client.CompanyId, clientDto } });

            //save it to db
            await CloudDbMap.SaveFromCloud.CompanyClient(clientDto, (int)client.CompanyId);
		}
        #endregion

        #region Job Services
        /// <summary>
        /// Loads one job service row by id and fills its Service relation in place.
        /// </summary>
        public async Task<GalroVex.Models.Old.JobService> LoadJobService(String id)
        {
            var jobService = await DatabaseConnection.Instance.GetAsync<GalroVex.Models.Old.JobService>(id);

            await DatabaseConnection.Instance.GetChildAsync (jobService, 
                (js) => js.Service);
                
            return jobService;
        }
        #endregion

        #region Job Tasks
        /// <summary>
        /// job.Tasks must already be loaded; each task's Assignee is then fetched one at a time.
        /// </summary>
        public async Task LoadTasks(Job job)
        {
            foreach (var task in job.Tasks)
            {
                await DatabaseConnection.Instance.GetChildAsync (task, 
                    (jt) => jt.Assignee);
            }
        }
        #endregion

        #region  Notes
        /// <summary>
        /// Fills job.Notes in place from the database.
        /// </summary>
        public async Task LoadNotes(Job job)
        {
            await DatabaseConnection.Instance.GetChildAsync (job, 
                (j) => j.Notes);
        }
        #endregion

        #region Location
        /// <summary>
        /// Fills job.Location in place from the database.
        /// </summary>
        public async Task LoadLocation(Job job)
        {
            await DatabaseConnection.Instance.GetChildAsync (job, 
                (j) => j.Location);
        }
        #endregion

        #region Signature
        /// <summary>
        /// Fills job.Signature in place from the database.
        /// </summary>
        public async Task LoadSignature(Job job)
        {
            await DatabaseConnection.Instance.GetChildAsync (job, 
                (j) => j.Signature);
        }

        #endregion

    }
}
