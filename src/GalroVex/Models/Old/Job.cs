/*
 * A GUID-keyed job row that holds scheduling times, status flags and copied display text for the
 * dashboard. It links to a company by an int key and to a location, a signature attachment, a
 * client and a contact by string keys. SQLiteNetExtensions loads its services, tasks and notes as
 * one-to-many lists. RequiredServiceIds is not stored and exists only in memory.
 */
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
using System.Collections.Generic;
using System;

namespace GalroVex.Models.Old
{
    public class Job : BaseGUIDModel
    {
        public Job()
        {
        }
        public String Name { get; set; }
        public String Description { get; set; }
        public DateTime? Appointment { get; set; }
        public int? Duration { get; set; }
        public String StartToEndDisplay
        {
            get
            {

                // Both Appointment and Duration must have values, or .Value throws
                // InvalidOperationException. An Unspecified DateTime is treated as UTC by
                // ToLocalTime. For example, a local start of 9:00 with a Duration of 90 shows
                // "9:00 AM - 10:30 AM". The AM and PM markers follow the current culture.
                return $"{ Appointment.Value.ToLocalTime().ToString("h:mm tt")} - {Appointment.Value.ToLocalTime().AddMinutes(Duration.Value).ToString("h:mm tt")}";
            }
        }
        public bool IsActive { get; set;}
        public DateTime? Completed { get; set; }
        public DateTime? StartedAt { get; set; }
        public DateTime? Due { get; set; }
        /// <summary>
        /// When the cloud last changed the job; a sync replaces the job only for a later one.
        /// </summary>
        public DateTime? Updated { get; set; }
        public String JobTrackingNumber { get; set; }
        public String Instructions { get; set; }
        public bool Paid { get; set; }
        public bool SentInvoice { get; set; }
        public bool ClientApproved { get; set; }
        public int? AssignedUserId { get; set; }
        public int? CreatedByUserId { get; set; }
        public String CompanyName { get; set; }

        // Dashboard
        public String DashboardFirstname { get; set; }
        public String DashboardLastname { get; set; }
        public String DashboardClientName { get; set; }
        public String DashboardAddress { get; set; }


        /// <summary>
        /// Nullable int, to match Company's int key; a null value means the job has no company.
        /// </summary>
        [ForeignKey(typeof(Company))]
        public int?  CompanyId { get; set; }

        /// <summary>
        /// Location keys are strings, here as in Company.LocationId.
        /// </summary>
        [ForeignKey(typeof(Location))]
        public String LocationId { get; set; }

        /// <summary>
        /// Holds the string key of the Attachment that is loaded into Signature.
        /// </summary>
        [ForeignKey(typeof(Attachment))]
        public String SignatureId { get; set; }

        [ForeignKey(typeof(Client))]
        public String ClientId { get; set; }

        [ForeignKey(typeof(Contact))]
        public String ContactId { get; set; }

        [OneToMany]
        public List<JobService> Services { get; set; }

        /// <summary>
        /// The company services the job must have; a completed task of one of them gets its job
        /// service.
        /// </summary>
        [Ignore]
        public List<string> RequiredServiceIds { get; set; }

        [OneToMany]
        public List<JobTask> Tasks { get; set; }

        [OneToMany]
        public List<Note> Notes { get; set; }

        [OneToOne]
        public Location Location { get; set; }

        [OneToOne]
        public Attachment Signature { get; set; }

        [OneToOne]
        public Client Client { get; set; }

        [OneToOne] 
        public Contact Contact { get; set; }

    }
}
