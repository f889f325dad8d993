/*
 * Writes cloud responses into the local SQLite database: login employer details, company services,
 * one client with its locations and contacts, incomplete jobs with their services, tasks, notes
 * and attachments, and time-clock users. Each public method opens its own transaction through
 * DatabaseConnection.Instance.RunInTransactionAsync. All writes inside it go through the
 * transaction's connection, which is why the private helpers take that connection as a parameter.
 * Rows are merged by id through UpdateOrInsertByIDAsync or UpdateOrInsertByGUIDAsync, so writing
 * the same data again updates rows rather than adding them. Job rows are rewritten only when the
 * cloud copy is newer and DeleteJob allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using SQLite.Net.Async;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Cloud.Response;
using GalroVex.Database;
using GalroVex.Models.Old;

namespace GalroVex.CloudDbMap
{
    public static class SaveFromCloud
    {
        #region User
        /// <summary>
        /// Login stores only the employer details, keyed to the logged-in user's ID from the
        /// response.
        /// </summary>
        public static async Task Login(LoginResponse response)
        {
            // Merge Employer Company DTO into Old Company
            await EmploymentDetails(response.EmployerDetails, response.ID);
        }
        #endregion
        #region EmployementDetails
        public static async Task EmploymentDetails(List<EmployerDTO> employmentDetails, int userID) {
            // Every employer in the list is written inside one transaction, so an exception from
            // any upsert rolls back the company, permission and employment rows already written in
            // this call.
            await DatabaseConnection.Instance.RunInTransactionAsync(async connection =>
            {
                foreach (EmployerDTO employer in employmentDetails)
                {
                    // The company is wrapped in a CompanyDTO and upserted before its permission
                    // row is built, so the permission refers to a company that is already stored
                    // in this transaction.
                    await connection.UpdateOrInsertByIDAsync(new Cloud.CompanyDTO() { Company = employer.Company });
                    // Looks up any existing permission for this user and company pair, so that a
                    // repeat login updates that row instead of creating a second one.
                    var userPermission = await connection.FindWithPredicateAsync<UserPermission>(r => r.CompanyId == employer.Company.ID
                        && r.UserId == userID);
                    // A new permission gets its Id from GUID.UserPermission(userID); a row that
                    // was found keeps its stored Id.
                    if (userPermission == null) userPermission = new UserPermission()
                    {
                        Id = GUID.UserPermission(userID),
                        UserId = userID,
                        CompanyId = employer.Company.ID
                    };
                    // These assignments run for found and new rows alike, so the company name,
                    // image and role flags always match the latest cloud data.
                    userPermission.UserId = userID;
                    userPermission.CompanyId = employer.Company.ID;
                    userPermission.CompanyName = employer.Company.Name;
                    userPermission.CompanyImageUrl = employer.Company.ImageURL;
                    userPermission.IsAdmin = employer.IsAdmin;
                    userPermission.IsTeamManager = employer.IsTeamManager;
                    userPermission.IsLocationManager = employer.IsLocationManager;
                    userPermission.IsJobCreator = employer.IsJobCreator;
                    userPermission.PayrollSystem = employer.PayrollSystem;
                    // Maps the employer's permission DTO onto the existing object after the
                    // explicit fields are set, so any member the mapping also writes ends up with
                    // the mapped value.
                    Mapper.Map(employer.Permissions, userPermission);
                    await connection.UpdateOrInsertByIDAsync(userPermission); // Async
                    // The Id joins user and company, so user 7 at company 42 gives "7-42" and each
                    // login upserts the same row.
                    await connection.UpdateOrInsertByIDAsync(new EmploymentDetails() {
                        Id = string.Format("{0}-{1}", userID, employer.Company.ID),
                        UserId = userID,
                        CompanyId = employer.Company.ID
                    }); // Async
                }
            });
        }
            #endregion
        #region Services
        /// <summary>
        /// Each service in the response is stored under the given companyID with OriginalService
        /// set to true, and BasePrice is cast to double for the local column.
        /// </summary>
        public static async Task CompanyServices(CompanyServicesResponse response, int companyID) {
            await DatabaseConnection.Instance.RunInTransactionAsync(async connection =>
            {
                foreach (var item in response.Services)
                {
                    await connection.UpdateOrInsertByGUIDAsync(new CompanyService()
                    {
                        Id = item.ID,
                        CompanyId = companyID,
                        Name = item.Name,
                        Description = item.Description,
                        BasePrice = (double)item.BasePrice,
                        OriginalService = true
                    });
                }
            });
        }
        #endregion
        #region Clients
        /// <summary>
        /// Returns the client row produced by the upsert, taken from the result's Data and assigned
        /// inside the transaction lambda.
        /// </summary>
        public static async Task<Client> CompanyClient(ClientDTO client, int companyID)
        {
            Client returnClient = null;
            await DatabaseConnection.Instance.RunInTransactionAsync(async connection => {
                // The upsert result carries both ID, used below as ClientId, and Data, the stored
                // client that the method returns.
                var dbClient = await connection.UpdateOrInsertByIDAsync(client.CompanyClient);
                returnClient = dbClient.Data;
                // To SQL
                Mapper.AssertConfigurationIsValid();
                Mapper.CreateMap<LocationDTO, Location>().ForMember(dest => dest.TimeStamp, opts => opts.Ignore());

                // Merge Locations
                foreach (var dtoLocation in client.Locations)
                {
                    // Maps each location DTO through AutoMapper using the map created just above,
                    // with TimeStamp ignored, then attaches it to the stored client.
                    var dbLocation = Mapper.Map<Location>(dtoLocation);
                    dbLocation.ClientId = dbClient.ID;
                    // The stored location's Id is read from the upsert result so the contacts
                    // below can point at it.
                    dbLocation = (await connection.UpdateOrInsertByIDAsync(dbLocation)).Data;
                    // Every contact is written once for each location, with LocationId set to that
                    // location, so two locations mean two writes per contact in this loop.
                    foreach (var contact in client.Contacts)
                    {
                        // Merge Contacts
                        var dbContact = new Contact()
                        {
                            Id = contact.ID,
                            FirstName = contact.FirstName,
                            LastName = contact.LastName,
                            Phone = contact.Phone,
                            Email = contact.Email,
                            Title = contact.Title,
                            ClientId = dbClient.ID,
                            // Temp for each loop
                            LocationId = dbLocation.Id,
                        };
                        // A contact keeps its cloud ID across these writes, so each later write
                        // goes to the same row.
                        await connection.UpdateOrInsertByIDAsync(dbContact);
                    }
                }
                // Merge Contacts with no locations
                foreach (var dtoContact in client.Contacts)
                {
                    // After the location loop, each contact is written once more with ClientId set
                    // and LocationId left unassigned.
                    var dbContact = new Contact()
                    {
                        Id = dtoContact.ID,
                        FirstName = dtoContact.FirstName,
                        LastName = dtoContact.LastName,
                        Phone = dtoContact.Phone,
                        Email = dtoContact.Email,
                        Title = dtoContact.Title,
                        ClientId = dbClient.ID,
                    };
                    await connection.UpdateOrInsertByIDAsync(dbContact);
                }
                
            });
            return returnClient;
        }
        #endregion
        #region Job
        public static async Task IncompleteJobs(IncompleteJobsResponse response, int companyID, int userID)
        {
            await DatabaseConnection.Instance.RunInTransactionAsync(async connection =>
            {
                foreach (JobDTO jobDTO in response.Jobs)
                {
                    // Finds the local job by cloud ID so its Updated time can be compared with the
                    // cloud's.
                    Job dbJob = await connection.FindWithPredicateAsync<Job>(r => r.Id == jobDTO.ID);
                    // Rewrites only when there is no local row or the local row is older. A local
                    // row stamped 10:00 against a DTO stamped 10:05 is rewritten; an equal or
                    // later local time skips the job with no writes.
                    if (dbJob == null || dbJob.Updated < jobDTO.Updated)
                    {
                        // When DeleteJob returns false, the job is skipped and nothing else for it
                        // is written.
                        if (!await DeleteJob(jobDTO, connection)) continue;
                        // Map to db Jon
                        dbJob = new Job()
                        {
                            Id = jobDTO.ID,
                            Name = jobDTO.Name,
                            Appointment = jobDTO.Appointment,
                            IsActive = jobDTO.IsActive,
                            JobTrackingNumber = jobDTO.JobTrackingNumber,
                            Description = jobDTO.Description,
                            Duration = jobDTO.Duration,
                            Paid = jobDTO.Paid,
                            SentInvoice = jobDTO.SentInvoice,
                            ClientApproved = jobDTO.ClientApproved,
                            Instructions = jobDTO.Instructions
                        };
                        // Assigned User
                        dbJob.AssignedUserId = jobDTO.AssignedUserID;
                        // Company
                        dbJob.CompanyId = companyID;
                        // Reads the local company row so its Name can be copied onto the job.
                        var dbCompany = await connection.GetByIDAsync<Company>(companyID);
                        dbJob.CompanyName = dbCompany.Name;
                        // Client
                        var dbClient = (await connection.UpdateOrInsertByIDAsync(jobDTO.Client)).Data;
                        dbJob.ClientId = dbClient.Id;
                        // Contact
                        var dbContact = (await connection.UpdateOrInsertByIDAsync(jobDTO.Contact)).Data;
                        dbJob.ContactId = dbContact.Id;
                        // Location
                        var dbLocation = (await connection.UpdateOrInsertByIDAsync(jobDTO.Location)).Data;
                        dbJob.LocationId = dbLocation.Id;
                        // Dates
                        dbJob.Completed = jobDTO.Completed;
                        dbJob.Due = jobDTO.Due;
                        dbJob.Updated = jobDTO.Updated;
                        // User
                        dbJob.CreatedByUserId = jobDTO.CreatedBy;
                        // Save Dashboard vars
                        // A client without contacts leaves the contact's names empty.
                        dbJob.DashboardFirstname = jobDTO.Client.Contacts?.FirstOrDefault()?.FirstName;
                        dbJob.DashboardLastname = jobDTO.Client.Contacts?.FirstOrDefault()?.LastName;
                        dbJob.DashboardClientName = jobDTO.Client.CompanyClient.Name;
                        // The dashboard address is built by CollateAddress from the job's location
                        // DTO.
                        dbJob.DashboardAddress = Cloud.Request.Body.Job.CollateAddress(jobDTO.Location);


                        // The job is upserted before its services, tasks and notes, because they
                        // all use the stored job's Id as their JobId.
                        dbJob = (await connection.UpdateOrInsertByIDAsync(dbJob)).Data;
                        // Services
                        foreach (var serviceDTO in jobDTO.Services)
                        {
                            // Save OLD Company Service
                            if (serviceDTO.CompanyService != null)
                            {
                                // When a service carries a company service, that company service
                                // is stored first under the current companyID, so ServiceId below
                                // refers to a stored row.
                                var dbCompanyService = new CompanyService()
                                {
                                    Id = serviceDTO.CompanyService.ID,
                                    CompanyId = companyID,
                                    Name = serviceDTO.CompanyService.Name,
                                    Description = serviceDTO.CompanyService.Description,
                                    BasePrice = (double)serviceDTO.CompanyService.BasePrice,
                                    OriginalService = true
                                };
                                await connection.UpdateOrInsertByIDAsync(dbCompanyService);
                            } 
                            
                            // A missing ActualPrice or Quantity is stored as 0, and ServiceId
                            // stays null when the service has no company service.
                            var dbService = new JobService()
                            { 
                                AssignedUserId = serviceDTO.AssignedUserID,
                                ActualPrice = serviceDTO.ActualPrice ?? 0,
                                Quantity = serviceDTO.Quantity ?? 0,
                                JobId = dbJob.Id,
                                Id = serviceDTO.ID,
                                ServiceId = (serviceDTO.CompanyService != null) ? serviceDTO.CompanyService.ID : null 
                            };
                            await connection.UpdateOrInsertByIDAsync(dbService);
                            // Save DTO objects to local Job Tasks

                            // Save incomplete tasks
                            foreach (JobTaskDTO jobTaskDTO in serviceDTO.Tasks)
                            {
                                // Incomplete and completed tasks go through the same SaveJobTask,
                                // both linked to this job and this job service.
                                await SaveJobTask(jobTaskDTO, connection, dbJob.Id, dbService.Id);
                            }
                            // Save complete tasks
                            if (jobDTO.Services != null)
                            {
                                foreach (JobTaskDTO jobTaskDTO in serviceDTO.CompletedTasks)
                                {
                                    await SaveJobTask(jobTaskDTO, connection, dbJob.Id, dbService.Id);
                                }
                            }
                        }
                        // Save notes
                        foreach (NoteDTO noteDTO in jobDTO.Notes)
                        {
                            // Notes saved here belong to the job only, since no task id is passed.
                            await SaveNote(noteDTO, connection, dbJob.Id);
                        }
                    }
                }
            });
        }

        private static async Task SaveJobTask(JobTaskDTO jobTaskDTO, SQLiteAsyncConnection connection, string jobID, string jobServiceID = null)
        {
            // Reads the existing task before it is rebuilt, because the new row is built only from
            // the DTO's description and ids.
            JobTask oldJobTask = await connection.Table<JobTask>().Where(r => r.Id == jobTaskDTO.ID).FirstOrDefaultAsync();
            var dbJobTask = new JobTask()
            {
                Description = jobTaskDTO.Description,
                JobId = jobID,
                JobServiceId = jobServiceID,
                Id = jobTaskDTO.ID
            };
            // CompletedBy and CompletedOn are copied from the stored task, so rebuilding it keeps
            // a completion recorded on this device. A new task has neither field set.
            if (oldJobTask != null)
            {
                dbJobTask.CompletedBy = oldJobTask.CompletedBy;
                dbJobTask.CompletedOn = oldJobTask.CompletedOn;
            }
            await connection.UpdateOrInsertByGUIDAsync(dbJobTask);
            foreach (NoteDTO noteDTO in jobTaskDTO.Notes)
            {
                // Task notes are linked to both the job and the task, with the task's cloud ID as
                // TaskId.
                await SaveNote(noteDTO, connection, jobID, jobTaskDTO.ID);
            }
        }

        private static async Task SaveNote(NoteDTO noteDTO, SQLiteAsyncConnection connection, string jobID, string taskID = null)
        {
            // ImageId holds the attachment's ID when there is one and stays null otherwise,
            // matching the Attachment row written below.
            var dbNote = new Note()
            {
                Text = noteDTO.Text,
                JobId = jobID,
                TaskId = taskID,
                Id = noteDTO.ID,
                ImageId = (noteDTO.Attachment != null) ? noteDTO.Attachment.ID : null,
                Latitude = noteDTO.Latitude,
                Longitude = noteDTO.Longitude,
                TimeStamp = noteDTO.TimeStamp
            };
            await connection.UpdateOrInsertByGUIDAsync(dbNote);
            if (noteDTO.Attachment != null)
            {
                // The attachment row uses the same ID as the note's ImageId and records the job it
                // belongs to.
                var attachment = new Attachment()
                {
                    Url = noteDTO.Attachment.URL,
                    MimeType = noteDTO.Attachment.MimeType,
                    Size = noteDTO.Attachment.Size,
                    JobID = jobID,
                    Id = noteDTO.Attachment.ID
                };
                await connection.UpdateOrInsertByGUIDAsync(attachment);
            }
        }
        /// <summary>
        /// Returns true when the caller may write the job: either there was no local row, or an
        /// inactive, uncompleted row has just been deleted. This goes through the transaction's
        /// connection, so a rollback keeps the row.
        /// </summary>
        private static async Task<bool> DeleteJob(JobDTO jobDTO, SQLiteAsyncConnection DB)
        {
            // A job with no SyncOperation is never deleted or written. For example, a null or
            // empty value returns false here and the caller skips the job.
            if (string.IsNullOrEmpty(jobDTO.SyncOperation))
                return false;
            var old = await DB.Table<Job>().Where(r => r.Id == jobDTO.ID).FirstOrDefaultAsync();
            if (old == null)
                return true;
            // An active row, or one with a Completed date, is kept and the cloud copy is not
            // written.
            if(old.IsActive)
                return false;
            if (old.Completed != null)
                return false;
            // An inactive, uncompleted local row is deleted here, and the caller then inserts the
            // cloud version under the same Id.
            await DB.DeleteAsync(old);
            return true;
        }
        #endregion
        #region TimeClock
        /// <summary>
        /// Each time-clock user from the response is merged by ID inside one transaction.
        /// </summary>
        public static async Task TimeClockUsers(TimeClockUsersResponse response)
        {
            await DatabaseConnection.Instance.RunInTransactionAsync(async connection =>
            {
                foreach (TimeClockUserDTO user in response.TimeClockUsers)
                {
                    // Looks up the local user by cloud ID. If it is not found, a new user is
                    // created with that ID.
                    var u = await connection.FindWithPredicateAsync<TimeClockUser>(q => q.Id == user.ID);
                    if (u == null)
                    {
                        u = new TimeClockUser();
                        u.Id = user.ID;
                        u.FirstName = user.FirstName;
                        u.LastName = user.LastName;
                        u.Pin = user.Pin;
                    }
                    else
                    {
                        // Existing users get the same three fields as new ones, so name and Pin
                        // always follow the cloud while the stored Id is kept.
                        u.FirstName = user.FirstName;
                        u.LastName = user.LastName;
                        u.Pin = user.Pin;
                    }
                    // One upsert covers both branches, inserting new users and updating found
                    // ones.
                    await connection.UpdateOrInsertByIDAsync(u); // async
                }
            });
        }
        #endregion
    }
}
