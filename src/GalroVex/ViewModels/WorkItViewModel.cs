/*
 * Drives one job screen. It holds a Job and loads its location, notes, tasks and time-punch state,
 * plus the company's clients when the job is a bid. Its commands start, pause, resume, sign,
 * finish and complete the job, or build, save, submit and cancel it as a bid. Pages bind to its
 * properties and collections. It talks to those pages, and hears from other view models and
 * services, through MessagingCenter messages that OnEnter subscribes and OnLeave drops. After
 * construction, InitAsync or ReloadAsync must run to fill the collections and state. Busy,
 * IsRunning and IsBid feed the commands' can-execute checks, which UpdateCommands re-evaluates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.XamForms.Mobile.Media;
using GalroVex.Cloud.DTO;
using GalroVex.CloudServices;
using GalroVex.Core;
using GalroVex.Core.Services;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Models.Server;
using GalroVex.Mvvm;
using GalroVex.Services;
using GalroVex.Services.Interfaces;
using SQLiteNetExtensions.Extensions;
using Xamarin.Forms;
using Client = GalroVex.Models.Old.Client;
using Company = GalroVex.Models.Old.Company;
using ICompanyService = GalroVex.Services.Interfaces.ICompanyService;
using Job = GalroVex.Models.Old.Job;
using JobBid = GalroVex.Models.Old.JobBid;
using JobService = GalroVex.Models.Old.JobService;
using JobTask = GalroVex.Models.Old.JobTask;
using Note = GalroVex.Models.Old.Note;

namespace GalroVex.ViewModels
{
	/// <summary>
	/// One instance serves one job for as long as its page is shown. Most methods catch every
	/// exception and simply stop, so a failing step does not reach the page.
	/// </summary>
	public class WorkItViewModel : ViewModel
	{
		#region Services
		/// <summary>
		/// Service dependencies are assigned once in the constructor and used by the load methods
		/// and commands below.
		/// </summary>
		ICompanyService CompanyService
		{
			get;
			set;
		}

		IJobService JobService
		{
			get;
			set;
		}

		IJobServiceService JobServiceService
		{
			get;
			set;
		}

		public ITaskService TaskService
		{
			get;
			set;
		}

		INoteService NoteService
		{
			get;
			set;
		}

		ITimePunchService TimePunchService
		{
			get;
			set;
		}
		#endregion

		#region Factories
		IMediaPicker PhotoService
		{
			get;
			set;
		}

		/// <summary>
		/// Factories are assigned once in the constructor. Each one builds the view model for a
		/// page this screen pushes.
		/// </summary>
		MapItPage.Factory MapItPageFactory
		{
			get;
			set;
		}

		MapItViewModel.Factory MapItViewModelFactory
		{
			get;
			set;
		}

		NoteItViewModel.Factory NoteItViewModelFactory
		{
			get;
			set;
		}

		PhotoViewModel.Factory PhotoViewModelFactory
		{
			get;
			set;
		}

		TaskEditorViewModel.Factory TaskEditorViewModelFactory
		{
			get;
			set;
		}

		IMediaPicker MediaPicker
		{
			get;
			set;
		}

		SignItViewModel.Factory SignItViewModelFactory
		{
			get;
			set;
		}

		TaskViewModel.Factory TaskViewModelFactory
		{
			get;
			set;
		}

		NoteViewModel.Factory NoteViewModelFactory
		{
			get;
			set;
		}
		#endregion

		#region Messages
		// The messages this view model sends its pages, named as the pages subscribe to them.
		public const string NoCameraAvailable = "NoCameraAvailable";
		public const string UpdatePhotos = "UpdatePhotos";
		public const string UpdateTasks = "UpdateTasks";
		public const string UpdateNotes = "UpdateNotes";
		public const string UpdateInfo = "UpdateInfo";
		public const string MissingTasks = "MissingTasks";
		public const string MissingJobName = "MissingJobName";
		public const string MissingClient = "MissingClient";
		public const string BidSaved = "BidSaved";
		#endregion

		#region Properties
		/// <summary>
		/// Lets callers create the view model from just a navigation and a job. The code that
		/// produces the delegate supplies the remaining constructor parameters.
		/// </summary>
		public delegate WorkItViewModel Factory(
			INavigation nav,
			Job job
		);

		/// <summary>
		/// Only stores the dependencies and the job and creates empty collections; nothing is
		/// loaded here. Tasks, Notes and Photos therefore start empty rather than null, which
		/// UpdateTaskItems and the list bindings depend on.
		/// </summary>
		public WorkItViewModel(
			INavigation nav,
			ICompanyService companyService,
			IJobService jobService,
			IJobServiceService jobServiceService,
			ITaskService taskService,
			INoteService noteService,
			ITimePunchService timePunchService,

			IMediaPicker photoService,
			MapItPage.Factory mapItPageFactory,
			MapItViewModel.Factory mapItViewModelFactory,
			NoteItViewModel.Factory noteItViewModelFactory,
			PhotoViewModel.Factory photoViewModelFactory,
			TaskEditorViewModel.Factory taskEditorViewModelFactory,
			IMediaPicker mediaPicker,
			TaskViewModel.Factory taskViewModelFactory,
			NoteViewModel.Factory noteViewModelFactory,
			SignItViewModel.Factory signItViewModelFactory,

			Job job
		) : base(nav)
		{
			CompanyService = companyService;
			JobService = jobService;
			JobServiceService = jobServiceService;
			TaskService = taskService;
			NoteService = noteService;
			TimePunchService = timePunchService;

			PhotoService = photoService;
			MapItPageFactory = mapItPageFactory;
			MapItViewModelFactory = mapItViewModelFactory;
			TaskEditorViewModelFactory = taskEditorViewModelFactory;
			NoteItViewModelFactory = noteItViewModelFactory;
			PhotoViewModelFactory = photoViewModelFactory;
			MediaPicker = mediaPicker;
			NoteViewModelFactory = noteViewModelFactory;
			TaskViewModelFactory = taskViewModelFactory;
			SignItViewModelFactory = signItViewModelFactory;

			Job = job;

			Tasks = new ObservableCollection<TaskViewModel>();
			Notes = new ObservableCollection<NoteViewModel>();
			Photos = new ObservableCollection<ImageSource>();
		}

		bool busy;
		/// <summary>
		/// Setting Busy re-runs the can-execute checks through UpdateCommands. StartOrPauseIt uses
		/// this to disable start, sign and finish while it awaits the services.
		/// </summary>
		public bool Busy
		{
			get
			{
				return busy;
			}
			set
			{
				busy = value;
				OnPropertyChanged("Busy");
				UpdateCommands();
			}
		}


		bool isManager;
		/// <summary>
		/// ReloadAsync sets this to true whenever a job is present.
		/// </summary>
		public bool IsManager
		{
			get
			{
				return isManager;
			}
			set
			{
				isManager = value;
				OnPropertyChanged("IsManager");
			}
		}

		/// <summary>
		/// Set by the creator after construction. When true, start, sign and finish are disabled,
		/// notes, photos and tasks are allowed without a running job, and deletes go through the
		/// bid service calls.
		/// </summary>
		public bool IsBid
		{
			get;
			set;
		}

		/// <summary>
		/// Filled by ReloadClientsAsync only for bids. AddClient appends to it, so it has to be
		/// loaded before a client is added.
		/// </summary>
		public List<SimpleClientDTO> Clients
		{
			get;
			set;
		}

		/// <summary>
		/// Reads and writes the job's own client, so it is null until the job has one.
		/// </summary>
		public Models.Old.Client Client
		{
			get
			{
				return job.Client;
			}
			set
			{
				job.Client = value;
			}
		}

		Models.Old.Client newClient;
		/// <summary>
		/// Builds a blank client on first read. The client, its location and a single contact each
		/// get a new id, every text field starts empty rather than null, and the client is tied to
		/// the current company and this job. AddClient copies it onto the job and clears the field,
		/// so the next read builds a fresh one.
		/// </summary>
		public Models.Old.Client NewClient
		{
			get
			{
				if (newClient == null)
				{
					newClient = new Models.Old.Client();
					newClient.Id = GUID.Client(Settings.CurrentCompany);
					newClient.CompanyId = Settings.CurrentCompany;
					newClient.JobId = Job.Id;
					newClient.Name = string.Empty;

					newClient.Location = new Location();

					newClient.Location.City = string.Empty;
					newClient.Location.Name = string.Empty;
					newClient.Location.State = string.Empty;
					newClient.Location.Street1 = string.Empty;
					newClient.Location.Street2 = string.Empty;
					newClient.Location.Zip = string.Empty;
					newClient.Location.Id = GUID.Location(Settings.CurrentCompany);
					newClient.LocationId = newClient.Location.Id;

					newClient.Contacts = new List<Contact>();
					newClient.Contacts.Add(new Contact());
					newClient.Contacts[0].Id = GUID.Job(Settings.CurrentCompany, Settings.UserID);
					newClient.Contacts[0].FirstName = string.Empty;
					newClient.Contacts[0].LastName = string.Empty;
					newClient.Contacts[0].Email = string.Empty;
					newClient.Contacts[0].Phone = string.Empty;
					newClient.Contacts[0].Title = string.Empty;
				}

				// Every read, not just the first, re-runs UpdateCommands, including the task rows'
				// command checks.
				UpdateCommands();

				return newClient;
			}
			set
			{
				newClient = value;
			}
		}

		Company currentCompany;
		public Company CurrentCompany
		{
			get
			{
				return currentCompany;
			}

			set
			{
				currentCompany = value;
				OnPropertyChanged("CurrentCompany");
			}
		}

		Job job;
		public Job Job
		{
			get
			{
				return job;
			}
			set
			{
				job = value;
				OnPropertyChanged("Job");
			}
		}

		ImageSource signature;
		public ImageSource Signature
		{
			get
			{
				return signature;
			}
			set
			{
				signature = value;
				OnPropertyChanged("Signature");
			}
		}

		/// <summary>
		/// A job counts as completed once Completed holds a value; JobNotCompleted is the inverse,
		/// for bindings.
		/// </summary>
		public bool JobCompleted
		{
			get
			{
				return job.Completed != null;
			}
		}

		public bool JobNotCompleted
		{
			get
			{
				return job.Completed == null;
			}
		}

		/// <summary>
		/// Returns null when LoadJobService throws; otherwise it returns whatever the service
		/// loaded.
		/// </summary>
		public async Task<JobService> GetJobService(string Id)
		{
			JobService js = null;
			try
			{
				js = await JobService.LoadJobService(Id);
			}
			catch(Exception)
			{ }

			return js;
		}

		bool isRunning;
		/// <summary>
		/// True while at least one worker is punched in on this job, as set by
		/// ReloadTimePunchesAsync. ConfirmStart also sets it directly after a start.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				return isRunning;
			}
			set
			{
				isRunning = value;
				OnPropertyChanged("IsRunning");
				StartButtonSource = ImageSource.FromFile(
					isRunning ? "icon_start" : "icon_start");
			}
		}

		string stateText;
		/// <summary>
		/// Text for the start button: START before the job is active, then PAUSE while it runs and
		/// RESUME while it is paused.
		/// </summary>
		public string StateText
		{
			get
			{
				return stateText;
			}

			set
			{
				stateText = value;
				OnPropertyChanged("StateText");
			}
		}

		ObservableCollection<TaskViewModel> tasks;
		public ObservableCollection<TaskViewModel> Tasks
		{
			get
			{
				return tasks;
			}
			set
			{
				tasks = value;
				OnPropertyChanged("Tasks");
			}
		}

		ObservableCollection<NoteViewModel> notes;
		public ObservableCollection<NoteViewModel> Notes
		{
			get
			{
				return notes;
			}
			set
			{
				notes = value;
				OnPropertyChanged("Notes");
			}
		}

		ObservableCollection<ImageSource> photos;
		public ObservableCollection<ImageSource> Photos
		{
			get
			{
				return photos;
			}
			set
			{
				photos = value;
				OnPropertyChanged("Photos");
			}
		}

		ImageSource startButtonSource;
		public ImageSource StartButtonSource
		{
			get
			{
				return startButtonSource;
			}
			set
			{
				startButtonSource = value;
				OnPropertyChanged("StartButtonSource");
			}
		}

		bool displayServicesTab;
		public bool DisplayServicesTab
		{
			get
			{
				return displayServicesTab;
			}
			set
			{
				displayServicesTab = value;
				OnPropertyChanged("DisplayServicesTab");
			}
		}

		bool displayNotesTab;
		public bool DisplayNotesTab
		{
			get
			{
				return displayNotesTab;
			}
			set
			{
				displayNotesTab = value;
				OnPropertyChanged("DisplayNotesTab");
			}
		}

		bool displaySignatureTab;
		public bool DisplaySignatureTab
		{
			get
			{
				return displaySignatureTab;
			}
			set
			{
				displaySignatureTab = value;
				OnPropertyChanged("DisplaySignatureTab");
			}
		}

		bool displayInfoTab;
		public bool DisplayInfoTab
		{
			get
			{
				return displayInfoTab;
			}
			set
			{
				displayInfoTab = value;
				OnPropertyChanged("DisplayInfoTab");
			}
		}

		bool displayPhotosTab;
		public bool DisplayPhotosTab
		{
			get
			{
				return displayPhotosTab;
			}
			set
			{
				displayPhotosTab = value;
				OnPropertyChanged("DisplayPhotosTab");
			}
		}

		public string StartOrPauseLabel
		{
			get
			{
				if (IsRunning)
				{
					return "Pause";
				}

				return "Start";
			}
		}

		/// <summary>
		/// Only phones can dial, so tablets and desktops get false even when the contact has a
		/// number. A null job, contact or phone also gives false.
		/// </summary>
		public bool CanPhone
		{
			get
			{
				bool bCanPhone = false;
				if (Device.Idiom == TargetIdiom.Phone)
				{
					bCanPhone = !string.IsNullOrEmpty(Job?.Contact?.Phone);
				}
				return bCanPhone;
			}
		}

		/// <summary>
		/// Set while the add-client form is pushed over this screen, and cleared when AddClient
		/// pops it.
		/// </summary>
		public bool HoldSubscription
		{
			get;
			set;
		}
		#endregion

		#region Navigation Events
		/// <summary>
		/// Subscribes to the task, note, photo and signature messages this screen reacts to.
		/// OnLeave removes the same six subscriptions, so the two lists must stay in step or a
		/// handler keeps firing for this instance after the page is gone.
		/// </summary>
		public override void OnEnter()
		{
			// Task create, update and delete messages are passed on to the page as UpdateTask or
			// DeleteTask, each carrying a new TaskViewModel for the task. Tasks itself is not
			// changed here.
			MessagingCenter.Subscribe<JobTaskService, JobTask>(this,
				"TaskCreated", (JobTaskService sender, JobTask e) =>
				{
					MessagingCenter.Send(this,
						"UpdateTask", new TaskViewModel(
							Navigation, TaskService, Job, e));
				});

			MessagingCenter.Subscribe<JobTaskService, JobTask>(this,
				"TaskUpdated", (JobTaskService sender, JobTask e) =>
				{
					MessagingCenter.Send(this,
						"UpdateTask", new TaskViewModel(
							Navigation, TaskService, Job, e));
				});

			MessagingCenter.Subscribe<JobTaskService, JobTask>(this,
				"TaskDeleted", (JobTaskService sender, JobTask e) =>
				{
					MessagingCenter.Send(this,
						"DeleteTask", new TaskViewModel(
							Navigation, TaskService, Job, e));
				});

			// A note saved in the note editor goes straight into Notes instead of waiting for a
			// reload.
			MessagingCenter.Subscribe<NoteItViewModel, Note>(this,
				"NoteCreated", (NoteItViewModel sender, Note note) =>
				{
					AddNewNote(note);
				});

			// When a photo upload answer arrives, the matching note is looked up again in the job.
			// A note without an image gets one built from the returned attachment; otherwise its
			// remote Url is updated and its LocalUrl cleared. The note is then saved locally as a
			// job note.
			MessagingCenter.Subscribe<AddPhotoResponseService, NoteDto>(this,
				"UpdatePhoto", async (AddPhotoResponseService sender, NoteDto noteDto) =>
				{
					try
					{
						Note note = await GetNote(noteDto.Id);

						if (note != null)
						{
							if (note.Image == null)
							{
								note.Image = await noteDto.Attachment.ToAttachment(Settings.CurrentCompany);
								note.JobId = Job.Id;
							}
							else
							{
								note.Image.Url = noteDto.Attachment.Url;
								note.Image.LocalUrl = null;
							}

							// The DTO is rebuilt from the updated note so that the local save
							// stores the merged state, not the raw answer.
							noteDto = NoteDto.FromNote(note);
							await noteDto.SaveLocallyAsync(
								Settings.CurrentCompany,
								Job.Id,
								NoteDto.Type.Job
							);
						}
					}
					catch (Exception)
					{ }
				}
			);

			// A signature is taken only when it belongs to this job; a null job id matches
			// nothing. The image source is rebuilt so the screen shows the new signature.
			MessagingCenter.Subscribe<SignItViewModel, Job>(this,
				"JobSigned", async (SignItViewModel sender, Job e) =>
				{
					try
					{
						if (Job.Id != null && Job.Id == e.Id)
						{
							if (e.Signature != null)
							{
								Job.SignatureId = e.SignatureId;
								Job.Signature = e.Signature;
								Signature = await ImageExtensions.FromImageDetails(Job.Signature);
							}
						}
					}
					catch (Exception)
					{ }
				}
			);
		}
		#endregion

		#region Navigation Events
		/// <summary>
		/// Each call must use the same sender and argument types as its Subscribe in OnEnter,
		/// because MessagingCenter keys subscriptions on those types as well as the message name.
		/// </summary>
		public override void OnLeave()
		{
			MessagingCenter.Unsubscribe<JobTaskService, JobTask>(this, "TaskCreated");
			MessagingCenter.Unsubscribe<JobTaskService, JobTask>(this, "TaskUpdated");
			MessagingCenter.Unsubscribe<JobTaskService, JobTask>(this, "TaskDeleted");
			MessagingCenter.Unsubscribe<NoteItViewModel, Note>(this, "NoteCreated");
			MessagingCenter.Unsubscribe<AddPhotoResponseService, NoteDto>(this, "UpdatePhoto");
			MessagingCenter.Unsubscribe<SignItViewModel, Job>(this, "JobSigned");
		}
		#endregion

		#region Commands
		/// <summary>
		/// Re-evaluates the state-dependent commands and then the per-task commands. Each command
		/// property creates its Command on first read, so this also builds any that do not exist
		/// yet.
		/// </summary>
		public void UpdateCommands()
		{
			try
			{
				StartOrPauseItCommand.ChangeCanExecute();
				NoteItCommand.ChangeCanExecute();
				SignItCommand.ChangeCanExecute();
				CaptureItCommand.ChangeCanExecute();
				FinishItCommand.ChangeCanExecute();
				NewTaskCommand.ChangeCanExecute();
				AddClientCommand.ChangeCanExecute();
				AddClientViewCommand.ChangeCanExecute();
				UpdateTaskItems();
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Passes IsRunning to every task row so the row's own commands follow whether the job is
		/// running.
		/// </summary>
		void UpdateTaskItems()
		{
			foreach (TaskViewModel taskVm in Tasks)
			{
				taskVm.UpdateCommands(IsRunning);
			}
		}

		/// <summary>
		/// Clears Tasks before loading, then wraps each of the job's tasks in a new TaskViewModel.
		/// If loading throws, Tasks stays empty or partly filled.
		/// </summary>
		async Task ReloadTasksAsync()
		{
			try
			{
				Tasks.Clear();
				await JobService.LoadTasks(Job);
				if (Job.Tasks != null)
				{
					foreach (JobTask task in Job.Tasks)
					{
						Tasks.Add(
							TaskViewModelFactory(Navigation, TaskService, Job, task));
					}
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Reloads the job's notes and returns the first note whose Id matches. It returns null if
		/// none matches or if loading fails.
		/// </summary>
		async Task<Note> GetNote(string Id)
		{
			Note note = null;
			try
			{
				await JobService.LoadNotes(Job);

				foreach (Note currentNote in Job.Notes)
				{
					if (currentNote.Id == Id)
					{
						note = currentNote;

						break;
					}
				}
			}
			catch (Exception)
			{ }

			return note;
		}

		/// <summary>
		/// For bids, the note is also added to the job's own Notes list; for other jobs only the
		/// on-screen list changes. UpdateNotes tells the page to redraw.
		/// </summary>
		void AddNewNote(Note addedNote)
		{
			NoteViewModel noteVm = NoteViewModelFactory(Navigation, addedNote);
			Notes.Add(noteVm);
			if (IsBid)
			{
				job.Notes.Add(addedNote);
			}
			MessagingCenter.Send(this, "UpdateNotes");
		}

		/// <summary>
		/// Adds only the notes not already shown, matched by Id, so a note added earlier by
		/// AddNewNote is not duplicated. Entries already in Notes are never removed here.
		/// </summary>
		async Task ReloadNotesAsync()
		{
			try
			{
				if (Job.Notes != null)
				{
					foreach (Note note in Job.Notes)
					{
						bool isAdded = false;

						foreach (var n in Notes)
						{
							if (n.Note.Id == note.Id)
							{
								isAdded = true;
								break;
							}
						}

						if (!isAdded)
						{
							// Each new note has its image loaded and turned into a local image
							// before its view model is built.
							await NoteService.LoadImage(note);
							note.Image = note.Image == null ? null : await note.Image.ToLocal();
							NoteViewModel noteVm = NoteViewModelFactory(Navigation, note);

							// An image note is placed first, and only once its image has a Url; a
							// text note is appended. For example, starting empty, text note A then
							// image note B with a Url give [B, A].
							if (note.ImageId != null)
							{
								if (note.Image.Url != null)
								{
									Notes.Insert(0, noteVm);
								}
							}
							else
							{
								Notes.Add(noteVm);
							}
						}
					}
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Loads the company's client list for the bid client picker. On failure, Clients keeps its
		/// previous value.
		/// </summary>
		async Task ReloadClientsAsync()
		{
			try
			{
				Clients = await JobService.GetClients(Settings.CurrentCompany);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Running means at least one worker is on the job, and StateText follows from that. An
		/// active job with 2 workers gives IsRunning true and PAUSE, an active job with 0 workers
		/// gives RESUME, and an inactive job gives START.
		/// </summary>
		async Task ReloadTimePunchesAsync()
		{
			try
			{
				if (JobService != null && Job != null)
				{
					int workerCount = await TimePunchService.NumberWorkersOnJob(Job.Id);
					IsRunning = workerCount > 0;
					StateText = Job.IsActive ? IsRunning ? "PAUSE" : "RESUME" : "START";
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Loads the current company, then, if a job is present, its location, notes, tasks and
		/// time-punch state in that order, the clients for a bid, and the signature image. Each
		/// inner reload catches its own errors. A failure in the company or location load skips
		/// everything after it.
		/// </summary>
		public async Task ReloadAsync()
		{
			try
			{
				CurrentCompany = await CompanyService.GetCurrentCompanyAsync();

				if (Job != null && JobService != null)
				{
					await JobService.LoadLocation(Job);

					await ReloadNotesAsync();
					await ReloadTasksAsync();
					await ReloadTimePunchesAsync();
					if (IsBid)
					{
						await ReloadClientsAsync();
					}

					IsManager = true;
					if (Job.Signature != null)
					{
						Signature = await ImageExtensions.FromImageDetails(Job.Signature);
					}
				}
			}
			catch (Exception)
			{ }

		}

		/// <summary>
		/// Runs ReloadAsync inside a catch of its own, as the first load after construction.
		/// </summary>
		public async Task InitAsync()
		{
			try
			{
				await ReloadAsync();
			}
			catch (Exception)
			{ }
		}

		Command addClientViewCommand;
		public Command AddClientViewCommand
		{
			get
			{
				return addClientViewCommand ?? (addClientViewCommand = new Command(AddClientView, () => true));
			}
			set
			{
				if (addClientViewCommand == value)
				{
					return;
				}
				addClientViewCommand = value;
				OnPropertyChanged("AddClientViewCommand");
			}
		}
		/// <summary>
		/// Pushes the add-client form bound to this same view model, so the form edits NewClient
		/// and saves it through AddClientCommand.
		/// </summary>
		void AddClientView()
		{
			HoldSubscription = true;
			ClientAddPage addClient = new ClientAddPage(this);
			Navigation.PushAsync(addClient);
		}

		Command addClientCommand;
		public Command AddClientCommand
		{
			get
			{
				return addClientCommand ?? (addClientCommand = new Command(AddClient, () => true));
			}
			set
			{
				if (addClientCommand == value)
				{
					return;
				}
				addClientCommand = value;
				OnPropertyChanged("AddClientCommand");
			}
		}
		/// <summary>
		/// Copies the form's client onto the job only when it has a name. It then saves the client,
		/// makes the client's location the job's location and adds the client to Clients. The form
		/// is popped whether or not a client was saved, so an unnamed form simply closes.
		/// </summary>
		async void AddClient()
		{
			try
			{
				if (newClient != null)
				{
					if (!string.IsNullOrEmpty(newClient.Name))
					{
						job.Client = new Models.Old.Client
						{
							CompanyId = newClient.CompanyId,
							Contacts = newClient.Contacts,
							Id = newClient.Id,
							JobId = newClient.JobId,
							Location = newClient.Location,
							LocationId = newClient.LocationId,
							Name = newClient.Name
						};
						// Cleared before the save is awaited, so a second run during the save
						// finds no pending client and only pops.
						newClient = null;
						await JobService.AddClient(job.Client);
						Job.LocationId = job.Client.Location.Id;
						Job.Location = job.Client.Location;
						Clients.Add(new SimpleClientDTO {ID = job.Client.Id, Name = job.Client.Name});
						MessagingCenter.Send(this, "ClientAdded");
					}
				}

				Navigation.PopAsync();
				HoldSubscription = false;
			}
			catch (Exception)
			{ }
		}

		ICommand phoneCommand;
		public ICommand PhoneCommand
		{
			get
			{
				return phoneCommand ?? (phoneCommand = new Command(Phone));
			}
			set
			{
				if (phoneCommand == value)
				{
					return;
				}
				phoneCommand = value;
				OnPropertyChanged("PhoneCommand");
			}
		}

		/// <summary>
		/// Dials through a tel: URI; for example, a phone of 5551234 opens tel:5551234.
		/// </summary>
		void Phone()
		{
			Device.OpenUri(
				new Uri(
					string.Format(
						"tel:{0}",
						Job.Contact.Phone
					)
				)
			);
		}

		ICommand mapItCommand;
		public ICommand MapItCommand
		{
			get
			{
				return mapItCommand ?? (mapItCommand = new Command(MapIt));
			}
			set
			{
				if (mapItCommand == value)
				{
					return;
				}
				mapItCommand = value;
				OnPropertyChanged("MapItCommand");
			}
		}

		/// <summary>
		/// For a bid, the job is written to the local database before the map opens. The map view
		/// model gets the same bid flag, and the page's InitAsync runs after the page has been
		/// pushed.
		/// </summary>
		async void MapIt()
		{
			try
			{
				if (IsBid)
				{
					await SaveJobAsBid(job);
				}

				MapItViewModel vm = MapItViewModelFactory(Navigation, job);
				vm.IsBid = IsBid;
				MapItPage page = new MapItPage(vm);
				await Navigation.PushAsync(page);
				await page.InitAsync();
			}
			catch (Exception)
			{ }
		}

		Command captureItCommand;
		public Command CaptureItCommand
		{
			get
			{
				// && binds tighter than ||, so this reads (IsActive && IsRunning) || IsBid: a
				// running active job, or any bid.
				return captureItCommand ?? (captureItCommand = new Command(CaptureIt, () =>
				{
					return Job.IsActive && IsRunning || IsBid;
				}));
			}
			set
			{
				if (captureItCommand == value)
				{
					return;
				}
				captureItCommand = value;
				OnPropertyChanged("CaptureItCommand");
			}
		}

		/// <summary>
		/// Upserts the bid, its client and its location by GUID, then writes the child relations
		/// through SQLite-Net Extensions. The as cast yields null when the job is not a JobBid.
		/// </summary>
		public async Task SaveJobAsBid(Job job)
		{
			await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(job as JobBid);

			if (job.Client != null)
			{
				await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(job.Client);
			}

			if (job.Location != null)
			{
				await DatabaseConnection.Instance.UpdateOrInsertByGUIDAsync(job.Location);
			}

			await DatabaseConnection.Instance.UpdateWithChildrenAsync(job as JobBid);
		}

		/// <summary>
		/// Each service's details are loaded before the service is removed from the bid; then every
		/// bid task is deleted. Job and job refer to the same object here.
		/// </summary>
		public async Task RemoveJobBid()
		{
			foreach (JobService js in Job.Services)
			{
				await JobServiceService.LoadService(js);
				JobServiceService.RemoveService(js.Service, (JobBid)job);
			}

			foreach (JobTask jt in job.Tasks)
			{
				await TaskService.DeleteBidTask(jt);
			}
		}

		/// <summary>
		/// Turns a camera photo into a job note. The attachment row is stored first, then the note
		/// pointing at it is saved locally and added to the job, the image is shown in Photos, and
		/// the note is handed to the note service, using the bid call for bids. When the camera
		/// returns no image, nothing is stored.
		/// </summary>
		async void CaptureIt()
		{
			try
			{
				Note newNote = new Note();
				newNote.JobId = Job.Id;
				newNote.Id = GUID.Note(Settings.CurrentCompany, Settings.UserID);
				newNote.TimeStamp = DateTime.Now;
				ImageExtensions.CameraImageDetails imageDetails = null;
				if (MediaPicker.IsCameraAvailable)
				{
					imageDetails = await ImageExtensions.GetImageFromCamera(MediaPicker);
					if (imageDetails != null)
					{
						// Tagging the image with its note lets DeletePhoto and ViewImage recover
						// the note from the picture alone.
						imageDetails.ImageSource.BindingContext = newNote;
						Attachment attachment = new Attachment();
						attachment.LocalUrl = imageDetails.File.Name;
						attachment.MimeType = "image/jpg";
						attachment.Size = imageDetails.FileSize;
						attachment.CompanyID = (await CompanyService.GetCurrentCompanyAsync()).Id;
						attachment.JobID = job.Id;
						attachment.NoteID = newNote.Id;
						attachment.Id = GUID.Attachment(Settings.CurrentCompany, Settings.UserID);
						await DatabaseConnection.Instance.InsertAsync(attachment);
						newNote.ImageId = attachment.Id;

						if (newNote.JobId != null || newNote.TaskId != null)
						{
							NoteDto noteDto = NoteDto.FromNote(newNote);

							await noteDto.SaveLocallyAsync(
								Settings.CurrentCompany,
								job.Id,
								NoteDto.Type.Job
							);

							job.Notes.Add(newNote);
						}

						if (attachment != null)
						{
							newNote.Image = attachment;
							// The local file is shown when it exists, with the remote Url as the
							// fallback.
							if (newNote.Image.LocalUrl != null)
							{
								ImageSource imageSource = await ImageExtensions.FromLocal(newNote.Image.LocalUrl);
								imageSource.BindingContext = newNote;
								Photos.Add(imageSource);
								MessagingCenter.Send(this, "UpdatePhotos");
							}
							else if (newNote.Image.Url != null)
							{
								ImageSource imageSource = ImageSource.FromUri(new Uri(newNote.Image.Url));
								imageSource.BindingContext = newNote;
								Photos.Add(imageSource);
								MessagingCenter.Send(this, "UpdatePhotos");
							}
						}

						if (IsBid)
						{
							await NoteService.AddBidPhoto(newNote);
						}
						else
						{
							await NoteService.AddPhoto(newNote);
						}
					}
				}
				else
				{
					// The page decides how to tell the user that no camera exists.
					MessagingCenter.Send(this, "NoCameraAvailable");
				}
			}
			catch (OutOfMemoryException)
			{ }
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Opens the note editor on an existing note in edit mode and carries over the bid flag.
		/// </summary>
		public async Task EditNoteIt(Note note)
		{
			try
			{
				NoteItViewModel vm = NoteItViewModelFactory(Navigation, note);
				vm.IsEditing = true;
				vm.IsBid = IsBid;
				await Navigation.PushAsync(new NoteItPage(vm));
			}
			catch (Exception)
			{ }
		}

		Command noteItCommand;
		public Command NoteItCommand
		{
			get
			{
				return noteItCommand ?? (noteItCommand = new Command(NoteIt, () =>
				{
					return Job.IsActive && IsRunning || IsBid;
				}));
			}
			set
			{
				if (noteItCommand == value)
				{
					return;
				}
				noteItCommand = value;
				OnPropertyChanged("NoteItCommand");
			}
		}
		/// <summary>
		/// Starts a new, unsaved note for this job and opens the editor on it. The note reaches
		/// Notes only when the editor sends NoteCreated.
		/// </summary>
		async void NoteIt()
		{
			try
			{
				Note newNote = new Note();
				newNote.JobId = Job.Id;
				newNote.Id = GUID.Note(Settings.CurrentCompany, Settings.UserID);
				newNote.IsNew = true;
				newNote.TimeStamp = DateTime.Now;
				NoteItViewModel vm = NoteItViewModelFactory(Navigation, newNote);
				vm.IsEditing = false;
				vm.IsBid = IsBid;
				await Navigation.PushAsync(new NoteItPage(vm));
			}
			catch (Exception)
			{ }
		}

		Command newTaskCommand;
		public Command NewTaskCommand
		{
			get
			{
				return newTaskCommand ?? (newTaskCommand = new Command(NewTask, () =>
				{
					return Job.IsActive && IsRunning || IsBid;
				}));
			}
			set
			{
				if (newTaskCommand == value)
				{
					return;
				}
				newTaskCommand = value;
				OnPropertyChanged("NewTaskCommand");
			}
		}

		/// <summary>
		/// Does the same as CreateTaskCommand, but behind the running-or-bid check of
		/// NewTaskCommand.
		/// </summary>
		public async void NewTask()
		{
			CreateTask();
		}

		Command startOrPauseItCommand;
		public Command StartOrPauseItCommand
		{
			get
			{
				return startOrPauseItCommand ?? (startOrPauseItCommand = new Command(StartOrPauseIt, () =>
				{
					// Disabled once the job is completed, while Busy, and for every bid.
					return !Job.Completed.HasValue && !Busy && !IsBid;
				}));
			}
			set
			{
				if (startOrPauseItCommand == value)
				{
					return;
				}
				startOrPauseItCommand = value;
				OnPropertyChanged("StartOrPauseItCommand");
			}
		}
		/// <summary>
		/// Requires someone to be clocked in; otherwise the page gets RequireTimeCard. An active
		/// job toggles between pause and resume and then re-reads the punches. An inactive job is
		/// started through ConfirmStart. Busy covers the whole step so the gated commands stay
		/// disabled meanwhile.
		/// </summary>
		async void StartOrPauseIt()
		{
			try
			{
				List<TimeClockUser> punchedInUsers = await TimePunchService.GetClockedInUsers();

				if (punchedInUsers.Count > 0)
				{
					Busy = true;

					Job job = await JobService.GetCurrentJob();

					// Another job being current blocks starting or resuming this one, and the page
					// is told why.
					if (job != null && job.Id != Job.Id)
					{
						MessagingCenter.Send(this, "CannotStartJobWithoutCurrentJobCompletion");
					}
					else if (Job.IsActive)
					{
						if (IsRunning)
						{
							await JobService.PauseJob(Job);
							MessagingCenter.Send(this, "PauseTimer");
						}
						else
						{
							await JobService.ResumeJob(Job);
							MessagingCenter.Send(this, "ResumeTimer");
						}
						await ReloadTimePunchesAsync();
						StateText = IsRunning ? "PAUSE" : "RESUME";
					}
					else
					{
						await ConfirmStart();
						MessagingCenter.Send(this, "StartTimer");
					}
					Busy = false;

					// Sent after every clocked-in attempt so the page refreshes its task rows
					// against the new running state.
					MessagingCenter.Send(this, "UpdateTasks");
				}
				else
				{
					MessagingCenter.Send(this, "RequireTimeCard");
				}
			}
			catch (Exception)
			{
				// A failed start, pause or resume leaves the job's commands usable again.
				Busy = false;
			}
		}

		/// <summary>
		/// Starts the job through the service and takes the returned job as Job. It then refreshes
		/// the punches and sets the running state and the PAUSE label.
		/// </summary>
		public async Task ConfirmStart()
		{
			try
			{
				Job job = await JobService.GetCurrentJob();

				if (job != null && job.Id != Job.Id)
				{
					MessagingCenter.Send(this, "CannotStartJobWithoutCurrentJobCompletion");
				}

				// Job is replaced by the service's copy, so bindings to Job see the started job.
				Job = await JobService.StartJob(Job.Id);
				await ReloadTimePunchesAsync();
				IsRunning = true;
				StateText = "PAUSE";
			}
			catch (Exception)
			{ }
		}

		Command signItCommand;
		public Command SignItCommand
		{
			get
			{
				return signItCommand ?? (signItCommand = new Command(SignIt, () =>
				{
					// Signing and finishing need an active, running job, no step in progress, and
					// a job that is not a bid.
					return Job.IsActive && IsRunning && !Busy && !IsBid;
				}));
			}
			set
			{
				if (signItCommand == value)
				{
					return;
				}
				signItCommand = value;
				OnPropertyChanged("SignItCommand");
			}
		}
		/// <summary>
		/// The signature comes back through the JobSigned message handled in OnEnter.
		/// </summary>
		async void SignIt()
		{
			try
			{
				SignItViewModel vm = SignItViewModelFactory(Navigation, Job);
				await Navigation.PushAsync(new SignItPage(vm));
			}
			catch (Exception)
			{ }
		}

		Command finishItCommand;
		public Command FinishItCommand
		{
			get
			{
				return finishItCommand ?? (finishItCommand = new Command(FinishIt, () =>
				{
					return Job.IsActive && IsRunning && !Busy && !IsBid;
				}));
			}
			set
			{
				if (finishItCommand == value)
				{
					return;
				}
				finishItCommand = value;
				OnPropertyChanged("FinishItCommand");
			}
		}
		/// <summary>
		/// Finishing needs a signature with a Url or a local path, and every task marked completed;
		/// the first gap sends CannotFinishJob and stops. Then the signature image is built if it
		/// is missing, the next page is initialised before it is pushed, and the timer is told to
		/// stop.
		/// </summary>
		async void FinishIt()
		{
			try
			{
				if (Job.Signature == null || (Job.Signature.Url == null && Job.Signature.LocalUrl == null))
				{
					MessagingCenter.Send(this, "CannotFinishJob");
					return;
				}
				foreach (TaskViewModel task in Tasks)
				{
					if (task.Task.CompletedBy == null)
					{
						MessagingCenter.Send(this, "CannotFinishJob");
						return;
					}
				}

				if (Signature == null)
				{
					Signature = await ImageExtensions.FromImageDetails(Job.Signature);
				}

				GalroVexPage page = new GalroVexPage(this);
				await page.InitAsync();
				await Navigation.PushAsync(page);

				MessagingCenter.Send(this, "StopTimer");
			}
			catch (Exception)
			{ }
		}

		Command<TaskViewModel> itemSelectedCommand;
		public Command<TaskViewModel> ItemSelectedCommand
		{
			get
			{
				return itemSelectedCommand ?? (itemSelectedCommand = new Command<TaskViewModel>(ItemSelected, (TaskViewModel tvm) =>
				{
					return (!Busy);
				}));
			}
			set
			{
				if (itemSelectedCommand == value)
				{
					return;
				}
				itemSelectedCommand = value;
				OnPropertyChanged("ItemSelectedCommand");
			}
		}
		/// <summary>
		/// Selecting a task only refreshes the time-punch state; a null selection is ignored.
		/// </summary>
		async void ItemSelected(TaskViewModel taskVm)
		{
			try
			{
				if (taskVm == null)
				{
					return;
				}

				await ReloadTimePunchesAsync();
			}
			catch (Exception)
			{ }
		}

		Command<ImageSource> requestDeletePhotoCommand;
		public Command<ImageSource> RequestDeletePhotoCommand
		{
			get
			{
				return requestDeletePhotoCommand ?? (requestDeletePhotoCommand = new Command<ImageSource>(RequestDeletePhoto, (ImageSource src) =>
				{
					return (!Busy);
				}));
			}
			set
			{
				if (requestDeletePhotoCommand == value)
				{
					return;
				}
				requestDeletePhotoCommand = value;
				OnPropertyChanged("RequestDeletePhotoCommand");
			}
		}
		/// <summary>
		/// Only forwards the photo to the page in a RequestDeletePhoto message; the removal itself
		/// happens in DeletePhoto.
		/// </summary>
		public void RequestDeletePhoto(ImageSource source)
		{
			MessagingCenter.Send(this, "RequestDeletePhoto", source);
		}

		/// <summary>
		/// Finds the photo by the Id of the note in its BindingContext and removes it from the list
		/// before the service delete, so the page updates first. The note is then deleted through
		/// the bid or job call.
		/// </summary>
		public async Task DeletePhoto(ImageSource source)
		{
			try
			{
				Note note = source.BindingContext as Note;

				if (note != null)
				{
					ImageSource image = Photos.FirstOrDefault(p =>
						(p.BindingContext as Note).Id == note.Id);

					Photos.Remove(image);

					MessagingCenter.Send(this, "UpdatePhotos");

					if (IsBid)
					{
						await NoteService.DeleteBidNote(note);
					}
					else
					{
						await NoteService.DeleteNote(note);
					}
				}
			}
			catch (Exception)
			{ }
		}

		Command<Note> requestEditDeleteNoteCommand;
		public Command<Note> RequestEditDeleteNoteCommand
		{
			get
			{
				return requestEditDeleteNoteCommand ?? (requestEditDeleteNoteCommand = new Command<Note>(RequestEditDeleteNote));
			}
			set
			{
				if (requestEditDeleteNoteCommand == value)
				{
					return;
				}
				requestEditDeleteNoteCommand = value;
				OnPropertyChanged("RequestEditDeleteNoteCommand");
			}
		}
		public void RequestEditDeleteNote(Note note)
		{
			MessagingCenter.Send(this, "RequestEditDeleteNote", note);
		}

		Command<Note> requestDeleteNoteCommand;
		public Command<Note> RequestDeleteNoteCommand
		{
			get
			{
				return requestDeleteNoteCommand ?? (requestDeleteNoteCommand = new Command<Note>(RequestDeleteNote));
			}
			set
			{
				if (requestDeleteNoteCommand == value)
				{
					return;
				}
				requestDeleteNoteCommand = value;
				OnPropertyChanged("RequestDeleteNoteCommand");
			}
		}
		public void RequestDeleteNote(Note note)
		{
			MessagingCenter.Send(this, "RequestDeleteNote", note);
		}

		/// <summary>
		/// Removes the note's row from Notes by Id and tells the page to redraw before the service
		/// delete is awaited.
		/// </summary>
		public async Task DeleteNote(Note note)
		{
			try
			{
				NoteViewModel vm = Notes.FirstOrDefault(n => n.Note.Id == note.Id);

				Notes.Remove(vm);

				MessagingCenter.Send(this, "UpdateNotes");

				// Bid notes and job notes are deleted through different service calls.
				if (IsBid)
				{
					await NoteService.DeleteBidNote(note);
				}
				else
				{
					await NoteService.DeleteNote(note);
				}
			}
			catch (Exception)
			{ }
		}

		Command createTaskCommand;
		public Command CreateTaskCommand
		{
			get
			{
				return createTaskCommand ?? (createTaskCommand = new Command(CreateTask));
			}
			set
			{
				if (createTaskCommand == value)
				{
					return;
				}
				createTaskCommand = value;
				OnPropertyChanged("CreateTaskCommand");
			}
		}
		/// <summary>
		/// Builds a new task with a fresh id and opens the task editor on it with the company and
		/// the bid flag. The saved task reaches the page through the task messages handled in
		/// OnEnter.
		/// </summary>
		async void CreateTask()
		{
			try
			{
				JobTask newTask = new JobTask();
				newTask.JobId = Job.Id;
				newTask.Id = GUID.JobTask(Settings.CurrentCompany, Settings.UserID);
				newTask.IsNew = true;

				TaskEditorViewModel vm = TaskEditorViewModelFactory(Navigation, Job, newTask, CurrentCompany, TaskService, IsBid);

				await Navigation.PushAsync(new TaskEditorPage(vm));
			}
			catch (Exception)
			{ }
		}

		Command<JobTask> editDeleteTaskCommand;
		public Command<JobTask> EditDeleteTaskCommand
		{
			get
			{
				return editDeleteTaskCommand ?? (editDeleteTaskCommand = new Command<JobTask>(RequestEditDeleteTask));
			}
			set
			{
				if (editDeleteTaskCommand == value)
				{
					return;
				}
				editDeleteTaskCommand = value;
				OnPropertyChanged("EditDeleteTaskCommand");
			}
		}
		public void RequestEditDeleteTask(JobTask task)
		{
			MessagingCenter.Send(this, "RequestEditDeleteTask", task);
		}

		/// <summary>
		/// Opens the same editor on an existing task.
		/// </summary>
		public async Task EditTask(JobTask task)
		{
			try
			{
				TaskEditorViewModel vm = TaskEditorViewModelFactory(Navigation, Job, task, CurrentCompany, TaskService, IsBid);

				await Navigation.PushAsync(new TaskEditorPage(vm));
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Removes the task's row by Id and notifies the page, then deletes the task through the
		/// bid or job call.
		/// </summary>
		public async Task DeleteTask(JobTask task)
		{
			try
			{
				TaskViewModel vm = Tasks.FirstOrDefault(n => n.Task.Id == task.Id);

				Tasks.Remove(vm);

				MessagingCenter.Send(this, "UpdateTasks");

				if (IsBid)
				{
					await TaskService.DeleteBidTask(task);
				}
				else
				{
					await TaskService.DeleteTask(task);
				}
			}
			catch (Exception)
			{ }
		}

		Command<ImageSource> viewCommand;
		public Command<ImageSource> ViewCommand
		{
			get
			{
				return viewCommand ?? (viewCommand = new Command<ImageSource>(ViewImage, (ImageSource src) =>
				{
					return (!Busy);
				}));
			}
			set
			{
				if (viewCommand == value)
				{
					return;
				}
				viewCommand = value;
				OnPropertyChanged("ViewCommand");
			}
		}
		/// <summary>
		/// Opens the photo page for the note behind the image. The callback given to the page
		/// removes that photo from Photos by note Id, the same lookup DeletePhoto uses, without
		/// calling the note service.
		/// </summary>
		void ViewImage(ImageSource source)
		{
			try
			{
				PhotoViewModel vm =
					PhotoViewModelFactory(
						source.BindingContext as Note);
				Navigation.PushAsync(new PhotoPage(vm, delegate
				{
					ImageSource image = Photos.FirstOrDefault(p =>
						(p.BindingContext as Note).Id == vm.Note.Id);

					Photos.Remove(image);

					MessagingCenter.Send(this, "UpdatePhotos");
				}));
			}
			catch (Exception)
			{ }
		}

		Command galroVexCommand;
		public Command GalroVexCommand
		{
			get
			{
				return galroVexCommand ?? (galroVexCommand = new Command(GalroVex));
			}
			set
			{
				if (galroVexCommand == value)
				{
					return;
				}
				galroVexCommand = value;
				OnPropertyChanged("GalroVexCommand");
			}
		}

		/// <summary>
		/// Completes the job, starts a background sync of incomplete jobs without waiting for it,
		/// and returns to the root page.
		/// </summary>
		async void GalroVex()
		{
			try
			{
				await JobService.CompleteJob(Job);

				Task.Run(delegate
				{
					return SyncService.SyncIncompleteJobs(
						Settings.CurrentCompany,
						Settings.UserID);
				});

				await Navigation.PopToRootAsync();
			}
			catch (Exception)
			{ }
		}
		#endregion

		#region Bid Properties
		/// <summary>
		/// Bid estimate values held for binding; each setter only stores the value and raises
		/// change notification.
		/// </summary>
		double driveTime;
		public double DriveTime
		{
			get
			{
				return driveTime;
			}
			set
			{
				driveTime = value;
				OnPropertyChanged("DriveTime");
			}
		}

		DateTime? jobStart;
		public DateTime? JobStart
		{
			get
			{
				return jobStart;
			}
			set
			{
				jobStart = value;
				OnPropertyChanged("JobStart");
			}
		}

		DateTime? jobFinish;
		public DateTime? JobFinish
		{
			get
			{
				return jobFinish;
			}
			set
			{
				jobFinish = value;
				OnPropertyChanged("JobFinish");
			}
		}

		TimeSpan? duration;
		public TimeSpan? Duration
		{
			get
			{
				return duration;
			}
			set
			{
				duration = value;
				OnPropertyChanged("Duration");
			}
		}

		double manhours;
		public double Manhours
		{
			get
			{
				return manhours;
			}
			set
			{
				manhours = value;
				OnPropertyChanged("Manhours");
			}
		}

		double materialExpense;
		public double MaterialExpense
		{
			get
			{
				return materialExpense;
			}
			set
			{
				materialExpense = value;
				OnPropertyChanged("MaterialExpense");
			}
		}
		#endregion

		Command okCommand;
		public Command OkCommand
		{
			get
			{
				return okCommand ?? (okCommand = new Command(Ok));
			}
			set
			{
				if (okCommand == value)
				{
					return;
				}
				okCommand = value;
				OnPropertyChanged("OkCommand");
			}
		}

		/// <summary>
		/// Starts the same background sync as GalroVex and returns to the root page, but does not
		/// complete the job.
		/// </summary>
		async void Ok()
		{
			Task.Run(delegate
			{
				return SyncService.SyncIncompleteJobs(
					Settings.CurrentCompany,
					Settings.UserID);
			});

			await Navigation.PopToRootAsync();
		}

		Command submitBidCommand;
		public Command SubmitBidCommand
		{
			get
			{
				return submitBidCommand ?? (submitBidCommand = new Command(SubmitBid));
			}
			set
			{
				if (submitBidCommand == value)
				{
					return;
				}
				submitBidCommand = value;
				OnPropertyChanged("SubmitBidCommand");
			}
		}

		/// <summary>
		/// A bid needs a client and at least one task, and the page is told which one is missing. A
		/// blank job name falls back to the client's name. The bid gets a new id before it is
		/// submitted; then the local bid rows are removed and the current bid setting is cleared
		/// before BidSaved is sent.
		/// </summary>
		async void SubmitBid()
		{
			try
			{
				if (job.Client == null)
				{
					MessagingCenter.Send(this, "MissingClient");
					return;
				}

				if (job.Tasks == null || job.Tasks.Count < 1)
				{
					MessagingCenter.Send(this, "MissingTasks");
					return;
				}

				if (string.IsNullOrEmpty(job.Name))
				{
					job.Name = job.Client.Name;
				}

				// Create new guid
				Job.Id = GUID.Job(Settings.CurrentCompany, Settings.UserID);

				await JobService.SubmitBid(Job as JobBid);

				// Deletes this bid and then every JobBid row, so no local draft remains after
				// submission.
				await DatabaseConnection.Instance.DeleteAsync(Job as JobBid);
				await DatabaseConnection.Instance.DeleteAllAsync<JobBid>();
				Settings.CurrentJobBid = null;
				MessagingCenter.Send(this, "BidSaved");
			}
			catch (Exception)
			{ }
		}

		Command cancelBidCommand;
		public Command CancelBidCommand
		{
			get
			{
				return cancelBidCommand ?? (cancelBidCommand = new Command(CancelBid));
			}
			set
			{
				if (cancelBidCommand == value)
				{
					return;
				}
				cancelBidCommand = value;
				OnPropertyChanged("CancelBidCommand");
			}
		}

		/// <summary>
		/// Removes the bid's services and tasks, then leaves the page. If the removal throws, the
		/// page stays open.
		/// </summary>
		public async void CancelBid()
		{
			try
			{
				await RemoveJobBid();

				await Navigation.PopAsync();
			}
			catch (Exception)
			{ }
		}
	}
}
