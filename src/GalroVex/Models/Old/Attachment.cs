/*
 * A GUID-keyed attachment row that holds a file's local and remote URLs, MIME type, size in a
 * long, and the keys of its company (int) and of its note and job (strings). The copy constructor
 * lets Note build its own copy of its image.
 */
using System;
using SQLiteNetExtensions.Attributes;
using SQLite.Net.Attributes;
namespace GalroVex.Models.Old
{
	public class Attachment : BaseGUIDModel
	{
		public Attachment()
		{
		}
        /// <summary>
        /// The base constructor copies the inherited fields first, and then each field of this
        /// class is copied here.
        /// </summary>
        public Attachment(Attachment oldAttachment) : base(oldAttachment){
            this.LocalUrl = oldAttachment.LocalUrl;
            this.Url = oldAttachment.Url;
            this.MimeType = oldAttachment.MimeType;
            this.Size = oldAttachment.Size;
            this.CompanyID = oldAttachment.CompanyID;
            this.NoteID = oldAttachment.NoteID;
            this.JobID = oldAttachment.JobID;
        }

        public String LocalUrl{ get; set; }
        public String Url { get; set; }
        public String MimeType { get; set; }
        public long Size { get; set; }
        public int? CompanyID { get; set; }
        public String NoteID { get; set; }
        public String JobID { get; set; }
	}
}
