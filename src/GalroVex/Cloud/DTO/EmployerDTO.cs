namespace GalroVex.Cloud.DTO
{
    using System;

    /// <summary>
    /// A user's employment at one company, with the user's roles and permissions there.
    /// </summary>
    public class EmployerDTO
    {
        public CompanyDTO Company { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsTeamManager { get; set; }
        public bool IsLocationManager { get; set; }
        public bool IsJobCreator { get; set; }
        public string PayrollSystem { get; set; }
        public UserPermissionDTO Permissions { get; set; }
    }

    public class CompanyDTO
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ImageURL { get; set; }
    }

    /// <summary>
    /// One permission level (execute, edit, view or empty) for each area of the app.
    /// </summary>
    public class UserPermissionDTO
    {
        public string Client { get; set; }
        public string ClientAdd { get; set; }
        public string Employee { get; set; }
        public string EmployeeAdd { get; set; }
        public string EmployeeTerminate { get; set; }
        public string Finances { get; set; }
        public string Invoices { get; set; }
        public string JobAdd { get; set; }
        public string JobDelete { get; set; }
        public string JobSummary { get; set; }
        public string PaymentGateway { get; set; }
        public string Reports { get; set; }
        public string ServiceActualPrice { get; set; }
        public string ServiceAdd { get; set; }
        public string ServiceBasePrice { get; set; }
        public string ServiceDelete { get; set; }
        public string ServiceQuantity { get; set; }
        public string AccessBackend { get; set; }
    }

    public class TimeClockUserDTO
    {
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Pin { get; set; }
    }

    /// <summary>
    /// One punch of the time clock: CIN and COUT for a shift, IN and OUT for work on a job.
    /// </summary>
    public class TimeEntryDTO
    {
        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public string JobId { get; set; }
        public string Type { get; set; }
        public DateTime TimeStamp { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
