/*
 * Shows a job bid as a page with four swappable tabs: job info, services (tasks), notes and
 * photos. The constructor sets the view model, marks the info tab as the visible one and hooks the
 * tab buttons. It then calls InitAsync, which builds the four child views and shares the same view
 * model with each. Every tab button first saves the job as a bid, then sets the tab flags and puts
 * the matching view alone into tabGrid. OnAppearing and OnDisappearing add and remove
 * MessagingCenter subscriptions as a pair; dialogs they trigger pass the user's choice back to the
 * view model.
 */
using System;
using System.Threading.Tasks;
using PCLStorage;
using GalroVex.ViewModels;
using Xamarin.Forms;

namespace GalroVex
{
    public partial class JobBidPage : ContentPage
    {
        /// <summary>
        /// Child views are created once in InitAsync and reused; switching tabs only moves them in
        /// and out of tabGrid.
        /// </summary>
        Controls.TasksView tasksView;
        Controls.PhotosView photosView;
        Controls.NotesView notesView;
        Controls.JobInfoView jobInfoView;

        public JobBidPage(ViewModels.WorkItViewModel viewModel)
        {            
            InitializeComponent();

            // The same instance serves as binding source for the XAML and as the page's own
            // ViewModel, so flag changes below reach the bound UI.
            BindingContext = ViewModel = viewModel;
            ViewModel.DisplayServicesTab = false;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplayInfoTab = true;
            servicesBtn.Clicked += servicesBtn_Clicked;
            notesBtn.Clicked += notesBtn_Clicked;
            jobInfoBtn.Clicked += jobInfoBtn_Clicked;
            picturesBtn.Clicked += picturesBtn_Clicked;

            // InitAsync contains no await, so it runs to completion before the constructor
            // returns; the view fields are therefore set before OnAppearing uses them.
            InitAsync();
        }
        
        WorkItViewModel ViewModel { get; set; }
       
        /// <summary>
        /// Leaves an empty grid alone, and ignores any exception from Clear, so a tab switch still
        /// goes on to add the new view.
        /// </summary>
        void clearTabGrid()
        {
            if (tabGrid.Children.Count > 0)
            {
                try
                {
                    tabGrid.Children.Clear();
                }
                catch (Exception)
                {

                }
            }
        }

        async void picturesBtn_Clicked(object sender, EventArgs e)
        {
            // The tab switch waits for this save, so the job is stored before the view changes;
            // the same order holds in each tab handler.
            await ViewModel.SaveJobAsBid(ViewModel.Job);
            ViewModel.DisplayServicesTab = false;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = true;
            ViewModel.DisplayInfoTab = false;
            clearTabGrid();
            tabGrid.Children.Add(photosView);
        }

        async void jobInfoBtn_Clicked(object sender, EventArgs e)
        {
            await ViewModel.SaveJobAsBid(ViewModel.Job);
            ViewModel.DisplayServicesTab = false;
            ViewModel.DisplayNotesTab = false;
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplayInfoTab = true;
            clearTabGrid();
            tabGrid.Children.Add(jobInfoView);
            
        }
        async void notesBtn_Clicked(object sender, EventArgs e)
        {
            await ViewModel.SaveJobAsBid(ViewModel.Job);
            ViewModel.DisplayServicesTab = false; 
            ViewModel.DisplayNotesTab = true; 
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplayInfoTab = false;
            clearTabGrid();
            tabGrid.Children.Add(notesView);            
        }

        async void servicesBtn_Clicked(object sender, EventArgs e)
        {
            await ViewModel.SaveJobAsBid(ViewModel.Job);
            ViewModel.DisplayServicesTab = true;
            ViewModel.DisplayNotesTab = false; 
            ViewModel.DisplayPhotosTab = false;
            ViewModel.DisplayInfoTab = false;
            clearTabGrid();
            // UpdateTasks is called after the view is back in the grid, so the services list is
            // refreshed each time this tab is opened.
            tabGrid.Children.Add(tasksView);
            tasksView.UpdateTasks();
        }

        async void InitAsync()
        {
            jobInfoView = new Controls.JobInfoView();
            // Only the info view starts in the grid, which matches DisplayInfoTab being true in
            // the constructor.
            tabGrid.Children.Add(jobInfoView);

            // The true argument is passed the same way to the tasks, notes and photos views.
            tasksView = new Controls.TasksView(true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LongTapCommand = ViewModel.EditDeleteTaskCommand
            };

            notesView = new Controls.NotesView(true)
            {
                Notes = ViewModel.Notes,
                LongTapCommand = ViewModel.RequestEditDeleteNoteCommand,
            };
            photosView = new Controls.PhotosView(true)
            {
                Command = ViewModel.ViewCommand
            };

            tasksView.ViewModel = ViewModel;
            notesView.ViewModel = ViewModel;
            photosView.ViewModel = ViewModel;
            jobInfoView.ViewModel = ViewModel;
                            
            // Any later change to Tasks or Photos on the view model is handled by
            // ViewModelChanged.
            ViewModel.PropertyChanged += ViewModelChanged;

            tasksView.Tasks = ViewModel.Tasks;
            photosView.Photos = ViewModel.Photos;
            notesView.Notes = ViewModel.Notes;
            // With no client, the name label keeps its XAML value until UpdateInfo fills it.
            if (ViewModel.Client != null)
            {
                jobName.Text = ViewModel.Client.Name;                    
            }
            
            jobInfoView.UpdateInfo();
        }

        /// <summary>
        /// Only Tasks and Photos changes refresh a view; every other property name is ignored here.
        /// </summary>
        void ViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Tasks))
            {
                tasksView.UpdateTasks();
            }
            else if (e.PropertyName == nameof(ViewModel.Photos))
            {
                photosView.UpdatePhotos();
            }
        }

        protected override void OnAppearing()
        {
            // The tasks and notes views subscribe on every appearance, before the HoldSubscription
            // check, and are unsubscribed the same way in OnDisappearing.
            tasksView.SubscribeToMessages();
            notesView.SubscribeToMessages();
            // When the flag is set, both here and in OnDisappearing, the page-level subscriptions
            // from the earlier appearance stay in place, so returning early keeps them from being
            // added twice. base.OnAppearing is skipped as well.
            if (ViewModel.HoldSubscription)
                return;
            
            base.OnAppearing();
            // Passing ViewModel as the source means only messages sent by this view model instance
            // reach the page; the subscriptions that pass null accept any sender of the given
            // type.
            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.NoCameraAvailable), async (sender) =>
            {
                await DisplayAlert("No Camera", "No camera available", "Ok");
            }, ViewModel);
            MessagingCenter.Subscribe<WorkItViewModel, ImageSource>(this, nameof(WorkItViewModel.RequestDeletePhoto), async (sender, source) =>
            {
                await RequestDeletePhoto(source);

            }, ViewModel);
            MessagingCenter.Subscribe<WorkItViewModel, GalroVex.Models.Old.Note>(this, nameof(WorkItViewModel.RequestDeleteNote), async (sender, note) =>
            {
                await RequestDeleteNote(note);
            }, ViewModel);

            MessagingCenter.Subscribe<WorkItViewModel, Models.Old.Note>(this, nameof(WorkItViewModel.RequestEditDeleteNote), async (sender, note) =>
            {
                await RequestEditDeleteNote(note);
            }, ViewModel);

            MessagingCenter.Subscribe<WorkItViewModel, Models.Old.JobTask>(this, nameof(WorkItViewModel.RequestEditDeleteTask), async (sender, task) =>
            {
                await AskEditDeleteTask(task);
            }, ViewModel);
            
            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.UpdatePhotos), (sender) =>
            {
                photosView.UpdatePhotos();
            });

            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.UpdateTasks), (sender) =>
            {
                UpdateTasks();
            }, null);           
            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.UpdateNotes), (sender) =>
            {
                notesView.UpdateNotes();
            }, null);
            
            // This message is keyed on a JobInfoView sender, not the view model, so the
            // unsubscribe in OnDisappearing must use the same sender type to match.
            MessagingCenter.Subscribe<Controls.JobInfoView>(this, nameof(WorkItViewModel.UpdateInfo), (sender) =>
            {
                UpdateInfo();
            }, null);

            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.MissingTasks), async (sender) =>
            {
                await DisplayAlert("No Services", "No Services added for bid", "Ok");
            }, ViewModel);
            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.MissingJobName), async (sender) =>
            {
                await DisplayAlert("No Name", "No Name added for bid", "Ok");
            }, ViewModel);
            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.MissingClient), async (sender) =>
            {
                await DisplayAlert("No Client", "Please select or add a client in order to submit this bid.", "Ok");
            }, ViewModel);
            MessagingCenter.Subscribe<WorkItViewModel>(this, nameof(WorkItViewModel.BidSaved), async (sender) =>
            {
                await BidSaved();
            }, null);
            // OnEnter runs after all page subscriptions exist, so messages it sends can already be
            // handled.
            ViewModel.OnEnter();
			jobInfoView.SubscribeToMessages();
        }

        /// <summary>
        /// Popping the page triggers OnDisappearing, which saves the job again if a current bid is
        /// still set.
        /// </summary>
        async Task BidSaved()
        {
            await DisplayAlert("Bid Added", "The bid was successfully added", "Ok");
            await Navigation.PopAsync();
        }

        void UpdateTasks()
        {
            tasksView.UpdateTasks();
            // Both this and UpdateInfo make SubmitBidCommand re-check whether it can run, since
            // the data it depends on may have changed.
            ViewModel.SubmitBidCommand.ChangeCanExecute();
        }

        void UpdateInfo()
        {

            // Labels change only when both a client and its location exist; otherwise they keep
            // their old text.
            if (ViewModel.Client != null && ViewModel.Client.Location != null)
            {
                jobName.Text = ViewModel.Client.Name;
                jobStreet.Text = ViewModel.Client.Location.Street;
                jobCityStateZip.Text = ViewModel.Client.Location.CityStateZip;
            }

            ViewModel.SubmitBidCommand.ChangeCanExecute();
        }

        protected override async void OnDisappearing()
        {
            tasksView.UnsubscribeToMessages();
            notesView.UnsubscribeToMessages();
            // Mirrors the check in OnAppearing: with the flag set, page subscriptions are kept,
            // and OnLeave and the final save are skipped.
            if (ViewModel.HoldSubscription)
                return;

            base.OnDisappearing();
            ViewModel.OnLeave();
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.NoCameraAvailable));
            MessagingCenter.Unsubscribe<WorkItViewModel, ImageSource>(this, nameof(WorkItViewModel.RequestDeletePhoto));
            MessagingCenter.Unsubscribe<WorkItViewModel, GalroVex.Models.Old.Note>(this, nameof(WorkItViewModel.RequestDeleteNote));
            MessagingCenter.Unsubscribe<WorkItViewModel, GalroVex.Models.Old.Note>(this, nameof(WorkItViewModel.RequestEditDeleteNote));
            MessagingCenter.Unsubscribe<WorkItViewModel, GalroVex.Models.Old.JobTask>(this, nameof(WorkItViewModel.RequestEditDeleteTask));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.UpdatePhotos));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.UpdateTasks));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.UpdateNotes));
            MessagingCenter.Unsubscribe<Controls.JobInfoView>(this, nameof(WorkItViewModel.UpdateInfo));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.MissingTasks));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.MissingJobName));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.MissingClient));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.BidSaved));
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, nameof(WorkItViewModel.CancelBid));
			jobInfoView.UnsubscribeToMessages();
            // A final save runs only while the settings still hold a current job bid.
            if (Core.Settings.CurrentJobBid != null)
            {
                await ViewModel.SaveJobAsBid(ViewModel.Job);
            }
        }

        public async Task ConfirmDeleteTask(Models.Old.JobTask task)
        {
            await ViewModel.DeleteTask(task);
        }

        public async Task ConfirmEditTask(Models.Old.JobTask jobTask)
        {
            // EditTask is called without awaiting, so the returned task completes at once.
            ViewModel.EditTask(jobTask);
        }

        async Task AskDeleteTask(Models.Old.JobTask task)
        {
            // DisplayActionSheet takes its arguments as title, cancel and destruction, and returns
            // the text of the chosen button; any other result, such as "Cancel", falls through the
            // switch and does nothing.
            var s = await DisplayActionSheet("Are you sure you want to delete this task?", "Cancel", "Delete");
            switch (s)
            {
                case "Delete":
                    await ConfirmDeleteTask(task);
                    break;
            }
        }
        async Task AskEditDeleteTask(Models.Old.JobTask task)
        {
            // Here "Edit" fills the cancel slot, "Delete" the destruction slot and "Cancel" is an
            // extra button; since the switch matches on the returned text, dismissing the sheet in
            // a way that returns the cancel text would be taken as Edit.
            var s = await DisplayActionSheet("What do you want to do with this service?", "Edit", "Delete", "Cancel");
            switch (s)
            {
                case "Delete":

                    await ConfirmDeleteTask(task);
                    break;
                case "Edit":
                    // The edit is given a new JobTask built from the selected task rather than the
                    // listed instance itself.
                    await ConfirmEditTask(new Models.Old.JobTask(task));
                    break;
            }
        }
                
        async Task RequestDeletePhoto(ImageSource source)
        {
            var s = await DisplayActionSheet("Are you sure you want to delete this photo?", "Cancel", "Delete");
            switch (s)
            {
                case "Delete":
                    // After the view model removes the photo, the services view is refreshed; the
                    // photos view is refreshed when the view model raises a Photos change or an
                    // UpdatePhotos message.
                    await ViewModel.DeletePhoto(source);
                    tasksView.UpdateTasks();
                    break;
            }
        }

        
        async Task RequestEditDeleteNote(GalroVex.Models.Old.Note note)
        {
            // Uses the same button layout as AskEditDeleteTask, so "Edit" sits in the cancel slot.
            var s = await DisplayActionSheet("What do you want to do with this note?", "Edit", "Delete", "Cancel");
            switch (s)
            {
                case "Delete":

                    // Choosing Delete opens a second confirmation sheet before anything is
                    // removed.
                    await RequestDeleteNote(note);
                    break;
                case "Edit":
                    await ViewModel.EditNoteIt(note);
                    break;
            }
        }

        async Task RequestDeleteNote(GalroVex.Models.Old.Note note)
        {
            var s = await DisplayActionSheet("Are you sure you want to delete this note?", "Cancel", "Delete");
            switch (s)
            {
                case "Delete":
                    // Deletion runs only after the explicit Delete confirmation; the notes view is
                    // refreshed when an UpdateNotes message arrives.
                    await ViewModel.DeleteNote(note);
                    break;
            }
        }
    }
}
