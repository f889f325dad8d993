namespace GalroVex.Models.Server
{
    using AutoMapper;
    using Database;
    using CloudServices;
    using Old;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Carrier for an attachment exchanged with the cloud service, convertible to a local
    /// Attachment record.
    /// </summary>
    public class AttachmentDto
    {
        public string ID { get; set; }
        public string Url { get; set; }
        public string TemporaryUrl { get; set; }
        public string MimeType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long Size { get; set; }
        public bool Uploaded { get; set; }

        /// <summary>
        /// Set when the server expects the image to be sent; UpdateLocallyAsync uploads only if
        /// this is non-null.
        /// </summary>
        public UploadDestination Destination { get; set; }

        public class UploadDestination
        {
            public string Url { get; set; }
            public string Method { get; set; }
            public DateTime Expiration { get; set; }
            public Dictionary<string,string> Params { get; set; }
        }

        public string JobID { get; set; }

        /// <summary>
        /// Inserts or replaces the local record, marking it clean since it now matches the server.
        /// </summary>
        public async Task SaveLocallyAsync(int companyId)
        {
            // Convert uploaded attachment data to attachment and save to db
            var a = await this.ToAttachment(companyId);
            a.IsDirty = false;
            await DatabaseConnection.Instance.InsertOrReplaceAsync(a);
        }

        public async Task<AttachmentDto> SaveLocallyAsync()
        {
            await SaveLocallyAsync(Core.Settings.CurrentCompany);
            return this;
        }

        /// <summary>
        /// Requires an existing local row with this ID; only Url, MimeType and Size are refreshed,
        /// other local fields are kept.
        /// </summary>
        public async Task UpdateLocallyAsync()
        {
            // Convert uploaded attachment data to attachment and save to db
            var attachment = await DatabaseConnection.Instance.GetAsync<Attachment>(this.ID);
            attachment.Id = this.ID;
            attachment.Url = this.Url; 
            attachment.MimeType = this.MimeType;
            attachment.Size = this.Size;
            // The database row is updated before the upload starts, so the local record reflects
            // server data even if the upload fails.
            await DatabaseConnection.Instance.UpdateAsync(attachment);

            if (Destination != null)
            {
                // The upload is awaited, so this method returns once the image is sent.
                await ImagesSyncService.UploadImage(Destination, attachment);
            }
        }

        /// <summary>
        /// Returns null for null input; TemporaryUrl, Name, Description, Uploaded and Destination
        /// are left unset.
        /// </summary>
        public static AttachmentDto FromAttachment(Attachment a)
        {
            if (a == null)
            {
                return null;
            }
            else
            {
                return new AttachmentDto
                        {
                            ID = a.Id,
                            Url = a.Url,
                            MimeType = a.MimeType,
                            Size = a.Size,
                            JobID = a.JobID,
                        };
            }
        }

        //! Returns an Attachment but does not write it to the database. If this is from an update, it will overwrite all data in the Attachment.
        //    If this is a new attachment, it will not populate whether it is uploaded or not downloaded.
        public async Task<Attachment> ToAttachment(int companyId)
        {
            var a = await (from attachment in DatabaseConnection.Instance.Table<Attachment>()
                            where attachment.Id == this.ID
                            select attachment).FirstOrDefaultAsync();

            // An existing record keeps its JobID and other local fields; only server-supplied
            // values and the company are overwritten.
            if (a != null)
            {
                a.Url = this.Url;
                a.MimeType = this.MimeType;
                a.Size = this.Size;
                a.CompanyID = companyId;
            }
            else
            {
                // A new record takes JobID from the DTO; IsDirty and download state stay at their
                // defaults.
                a = new Attachment
                {
                    Id = this.ID,
                    Url = this.Url,
                    MimeType = this.MimeType,
                    Size = this.Size,
                    JobID = this.JobID,
                    CompanyID = companyId,
                };
            }
            return a;
        }
    }
}
