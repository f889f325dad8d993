/*
 * Maps notes between this transfer shape and the local Note table, along with an optional
 * attachment. ToNote fetches the row by Id or builds a new one, puts the parent id into JobId or
 * TaskId according to Type, and resolves ImageId from the attachment. SaveLocallyAsync writes that
 * row with IsDirty cleared, then saves the attachment and writes the note again.
 * UpdateLocallyAsync edits a row that already exists. FromNote builds the transfer shape from a
 * row, including its image.
 */
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using SQLite.Net.Async;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalroVex.Models.Server
{
    public class NoteDto : BaseGUIDDto
    {
        public NoteDto() { }

        public string Text { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public DateTime? TimeStamp { get; set; }

        public AttachmentDto Attachment { get; set; } = null;

        public async Task SaveLocallyAsync(int companyId, string parentId, Type type)
        {
            var note = await ToNote(companyId, parentId, type);

            note.IsDirty = false;

            await DatabaseConnection.Instance.InsertOrReplaceAsync(note);
            // The attachment is saved only after the note is written, so ImageId is taken from
            // ToAttachment again and the note is written a second time with UpdateAsync.
            if (Attachment != null)
            {
                await Attachment.SaveLocallyAsync(companyId);
                note.ImageId = (await Attachment.ToAttachment(companyId)).Id;
                await DatabaseConnection.Instance.UpdateAsync(note);
            }
        }

        public Task SaveLocallyAsync(string jobId, int companyId, int? userId)
        {
            // Forwards to the general overload with Type.Job, making jobId the note's parent.
            return SaveLocallyAsync(companyId, jobId, Type.Job);
        }

        public async Task UpdateLocallyAsync()
        {
            // GetAsync looks the row up by primary key, so the note must already be stored.
            var note = await DatabaseConnection.Instance.GetAsync<Note>(Id);
            note.Id = Id;
            note.Text = Text;
            note.Latitude = Latitude;
            note.Longitude = Longitude;
            note.IsDirty = false;
            note.TimeStamp = TimeStamp;

            if (Attachment != null)
            {
                // The attachment's own ID is replaced by the note's ImageId, so the update targets
                // the attachment the row already points to.
                Attachment.ID = note.ImageId;
                await Attachment.UpdateLocallyAsync();
            }
            await DatabaseConnection.Instance.UpdateAsync(note);
        }

        public static NoteDto FromNote(Note note)
        {
            AttachmentDto at = null;
            // With no Image loaded the transfer shape has no attachment, even if ImageId is set;
            // otherwise ID is overwritten with ImageId.
            if (note.Image != null)
            {
                at = AttachmentDto.FromAttachment(note.Image);
                at.ID = note.ImageId;
            }

            return new NoteDto
            {
                Id = note.Id,
                Text = note.Text,
                Attachment = at,
                Latitude = note.Latitude,
                Longitude = note.Longitude,
                TimeStamp = note.TimeStamp
            };
        }

        public async Task<Note> ToNote(int companyId, string parentId, Type type)
        {
            var n = await DatabaseConnection.Instance.Table<Note>().Where(l => l.Id == Id).FirstOrDefaultAsync();
            // Exactly one parent column gets parentId and the other stays null; for example,
            // Type.Task with parent "p" gives JobId null and TaskId "p".
            string job = null, task = null;

            if (type == Type.Job)
                job = parentId;
            else if (type == Type.Task)
                task = parentId;

            if (n != null)
            {
                // Both parent columns are overwritten, so a note that had a JobId loses it when it
                // is saved under a task.
                n.JobId = job;
                n.TaskId = task;
                n.Text = Text;
                n.Latitude = Latitude;
                n.Longitude = Longitude;
                n.TimeStamp = TimeStamp;
                // Without an attachment, an existing row's ImageId is cleared to null.
                if (Attachment != null)
                    n.ImageId = (await Attachment.ToAttachment(companyId)).Id;
                else
                    n.ImageId = null;
            }
            else
            {
                var imageId = Attachment == null ? null : (await Attachment.ToAttachment(companyId)).Id;

                n = new Note
                {
                    Id = Id,
                    JobId = job,
                    TaskId = task,
                    Text = Text,
                    Latitude = Latitude,
                    Longitude = Longitude,
                    TimeStamp = TimeStamp,
                    ImageId = imageId
                };
            }

            return n;
        }

        /// <summary>
        /// Selects which parent column, JobId or TaskId, receives parentId in ToNote.
        /// </summary>
        public enum Type
        {
            Job, Task
        }
    }
}
