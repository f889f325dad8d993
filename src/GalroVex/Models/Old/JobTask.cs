/*
 * A GUID-keyed task within a job. It links to the job, to the job service it fulfils, to its notes
 * and to an assignee, and holds completion details and coordinates. The copy constructor builds
 * new Note objects and a new JobService for the copy instead of sharing the originals. IsComplete
 * and ServiceTypeId are worked out from other members and are not stored.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
using System.Collections.Generic;


namespace GalroVex.Models.Old
{
    public class JobTask : BaseGUIDModel
    {
        public JobTask()
        {
            
        }

        /// <summary>
        /// Assignee is not copied, so a copy's Assignee stays null.
        /// </summary>
        public JobTask(JobTask oldTask): base(oldTask)
        {
            this.Description = oldTask.Description;
            this.IsActive = oldTask.IsActive;
            this.JobId = oldTask.JobId;
            this.JobServiceId = oldTask.JobServiceId;
            this.CompletedOn = oldTask.CompletedOn;
            this.CompletedBy = oldTask.CompletedBy;
            this.IsNew = oldTask.IsNew;
            this.Latitude = oldTask.Latitude;
            this.Longitude = oldTask.Longitude;
            // The copy always gets a non-null list, which is empty when the source's Notes is
            // null.
            this.Notes = new List<Note>();
            foreach (var note in oldTask.Notes ?? new List<Note>()){
                this.Notes.Add(new Note(note));
            }
            // A task with no JobService loaded is copied without one.
            this.JobService = oldTask.JobService == null ? null : new JobService(oldTask.JobService);
        }

        public String Description { get; set; }
    
        public bool IsActive { get; set; }

        [ForeignKey(typeof(Job))]
        public String JobId { get; set; }

        [ForeignKey(typeof(JobService))]
        public String JobServiceId { get; set; }

        [OneToMany]
        public List<Note> Notes { get; set; }

        [OneToOne]
        public JobService JobService { get; set; }

        [OneToOne]
        public TimeClockUser Assignee { get; set; }

        // Task Completion Info
        public DateTime? CompletedOn { get; set; }
        public int? CompletedBy { get; set; }
        public bool IsNew { get; set; }

        [Ignore]
        public bool IsComplete { get { return CompletedOn.HasValue; } }

        /// <summary>
        /// The company service that the task's job service provides.
        /// </summary>
        [Ignore]
        public string ServiceTypeId { get { return JobService?.ServiceId; } }

        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
       
    }

}
