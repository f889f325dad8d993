/*
 * Saves job and bid notes to the local database, tries to fill in a missing device location, and,
 * for job notes only, queues cloud calls. Each add or update saves the note at once, then a
 * continuation after the location lookup saves it again and may enqueue a QueueItem carrying a
 * NoteDTO. AddPhoto reads the `_noteQueued` field that AddNote sets, so its photo item is enqueued
 * after the note's item.
 */
using System;
using System.Threading.Tasks;

using System.IO;
using System.Linq.Expressions;

using GalroVex.Models.Old;
using GalroVex.Cloud;
using System.Collections.Generic;
using GalroVex.Cloud.DTO;
using SQLiteNetExtensions.Extensions;
using AutoMapper;
using GalroVex.Services.Interfaces;
using XLabs.Platform.Services.Geolocation;
using PCLStorage;
using GalroVex.Database;
using GalroVex.Core;

namespace GalroVex.Services
{
	public class NoteService : INoteService
	{
		#region Private Variables
		private IGeolocator _geolocator;
		// The last note's AddNote item, queued once its location lookup ends.
		private Task _noteQueued;
		#endregion

		#region Service Properties
		private IFileSystem FileSystem { get; set; }
		#endregion

		#region Public Methods

		public async Task AddNote(Note note)
		{
			// The Note-to-NoteDTO map is registered before the continuation calls Mapper.Map.
			Mapper.CreateMap<Note, NoteDTO>();

			await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);

			// ContinueWith with an async lambda yields a nested task; Unwrap makes `_noteQueued`
			// finish only once the second save and the enqueue are done. AddNote itself returns
			// without waiting for them.
			_noteQueued = UpdateGeolocation(note).ContinueWith(async (x) => {
				await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
				var _queue = GalroVex.Core.IoC.Resolve<Queue>();
				_queue.Enqueue(new QueueItem()
				{
					CloudCall = CloudCallEnum.AddJobNoteAsync,
					CloudParameters = new List<object>() { note.JobId, Mapper.Map<NoteDTO>(note) }
				});
			}).Unwrap();
		}

		public async Task AddPhoto(Note note)
		{
			// The note itself is queued by AddNote; the photo bytes follow as a separate AddPhoto
			// item, queued after the note's.
			await AddNote(note);
			// The field is copied before the file read's awaits, since another AddNote call
			// meanwhile would replace it.
			var noteQueued = _noteQueued;
			var attachmentDTO = new AttachmentDTO
			{
				Data = null,
				ID = note.Image.Id,
				JobID = note.Image.JobID,
				MimeType = note.Image.MimeType,
				Size = (int)note.Image.Size,
				Uploaded = false,
				URL = null
			};

			var file = await ImageExtensions.GetFileFromLocal(note.Image.LocalUrl);
			// The buffer holds exactly Image.Size bytes, and ReadExactlyAsync throws if the file
			// ends before filling it.
			byte[] buffer = new byte[note.Image.Size];
			using (var stream = await file.OpenAsync(PCLStorage.FileAccess.Read))
			{
				await stream.ReadExactlyAsync(buffer, 0, (int)note.Image.Size);
			}

			// Waiting here keeps the AddPhotoAsync item behind this note's AddJobNoteAsync item.
			await noteQueued;
			var _queue = GalroVex.Core.IoC.Resolve<Queue>();
			_queue.Enqueue(new QueueItem { CloudCall = CloudCallEnum.AddPhotoAsync, response = new AddPhotoResponseService(), CloudParameters = new List<object>() { note.Image.JobID, note.Id, buffer } });
		}
		public async Task UpdateNote(Note note)
		{
			Mapper.CreateMap<Note, NoteDTO>();
			await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
			// The continuation's task is not kept, so UpdateNote returns after the first save and
			// the UpdateJobNoteAsync item is queued later.
			UpdateGeolocation(note).ContinueWith(async (x) =>
			{
				await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
				var _queue = GalroVex.Core.IoC.Resolve<Queue>();
				_queue.Enqueue(new QueueItem
				{
					CloudCall = CloudCallEnum.UpdateJobNoteAsync,
					CloudParameters = new List<object>() { note.JobId, note.Id, Mapper.Map<NoteDTO>(note) }
				});
			});
		}

		/// <summary>
		/// There is no location lookup here; the local row is removed, then a DeleteJobNoteAsync
		/// call is queued with the note's job and note ids.
		/// </summary>
		public async Task DeleteNote(Note note)
		{
			await DatabaseConnection.Instance.DeleteAsync(note);

			var _queue = GalroVex.Core.IoC.Resolve<Queue>();
			_queue.Enqueue(new QueueItem
			{
				CloudCall = CloudCallEnum.DeleteJobNoteAsync,
				CloudParameters = new List<object>() { note.JobId, note.Id },
			});
		}

		public async Task AddBidNote(Note note)
		{
			// As with AddNote, the awaited save stores the note at once, and the save inside the
			// continuation adds the location later.
			await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
			UpdateGeolocation(note).ContinueWith(async (x) =>
			{
				await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
			});
		}

		/// <summary>
		/// Only the note is saved; no photo bytes are read or queued for bid notes.
		/// </summary>
		public async Task AddBidPhoto(Note note)
		{
			await AddBidNote(note);
		}

		public async Task UpdateBidNote(Note note)
		{
			// The lookup starts before the awaited save; the continuation's save still stores the
			// final coordinates.
			UpdateGeolocation(note).ContinueWith(async (x) =>
			{
				await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
			});
			await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(note);
		}

		public async Task DeleteBidNote(Note note)
		{
			await DatabaseConnection.Instance.DeleteAsync(note);
		}

		#endregion

		#region Private Task
		private async Task UpdateGeolocation(Note note)
		{
			// A lookup happens only when both coordinates are null, so existing coordinates are
			// never overwritten.
			if ((note.Latitude == null) && (note.Longitude == null) && _geolocator.IsGeolocationEnabled)
			{
				try
				{
					// Any failure, including this lookup timing out, is swallowed, leaving the
					// coordinates null while the callers' continuations still save and queue.
					var position = await _geolocator.GetPositionAsync(10000);
					note.Latitude = position.Latitude;
					note.Longitude = position.Longitude;
				}
				catch { }
			}
		}
		#endregion

		/// <summary>
		/// Loads the image and stores it on the note object
		/// </summary>
		public async Task LoadImage(Note note)
		{
			// The related Image row is loaded into `note.Image`.
			await DatabaseConnection.Instance.GetChildAsync(note, n => n.Image);
		}

		public NoteService(IFileSystem fileSystem, IGeolocator geoLocator)
		{
			FileSystem = fileSystem;
			// UpdateGeolocation reads this geolocator on every add or update.
			_geolocator = geoLocator;
		}
	}
}
