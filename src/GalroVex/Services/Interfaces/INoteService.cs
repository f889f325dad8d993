using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the interface for the Note Service
    /// </summary>
    public interface INoteService : IService
    {
        /// <summary>
        /// Adds the note.
        /// </summary>
        /// <param name="note">The note to add.</param>
        System.Threading.Tasks.Task AddNote(Note note);

        /// <summary>
        /// Adds the photo.
        /// </summary>
        /// <param name="note">The note to add a photo to.</param>
        System.Threading.Tasks.Task AddPhoto(Note note);

        /// <summary>
        /// Updates the note.
        /// </summary>
        /// <param name="note">The note to update.</param>
        System.Threading.Tasks.Task UpdateNote(Note note);

        /// <summary>
        /// Deletes the note.
        /// </summary>
        /// <param name="note">The note to delete.</param>
        System.Threading.Tasks.Task DeleteNote(Note note);

        /// <summary>
        /// Adds the bid note.
        /// </summary>
        /// <param name="note">The bid note to add.</param>
        System.Threading.Tasks.Task AddBidNote(Note note);

        /// <summary>
        /// Adds a picture to the specified bid note.
        /// </summary>
        /// <returns>The bid photo.</returns>
        /// <param name="note">Note.</param>
        System.Threading.Tasks.Task AddBidPhoto(Note note);

        /// <summary>
        /// Updates the bid note.
        /// </summary>
        /// <param name="note">The bid note to update.</param>
        System.Threading.Tasks.Task UpdateBidNote(Note note);

        /// <summary>
        /// Deletes the bid note.
        /// </summary>
        /// <param name="note">The bid note to delete.</param>
        System.Threading.Tasks.Task DeleteBidNote(Note note);

        /// <summary>
        /// Loads the image attached to the given note. The note is the only argument and nothing is
        /// returned, so any result is expected to be applied to that note rather than handed back.
        /// This sits beside the job note and bid note methods and applies to a note of either kind.
        /// Like the other methods here it is awaitable, so callers should await it before reading
        /// the note's image.
        /// </summary>
        System.Threading.Tasks.Task LoadImage(Note note);
    }
}
