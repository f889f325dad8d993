namespace GalroVex.Cloud.Request
{
    using System;

    public class LoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class ForgotPasswordRequest
    {
        public string Email { get; set; }
    }

    /// <summary>
    /// The incomplete jobs assigned to a user in a company, changed since LastSync when it is set.
    /// </summary>
    public class IncompleteJobsRequest
    {
        public int AssigneeID { get; set; }
        public int CompanyID { get; set; }
        public DateTime? LastSync { get; set; }
    }
}
