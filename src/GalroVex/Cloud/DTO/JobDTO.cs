namespace GalroVex.Cloud.DTO
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A job as the cloud sends and takes it.
    /// </summary>
    public class JobDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Instructions { get; set; }
        public string JobTrackingNumber { get; set; }
        public int? CompanyID { get; set; }
        public int? AssignedUserID { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? Appointment { get; set; }
        public int? Duration { get; set; }
        public DateTime? Due { get; set; }
        public DateTime? StartedAt { get; set; }
        public DateTime? Completed { get; set; }
        public DateTime? Updated { get; set; }
        public bool IsActive { get; set; }
        public bool Paid { get; set; }
        public bool SentInvoice { get; set; }
        public bool ClientApproved { get; set; }

        /// <summary>
        /// How the job changed in the cloud since the last sync; empty means nothing to save.
        /// </summary>
        public string SyncOperation { get; set; }

        public ClientDTO Client { get; set; }
        public ContactDTO Contact { get; set; }
        public LocationDTO Location { get; set; }
        public AttachmentDTO Signature { get; set; }
        public List<JobServiceDTO> Services { get; set; }
        public List<JobTaskDTO> Tasks { get; set; }
        public List<NoteDTO> Notes { get; set; }
        public List<int> Assignees { get; set; }
    }

    /// <summary>
    /// A bid: a job the company has not taken on yet.
    /// </summary>
    public class JobBidDTO : JobDTO
    {
    }

    /// <summary>
    /// One of the company's services on a job, with its open and completed tasks.
    /// </summary>
    public class JobServiceDTO
    {
        public string ID { get; set; }
        public int? AssignedUserID { get; set; }
        public double? ActualPrice { get; set; }
        public int? Quantity { get; set; }
        public CompanyServiceDTO CompanyService { get; set; }
        public List<JobTaskDTO> Tasks { get; set; }
        public List<JobTaskDTO> CompletedTasks { get; set; }
    }

    public class JobTaskDTO
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public int? CompletedBy { get; set; }
        public DateTime? CompletedOn { get; set; }
        public List<NoteDTO> Notes { get; set; }
    }

    public class CompanyServiceDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal BasePrice { get; set; }
    }

    public class NoteDTO
    {
        public string ID { get; set; }
        public string Text { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public DateTime? TimeStamp { get; set; }
        public AttachmentDTO Attachment { get; set; }
    }

    /// <summary>
    /// A stored file: a photo of a note or a job's signature.
    /// </summary>
    public class AttachmentDTO
    {
        public string ID { get; set; }
        public string JobID { get; set; }
        public string MimeType { get; set; }
        public int Size { get; set; }
        public bool Uploaded { get; set; }
        public string URL { get; set; }
        public byte[] Data { get; set; }
    }
}
