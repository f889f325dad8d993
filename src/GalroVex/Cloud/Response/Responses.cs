/*
 * Shapes of the cloud's replies. The login reply carries the user, session values and employers.
 * The others carry lists of employers, jobs, services, clients, notes or time-clock users, some
 * with a LastPage flag for paged reads.
 */
namespace GalroVex.Cloud.Response
{
    using System.Collections.Generic;
    using GalroVex.Cloud.DTO;

    /// <summary>
    /// The signed-in user, the session that later calls carry and the user's employers.
    /// </summary>
    public class LoginResponse
    {
        public int ID { get; set; }
        /// <summary>
        /// The session and authorization strings are meant to be carried by later calls.
        /// </summary>
        public string SessionID { get; set; }
        public string Authorization { get; set; }
        public List<EmployerDTO> EmployerDetails { get; set; }
    }

    public class EmploymentDetailsResponse
    {
        public List<EmployerDTO> EmploymentDetails { get; set; }
        /// <summary>
        /// A paged reader keeps asking for pages until this flag is true.
        /// </summary>
        public bool LastPage { get; set; }
    }

    public class IncompleteJobsResponse
    {
        public List<JobDTO> Jobs { get; set; }
        /// <summary>
        /// Jobs arrive in pages like employers, with the same LastPage flag.
        /// </summary>
        public bool LastPage { get; set; }
    }

    public class CompanyServicesResponse
    {
        public List<CompanyServiceDTO> Services { get; set; }
    }

    public class ClientSearchResponse
    {
        public List<SimpleClientDTO> Clients { get; set; }
    }

    public class JobNotesResponse
    {
        public List<NoteDTO> Notes { get; set; }
    }

    public class TimeClockUsersResponse
    {
        public List<TimeClockUserDTO> TimeClockUsers { get; set; }
        /// <summary>
        /// Time-clock users are paged the same way.
        /// </summary>
        public bool LastPage { get; set; }
    }
}
