/*
 * A GUID-keyed note on a job and, optionally, on one of its tasks. It holds text, an optional
 * image attachment, an author's int id, coordinates and a timestamp. The copy constructor copies
 * each field and builds a new Attachment for the image, so a copy does not share the original's
 * image object.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;

namespace GalroVex.Models.Old
{
    public class Note: BaseGUIDModel
    {
        public Note()
        {

        }

        public Note(Note oldNote): base(oldNote)
        {
            this.Text = oldNote.Text;
            this.ImageId = oldNote.ImageId;
            this.JobId = oldNote.JobId;
            this.TaskId = oldNote.TaskId;
            this.UserId = oldNote.UserId;
            this.Latitude = oldNote.Latitude;
            this.Longitude = oldNote.Longitude;
            this.TimeStamp = oldNote.TimeStamp;
            this.IsNew = oldNote.IsNew;
            // A note with no image gets a null Image and does not create an Attachment.
            this.Image = oldNote.Image != null ? new Attachment(oldNote.Image) : null;
        }

        public string Text { get; set; }

        [ForeignKey(typeof(Attachment))]
        public string ImageId { get; set; }

        [ForeignKey(typeof(Job))]
        public string JobId { get; set; }

        [ForeignKey(typeof(JobTask))]
        public string TaskId { get; set; }

        public int? UserId { get; set; }


        // Location Info
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        // Date/Time info
        public DateTime? TimeStamp { get; set; }

        /// <summary>
        /// Names ImageId as the key column for this link, so the Attachment is found by ImageId.
        /// </summary>
        [OneToOne(foreignKey: nameof(Note.ImageId))]
        public Attachment Image { get; set; }

        /// <summary>
        /// Because this is ignored, it is not written to the database and reads back as false. The
        /// copy constructor still carries it from one note to another.
        /// </summary>
        [Ignore]
        public bool IsNew { get; set; }
    }
}
