namespace GalroVex.Cloud
{
    using System.Net.Http;
    using System.Threading.Tasks;
    using DTO;
    using Refit;
    using GalroVex.Cloud.Response;
    using GalroVex.Cloud.Request;

    /// <summary>
    /// GalroVex Cloud Service.
    /// </summary>
    public interface IGalroVexCloud
    {
        /// <returns>The password.</returns>
        /// <param name="request">Request.</param>
        [Post("/auth/forgotPassword")]
        Task ForgotPassword([Body] ForgotPasswordRequest request);

        /// <returns>The login.</returns>
        /// <param name="credentials">Credentials.</param>
        [Post("/auth/login")]
        Task<LoginResponse> Login([Body] LoginRequest credentials);

        /// <returns>The user employment details.</returns>
        /// <param name="userID">User I.</param>
        /// <param name="page">Page.</param>
        [Get("/api/users/{userID}/employmentDetails")]
        Task<EmploymentDetailsResponse> GetUserEmploymentDetails(int userID, [AliasAs("_page")] int page = 0);

        /// <returns>The incomplete jobs.</returns>
        /// <param name="request">Request.</param>
        /// <param name="page">Page.</param>
        [Post("/api/jobs/searches?_size=10&_sort=appointment")]
        Task<IncompleteJobsResponse> GetIncompleteJobs([Body] IncompleteJobsRequest request, [AliasAs("_page")] int page = 0);

        /// <returns>The company services.</returns>
        /// <param name="companyID">Company I.</param>
        [Get("/api/companies/{companyID}/services")]
        Task<CompanyServicesResponse> GetCompanyServices(int companyID);

        /// <returns>The search.</returns>
        /// <param name="companyID">Company I.</param>
        /// <param name="searchQuery">Search query.</param>
        [Get("/api/companies/{companyID}/clientLookup/{searchQuery}")]
        Task<ClientSearchResponse> ClientSearch(int companyID, string searchQuery = "*");

        /// <returns>The company client.</returns>
        /// <param name="companyID">Company I.</param>
        /// <param name="clientID">Client I.</param>
        [Get("/api/companies/{companyID}/clients/{clientID}")]
        Task<ClientDTO> GetCompanyClient(int companyID, string clientID);

        /// <returns>The note async.</returns>
        /// <param name="noteID">Note I.</param>
        [Get("/api/notes/{noteID}")]
        Task<NoteDTO> GetNoteAsync(string noteID);

        /// <returns>The note async.</returns>
        /// <param name="noteID">Note I.</param>
        /// <param name="note">Note.</param>
        [Put("/api/notes/{noteID}")]
        Task<string> UpdateNoteAsync(string noteID, [Body] NoteDTO note);

        /// <returns>The note async.</returns>
        /// <param name="noteID">Note I.</param>
        [Delete("/api/notes/{noteID}")]
        Task DeleteNoteAsync(string noteID);

        /// <returns>The job async.</returns>
        /// <param name="job">Job.</param>
        [Post("/api/jobs")]
        Task<string> AddJobAsync([Body] JobDTO job);

        /// <returns>The job async.</returns>
        /// <param name="jobID">Job I.</param>
        [Get("/api/jobs/{jobID}")]
        Task<JobDTO> GetJobAsync(string jobID);

        /// <returns>The job async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="job">Job.</param>
        [Put("/api/jobs/{jobID}")]
        Task<string> UpdateJobAsync(string jobID, [Body] JobDTO job);

        /// <returns>The job async.</returns>
        /// <param name="jobID">Job I.</param>
        [Put("/api/jobs/{jobID}/schedule")]
        Task<string> ScheduleJobAsync(string jobID);

        /// <returns>The job notes async.</returns>
        /// <param name="jobID">Job I.</param>
        [Get("/api/jobs/{jobID}/notes")]
        Task<JobNotesResponse> GetJobNotesAsync(string jobID);

        /// <returns>The job note async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="noteID">Note I.</param>
        [Get("/api/jobs/{jobID}/notes/{noteID}")]
        Task<NoteDTO> GetJobNoteAsync(string jobID, string noteID);

        /// <returns>The job note async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="note">Note.</param>
        [Post("/api/jobs/{jobID}/notes")]
        Task<string> AddJobNoteAsync(string jobID, [Body] NoteDTO note);

        /// <returns>The job note async.</returns>
        /// <param name="JobID">Job I.</param>
        /// <param name="noteID">Note I.</param>
        /// <param name="note">Note.</param>
        [Put("/api/jobs/{jobID}/notes/{noteID}")]
        Task<string> UpdateJobNoteAsync(string JobID, string noteID, [Body] NoteDTO note);

        /// <returns>The job note async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="noteID">Note I.</param>
        [Delete("/api/jobs/{jobID}/notes/{noteID}")]
        Task<string> DeleteJobNoteAsync(string jobID, string noteID);

        /// <returns>The bid note async.</returns>
        /// <param name="bidID">Bid I.</param>
        /// <param name="note">Note.</param>
        [Post("/api/bids/{bidID}/notes")]
        Task<string> AddBidNoteAsync(string bidID, [Body] NoteDTO note);

        /// <returns>The bid note async.</returns>
        /// <param name="BidID">Bid I.</param>
        /// <param name="noteID">Note I.</param>
        /// <param name="note">Note.</param>
        [Put("/api/bids/{bidID}/notes/{noteID}")]
        Task<string> UpdateBidNoteAsync(string BidID, string noteID, [Body] NoteDTO note);

        /// <returns>The bid note async.</returns>
        /// <param name="bidID">Bid I.</param>
        /// <param name="noteID">Note I.</param>
        [Delete("/api/bids/{bidID}/notes/{noteID}")]
        Task<string> DeleteBidNoteAsync(string bidID, string noteID);

        /// <returns>The job task async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="taskID">Task I.</param>
        [Get("/api/jobs/{jobID}/tasks/{taskID}")]
        Task<JobTaskDTO> GetJobTaskAsync(string jobID, string taskID);

        /// <returns>The job task async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="task">Task.</param>
        [Post("/api/jobs/{jobID}/tasks")]
        Task<string> AddJobTaskAsync(string jobID, [Body]string task);

        /// <returns>The job task async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="taskID">Task I.</param>
        /// <param name="task">Task.</param>
        [Put("/api/jobs/{jobID}/tasks/{taskID}")]
        Task<string> UpdateJobTaskAsync(string jobID, string taskID, [Body]string task);

        /// <returns>The job task async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="taskID">Task I.</param>
        [Delete("/api/jobs/{jobID}/tasks/{taskID}")]
        Task<string> DeleteJobTaskAsync(string jobID, string taskID);

        /// <returns>The bid task async.</returns>
        /// <param name="bidID">Bid I.</param>
        /// <param name="task">Task.</param>
        [Post("/api/bids/{bidID}/jobService")]
        Task<string> AddBidTaskAsync(string bidID, [Body] JobServiceDTO task);

        /// <returns>The bid task async.</returns>
        /// <param name="bidID">Bid I.</param>
        /// <param name="taskID">Task I.</param>
        /// <param name="task">Task.</param>
        [Put("/api/bids/{bidID}/jobService/{taskID}")]
        Task<string> UpdateBidTaskAsync(string bidID, string taskID, [Body]JobServiceDTO task);

        /// <returns>The bid task async.</returns>
        /// <param name="bidID">Bid I.</param>
        /// <param name="taskID">Task I.</param>
        [Delete("/api/bids/{bidID}/jobService/{taskID}")]
        Task<string> DeleteBidTaskAsync(string bidID, string taskID);

        /// <returns>The signature async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="attachment">Attachment.</param>
        [Post("/api/jobs/{jobID}/signature")]
        [Multipart]
        Task<string> AddSignatureAsync(string jobID, byte[] attachment);

        /// <returns>The signature async.</returns>
        /// <param name="jobID">Job I.</param>
        [Delete("/api/jobs/{jobID}/signature")]
        Task<string> DeleteSignatureAsync(string jobID);

        /// <returns>The photo async.</returns>
        /// <param name="jobID">Job I.</param>
        /// <param name="noteID">Note I.</param>
        /// <param name="attachment">Attachment.</param>
        [Post("/api/jobs/{jobID}/notes/{noteID}/attachments")]
        [Multipart]
        Task<string> AddPhotoAsync(string jobID, string noteID, byte[] attachment);

        /// <returns>The bid photo async.</returns>
        /// <param name="bidID">Bid I.</param>
        /// <param name="noteID">Note I.</param>
        /// <param name="attachment">Attachment.</param>
        [Post("/api/bids/{bidID}/notes/{noteID}/attachments")]
        [Multipart]
        Task<string> AddBidPhotoAsync(string bidID, string noteID, byte[] attachment);

        /// <returns>The job bid async.</returns>
        /// <param name="jobBid">Job bid.</param>
        [Post("/api/bids")]
        Task<string> AddJobBidAsync([Body] JobBidDTO jobBid);

        /// <returns>The client async.</returns>
        /// <param name="companyID">Company I.</param>
        /// <param name="client">Client.</param>
        [Post("/api/companies/{companyID}/clients")]
        Task<string> AddClientAsync(int companyID, [Body] ClientDTO client);

        /// <returns>The TimeClock Users.</returns>
        /// <param name="userId">User I.</param>
        /// <param name="page">Page.</param>
        [Get("/api/users/{userId}/timeClockUsers")]
        Task<TimeClockUsersResponse> GetTimeClockUsers(int userId, [AliasAs("_page")] int page = 0);

        /// <returns>The time entry.</returns>
        /// <param name="timeEntry">TimeEntry.</param>
        [Post("/api/timeEntries")]
        Task<string> AddTimeEntry([Body] TimeEntryDTO timeEntry);
    }
}
