/*
 * Runs the work screen for one job: it hosts a tab area that swaps between task, note, photo and
 * signature views, and it shows a running time for the job. The constructor loads the XAML, sets
 * the view model as binding context and starts InitAsync, which builds the tab views and fills
 * them once the view model has loaded. While the page is visible, OnAppearing subscribes to
 * MessagingCenter messages, and OnDisappearing removes the same subscriptions. Those messages
 * drive confirmation dialogs, view refreshes and the timer. Each timer tick reads the job's
 * TimeEntry from SQLite and redraws the elapsed time.
 */
using GalroVex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalroVex.Controls;
using GalroVex.Models.Old;
using System.Threading.Tasks;
using System.ComponentModel;
using SQLiteNetExtensions.Extensions;
using TimeEntry = GalroVex.Database.TimeEntry;
using DatabaseConnection = GalroVex.Database.DatabaseConnection;
using System;
namespace GalroVex
{
	public class WorkItPage : ContentPage
    {
        TimeSpan totalTime;
        DateTime startTime;
        Timer timer;
        /// <summary>
        /// When true, ticks still arrive but spinTime skips the display refresh, so pausing leaves
        /// the timer running.
        /// </summary>
        bool timerPaused;

        /// <summary>
        /// The four tab views are created once in InitAsync and moved in and out of tabGrid, so
        /// each keeps its state between tab switches.
        /// </summary>
        TasksView tasksView;
        PhotosView photosView;
        NotesView notesView;
        SignatureView signatureView;

        /// <summary>
        /// Reuses the existing timer when there is one. A new timer is made only after stopTimer
        /// has set the field to null.
        /// </summary>
        async Task resumeTimer()
        {
            if (timer == null)
                timer = new Timer(spinTime, null, 1000, 1000, false);
            timerPaused = false;
        }

        async Task pauseTimer()
        {
            timerPaused = true;
        }

        /// <summary>
        /// Always replaces the field with a new timer that calls spinTime, and clears the pause
        /// flag.
        /// </summary>
        async Task startTimer()
        {
            timer = new Timer(spinTime, null, 1000, 1000, false);
            timerPaused = false;
        }

        /// <summary>
        /// Timer callback. The refresh is skipped while paused, so the label keeps the last value
        /// it showed.
        /// </summary>
        async void spinTime(object obj)
        {
            if (timerPaused == false)
            {
                await Task.Run(updateTimeDisplay);
            }
        }

        /// <summary>
        /// Setting the field to null lets resumeTimer know it must build a new timer. Calling this
        /// with no timer throws, because the null check is done only by callers such as
        /// OnDisappearing.
        /// </summary>
        async Task stopTimer()
        {
            timer.Cancel();
            timer.Dispose();
            timer = null;
        }

        /// <summary>
        /// Computes the time from the database on every tick rather than counting ticks, so the
        /// shown value matches the stored entry even after the page reappears. The query and the
        /// Label update both run on the main thread.
        /// </summary>
        void updateTimeDisplay()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var entry = await DatabaseConnection.Instance.Table<TimeEntry>().Where(s => s.Id == ViewModel.Job.Id).FirstOrDefaultAsync();
                // Stored hours are the time already banked. For example, TotalHours 1.5 gives
                // 01:30:00 before any open run is added.
                TimeSpan localTotalTime = entry != null ? TimeSpan.FromHours(entry.TotalHours) : TimeSpan.Zero;

                if (entry != null) 
                {
                    if (entry.Start!=null) 
                    {
                        // An open run adds the time elapsed since Start. Start must be UTC for
                        // this difference to be right. For example, 1.5 stored hours plus a Start
                        // 10 minutes ago shows 01:40:00.
                        localTotalTime+=DateTime.UtcNow-entry.Start.Value;
                    }
                }
                     
                 
                timeDisplay.Text=localTotalTime.ToString(@"hh\:mm\:ss");
            });
        }
        #region Tab stuff

        Button servicesBtn, notesBtn, picturesBtn, signatureBtn;
        Grid tabGrid;

        /// <summary>
        /// Empties the grid so each tab handler can host exactly one view. Any exception from Clear
        /// is swallowed.
        /// </summary>
        private void clearTabGrid()
        {
            if (tabGrid.Children.Count > 0)
            {
                try
                {
                    tabGrid.Children.Clear();
                }
                catch { }
            }
        }

        /// <summary>
        /// Each tab handler sets exactly one Display flag to true and then puts the matching view
        /// into the grid.
        /// </summary>
        private void picturesBtn_Clicked(object sender, EventArgs e)
        {
            ViewModel.DisplayServicesTab = false;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = true;
            ViewModel.DisplaySignatureTab = false;

            clearTabGrid();
            tabGrid.Children.Add(photosView);
        }

        private void signatureBtn_Clicked(object sender, EventArgs e)
        {
            ViewModel.DisplayServicesTab = false;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplaySignatureTab = true;

            clearTabGrid();
            tabGrid.Children.Add(signatureView);
        }

        private void notesBtn_Clicked(object sender, EventArgs e)
        {
            ViewModel.DisplayServicesTab = false;
            ViewModel.DisplayNotesTab = true;
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplaySignatureTab = false;

            clearTabGrid();
            tabGrid.Children.Add(notesView);
        }

        private void servicesBtn_Clicked(object sender, EventArgs e)
        {
            ViewModel.DisplayServicesTab = true;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplaySignatureTab = false;

            // The services tab is the only one that also asks its view to reload, so it shows task
            // changes made while another tab was open.
            clearTabGrid();
            tabGrid.Children.Add(tasksView);
            tasksView.UpdateTasks();
        }

        #endregion

        Button startWorkBtn, stopWorkButton;
        Label timeDisplay;

       
        WorkItViewModel ViewModel { get; set; }

        /// <summary>
        /// Called without await from the constructor. The code runs synchronously up to the await
        /// of ViewModel.InitAsync, so all four views exist by the time OnAppearing calls their
        /// SubscribeToMessages.
        /// </summary>
        async void InitAsync()
        {
            tasksView = new TasksView(true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LongTapCommand = ViewModel.EditDeleteTaskCommand
            };

            // The task view goes in at once, which matches the services tab the constructor marks
            // as selected.
            tabGrid.Children.Add(tasksView);

            notesView = new NotesView(true)
            {
                Notes = ViewModel.Notes,
                LongTapCommand = ViewModel.RequestEditDeleteNoteCommand
            };

            photosView = new PhotosView(true)
            {
                Command = ViewModel.ViewCommand
            };

            signatureView = new SignatureView(true)
            {
                Signature = ViewModel.Signature
            };
            await ViewModel.InitAsync();
            // The views receive the view model and its collections only after ViewModel.InitAsync,
            // so they get the loaded data. Notes is assigned again for this reason.
            tasksView.ViewModel = ViewModel;
            notesView.ViewModel = ViewModel;
            photosView.ViewModel = ViewModel;
            signatureView.ViewModel = ViewModel;

            // Subscribed after loading, so property changes raised during ViewModel.InitAsync are
            // not routed to the views.
            ViewModel.PropertyChanged += ViewModelChanged;

            tasksView.Tasks = ViewModel.Tasks;
            photosView.Photos = ViewModel.Photos;
            notesView.Notes = ViewModel.Notes;

            signatureView.Signature = ViewModel.Signature;
            signatureView.UpdateSignature();
        }

        /// <summary>
        /// Routes view model property changes to view refreshes by property name. The signature is
        /// reassigned before redrawing because the view model may hold a new object.
        /// </summary>
        void ViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Tasks")
            {
                tasksView.UpdateTasks();
            }

            if (e.PropertyName == "Photos")
            {
                photosView.UpdatePhotos();
            }

            if (e.PropertyName == "Signature")
            {
                signatureView.Signature = ViewModel.Signature;
                signatureView.UpdateSignature();
            }

            if(e.PropertyName == "IsRunning")
            {
                ViewModel.UpdateCommands();
            }
        }

        public WorkItPage(WorkItViewModel viewModel)
		{
			// Must come first, because the tab buttons used below are set only by this lookup.
			InitializeComponent();

            BindingContext = ViewModel = viewModel;

            #region Tabs
            // Services is the starting tab, which matches InitAsync placing tasksView in the grid
            // first.
            ViewModel.DisplayServicesTab = true;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplaySignatureTab = false;

            servicesBtn.Clicked += servicesBtn_Clicked;
            notesBtn.Clicked += notesBtn_Clicked;
            signatureBtn.Clicked += signatureBtn_Clicked;
            picturesBtn.Clicked += picturesBtn_Clicked;
            #endregion

            InitAsync();

            totalTime = TimeSpan.FromSeconds(0);
        }

        /// <summary>
        /// Loads the page XAML and fills the control fields by x:Name. A name missing from the XAML
        /// leaves its field null.
        /// </summary>
        void InitializeComponent()
        {
            this.LoadFromXaml(typeof(WorkItPage));
            servicesBtn = this.FindByName<Button>("servicesBtn");
            notesBtn = this.FindByName<Button>("notesBtn");
            picturesBtn = this.FindByName<Button>("picturesBtn");
            signatureBtn = this.FindByName<Button>("signatureBtn");
            tabGrid = this.FindByName<Grid>("tabGrid");
            startWorkBtn = this.FindByName<Button>("startWorkBtn");
            timeDisplay = this.FindByName<Label>("timeDisplay");
            stopWorkButton = this.FindByName<Button>("stopWorkButton");
        }

		/// <summary>
		/// Subscriptions are added on every appearance and removed in OnDisappearing, so returning
		/// to the page does not register handlers twice.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The trailing ViewModel argument limits the handler to messages sent by this page's
			// own view model. Subscriptions without that argument accept any sender of the given
			// type.
			MessagingCenter.Subscribe<WorkItViewModel>(this, "NoCameraAvailable", async sender =>
			{
				await DisplayAlert("No Camera", "No camera available", "Ok");
			}, ViewModel);

			MessagingCenter.Subscribe<WorkItViewModel>(this, "RequireTimeCard", async sender =>
			{
				await DisplayAlert("Time Card Required", "Please clock in via Time Card before starting this job.", "Ok");
			}, ViewModel);

			MessagingCenter.Subscribe<WorkItViewModel>(this, "CannotStartJobWithoutCurrentJobCompletion", async sender =>
			{
				await DisplayAlert("Invalid Action", "Cannot start new job without completing current job", "Ok");
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "CannotFinishJob", async sender =>
			{
				await DisplayAlert("Invalid Action", "Cannot finish job without completing all tasks and signing the job.", "Ok");
			});

			MessagingCenter.Subscribe<WorkItViewModel, ImageSource>(this, "RequestDeletePhoto", async (sender, source) =>
			{
				await RequestDeletePhoto(source);
			}, ViewModel);

			MessagingCenter.Subscribe<WorkItViewModel, Note>(this, "RequestDeleteNote", async (sender, note) =>
			{
				await RequestDeleteNote(note);
			}, ViewModel);

			MessagingCenter.Subscribe<WorkItViewModel, Note>(this, "RequestEditDeleteNote", async (sender, note) =>
			{
				await RequestEditDeleteNote(note);
			}, ViewModel);

			MessagingCenter.Subscribe<WorkItViewModel, JobTask>(this, "RequestEditDeleteTask", async (sender, task) =>
			{
				await AskEditDeleteTask(task);
			}, ViewModel);

			MessagingCenter.Subscribe<WorkItViewModel>(this, "UpdatePhotos", sender =>
			{
				photosView.UpdatePhotos();
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "UpdateTasks", sender =>
			{
				tasksView.UpdateTasks();
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "UpdateNotes", sender =>
			{
				notesView.UpdateNotes();
			});

			MessagingCenter.Subscribe<TaskViewModel, JobTask>(this, "AskCompleteTask", async (sender, task) =>
			{
				await AskCompleteTask(task);
			});

			MessagingCenter.Subscribe<TaskViewModel, JobTask>(this, "AskResetCompleteTask", async (sender, task) =>
			{
				await AskResetCompleteTask(task);
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "StartTimer", async (sender) =>
			{
				await startTimer();
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "PauseTimer", async (sender) =>
			{
				await pauseTimer();
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "ResumeTimer", async (sender) =>
			{
				await resumeTimer();
			});

			MessagingCenter.Subscribe<WorkItViewModel>(this, "StopTimer", async (sender) =>
			{
				await stopTimer();
			});

			// A running job gets a fresh timer each time the page appears. Any leftover timer is
			// cancelled first so that only one keeps ticking.
			if (ViewModel.IsRunning)
			{
                if (timer != null)
                {
                    timer.Cancel();
                    timer.Dispose();
                    timer = null;
                }
				startTimer();
			}

			ViewModel.OnEnter();

			tasksView.SubscribeToMessages();
			notesView.SubscribeToMessages();
			signatureView.SubscribeToMessages();
		}

		/// <summary>
		/// Undoes OnAppearing. Each Unsubscribe uses the same generic arguments as its Subscribe,
		/// because MessagingCenter matches on those types as well as on the message name.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ViewModel.OnLeave();

			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "NoCameraAvailable");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "RequireTimeCard");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "CannotStartJobWithoutCurrentJobCompletion");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "CannotFinishJob");
			MessagingCenter.Unsubscribe<WorkItViewModel, ImageSource>(this, "RequestDeletePhoto");
			MessagingCenter.Unsubscribe<WorkItViewModel, Note>(this, "RequestDeleteNote");
			MessagingCenter.Unsubscribe<WorkItViewModel, Note>(this, "RequestEditDeleteNote");
			MessagingCenter.Unsubscribe<WorkItViewModel, JobTask>(this, "RequestEditDeleteTask");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "UpdatePhotos");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "UpdateTasks");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "UpdateNotes");
			MessagingCenter.Unsubscribe<TaskViewModel, JobTask>(this, "AskCompleteTask");
			MessagingCenter.Unsubscribe<TaskViewModel, JobTask>(this, "AskResetCompleteTask");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "StartTimer");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "PauseTimer");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "ResumeTimer");
			MessagingCenter.Unsubscribe<WorkItViewModel>(this, "StopTimer");



            // Does the same as stopTimer but checks for null first, since the page can disappear
            // without a timer ever starting.
            if (timer != null)
            {
                timer.Cancel();
                timer.Dispose();
                timer = null;
            }

			tasksView.UnsubscribeToMessages();
			notesView.UnsubscribeToMessages();
			signatureView.UnsubscribeToMessages();
		}

		public async Task ConfirmDeleteTask(JobTask task)
		{
			await ViewModel.DeleteTask(task);
		}

		public async Task ConfirmEditTask(JobTask jobTask)
		{
			ViewModel.EditTask(jobTask);
		}

		/// <summary>
		/// Complete and reset record the current Settings.UserID against the task through the view
		/// model's task service.
		/// </summary>
		public async Task ConfirmCompleteTask(JobTask task)
		{
			await ViewModel.TaskService.CompleteTask(task, GalroVex.Core.Settings.UserID);
		}

		public async Task ConfirmResetCompleteTask(JobTask task)
		{
			await ViewModel.TaskService.ResetCompleteTask(task, GalroVex.Core.Settings.UserID);
		}

		/// <summary>
		/// DisplayActionSheet returns the tapped button's text. Only an exact "Delete" deletes, and
		/// Cancel or any other result leaves the task.
		/// </summary>
		async Task AskDeleteTask(JobTask task)
		{
			var action = await DisplayActionSheet("Are you sure you want to delete this task?", "Cancel", "Delete");
			if (action == "Delete")
				await ConfirmDeleteTask(task);
		}

		async Task AskEditDeleteTask(JobTask task)
		{
			// Loads relationships in a chain. task.JobService is filled by the first call and its
			// Service by the second, so the three calls must stay in this order.
			await DatabaseConnection.Instance.GetChildrenAsync(task);
			await DatabaseConnection.Instance.GetChildrenAsync(task.JobService);
			await DatabaseConnection.Instance.GetChildrenAsync(task.JobService.Service);

			// Edit sits in the cancel slot and Delete in the destructive slot. Only the two exact
			// texts lead to an action.
			var action = await DisplayActionSheet("What do you want to do with this service?", "Edit", "Delete", "Cancel");
			if (action == "Delete")
				await ConfirmDeleteTask(task);
			else if (action == "Edit")
				await ConfirmEditTask(new JobTask(task));
		}

		/// <summary>
		/// After the service call the task list is reloaded so its completed state matches the
		/// database. The reset handler below works the same way.
		/// </summary>
		async Task AskCompleteTask(JobTask task)
		{
			await ConfirmCompleteTask(task);
			tasksView.UpdateTasks();
		}

		async Task AskResetCompleteTask(JobTask task)
		{
			await ConfirmResetCompleteTask(task);
			tasksView.UpdateTasks();
		}

		/// <summary>
		/// The photo is removed only when the user picks "Delete". Any other result leaves it in
		/// place.
		/// </summary>
		async Task RequestDeletePhoto(ImageSource source)
		{
			var action = await DisplayActionSheet("Are you sure you want to delete this photo?", "Cancel", "Delete");
			if (action == "Delete")
			{
				await ViewModel.DeletePhoto(source);
				tasksView.UpdateTasks();
			}
		}

		/// <summary>
		/// Choosing Delete goes through RequestDeleteNote, so the user confirms a second time
		/// before the note is removed.
		/// </summary>
		async Task RequestEditDeleteNote(Note note)
		{
			var action = await DisplayActionSheet("What do you want to do with this note?", "Edit", "Delete", "Cancel");
			if (action == "Delete")
				await RequestDeleteNote(note);
			else if (action == "Edit")
				await ViewModel.EditNoteIt(note);
		}

		async Task RequestDeleteNote(Note note)
		{
			var action = await DisplayActionSheet("Are you sure you want to delete this note?", "Cancel", "Delete");
			if (action == "Delete")
				await ViewModel.DeleteNote(note);
		}
	}
}
