/*
 * Lists a job's tasks under a header that shows their count and an add button bound to the view
 * model's NewTaskCommand. Tasks arrive through the bindable Tasks collection and through
 * MessagingCenter messages from TaskEditorViewModel, which SubscribeToMessages routes to AddTask,
 * UpdateTask and UpdateTasks and UnsubscribeToMessages removes again. Every change ends in
 * UpdateTasks, which rebuilds the whole view. For each completed task it first fills in or creates
 * the matching service record on ViewModel.Job, then adds one row per task built by
 * GetViewModelGrid. ViewModel, TaskService and Tasks must be set before messages arrive, since
 * AddTask and UpdateTask use them without null checks.
 */
namespace GalroVex.Controls
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using GalroVex.Services.Interfaces;
    using GalroVex.Services;
    using GalroVex.ViewModels;
    using GalroVex.Models.Old;
    using System.Collections.ObjectModel;
    using Splat;

    public class TasksView : StackLayout
    {
        /// <summary>
        /// From the edit flag; decides whether each task row gets a Complete or Reset button.
        /// </summary>
        bool canAdd;

        /// <summary>
        /// The value is handed to each row grid when it is built, so a long tap on a row runs this
        /// command with that row's JobTask.
        /// </summary>
        public static readonly BindableProperty LongTapCommandProperty = BindableProperty.Create<TasksView, ICommand>(view => view.LongTapCommand, default(ICommand));
        /// <summary>
        /// Assigning a new collection triggers a rebuild through OnPropertyChanged, but adding or
        /// replacing items does not. That is why AddTask and UpdateTask call UpdateTasks
        /// themselves.
        /// </summary>
        public static readonly BindableProperty TasksProperty = BindableProperty.Create<TasksView, ObservableCollection<TaskViewModel>>(view => view.Tasks, null);


        bool isUpdating;

        public TasksView(bool edit)
        {
            this.canAdd = edit;
            // ViewModel is still null during construction, so this call builds nothing until a
            // later width or Tasks change.
            this.UpdateTasks();
        }

        public WorkItViewModel ViewModel { get; set; }

        public TaskEditorViewModel taskEditorViewModel { get; set; }

        /// <summary>
        /// Passed into every TaskViewModel that AddTask and UpdateTask create; UpdateTasks fetches
        /// service types through ViewModel.TaskService instead.
        /// </summary>
        public ITaskService TaskService { get; set; }

        public ICommand LongTapCommand
        {
            get { return (ICommand)GetValue(LongTapCommandProperty); }
            set { SetValue(LongTapCommandProperty, value); }
        }


        #region Tasks

        /// <summary>
        /// Gets or sets the tasks.
        /// </summary>
        public ObservableCollection<TaskViewModel> Tasks
        {
            get { return (ObservableCollection<TaskViewModel>)GetValue(TasksProperty); }
            set { SetValue(TasksProperty, value); }
        }
        #endregion Tasks

        // Subscribe to messages with MessagingCenter
        public void SubscribeToMessages()
        {

            // Only messages sent by a TaskEditorViewModel under these names reach this view.
            // AddTask and UpdateTask carry the edited JobTask; UpdateTasks and CancelTask carry
            // nothing and only rebuild.
            MessagingCenter.Subscribe<TaskEditorViewModel, JobTask>(this, "AddTask", (sender, task) =>
            {
                AddTask(task);
            }); 
            MessagingCenter.Subscribe<TaskEditorViewModel, JobTask>(this, "UpdateTask", (sender, task) =>
            {
                UpdateTask(task);
            });

            MessagingCenter.Subscribe<TaskEditorViewModel>(this, "UpdateTasks", (sender) =>
            {
                UpdateTasks();
            }); 
            MessagingCenter.Subscribe<TaskEditorViewModel>(this, "CancelTask", (sender) =>
            {
                CancelTask();
            });
        }

        // Unsubscribe from messages when destroying.
        public void UnsubscribeToMessages()
        {
            // MessagingCenter matches on sender type, argument type and message name, so each call
            // repeats the type arguments used when subscribing.
            MessagingCenter.Unsubscribe<TaskEditorViewModel, JobTask>(this, "AddTask");
            MessagingCenter.Unsubscribe<TaskEditorViewModel, JobTask>(this, "UpdateTask");
            MessagingCenter.Unsubscribe<TaskEditorViewModel>(this, "UpdateTasks");
            MessagingCenter.Unsubscribe<TaskEditorViewModel>(this, "CancelTask");
        }

        #region Update Tasks
        public void AddTask(JobTask jobTask)
        {
            // Clears the flag on the received task object itself before it is wrapped and listed.
            jobTask.IsNew = false;
            TaskViewModel taskViewModel = new TaskViewModel(ViewModel.Navigation, TaskService, ViewModel.Job, jobTask);
            // Enables or disables the row's commands according to whether the job is currently
            // running.
            taskViewModel.UpdateCommands(ViewModel.IsRunning);
            this.Tasks.Add(taskViewModel);
            // Adding to the collection raises no Tasks property change, so the rebuild is
            // requested explicitly.
            this.UpdateTasks();
        }

        public void UpdateTask(JobTask updatedTask)
        {
            // Finds the listed task with the same Id. The collection must already hold such a
            // task, because the index is used directly below.
            int i = this.Tasks.ToList().FindIndex(x => x.Task.Id == updatedTask.Id);
            
            TaskViewModel taskViewModel = new TaskViewModel(ViewModel.Navigation, TaskService, ViewModel.Job, updatedTask);
            taskViewModel.UpdateCommands(ViewModel.IsRunning);
            // Replaces the whole view model at the same position instead of editing the old one,
            // so the row keeps its place in the list.
            this.Tasks[i] = taskViewModel;

            this.UpdateTasks();
        }

        public void CancelTask()
        {
            this.UpdateTasks();
        }

        /// <summary>
        /// Unlike SignatureView, every width change rebuilds the list, not only the first one.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == WidthProperty.PropertyName)
            {
                UpdateTasks();
            }
            else if (propertyName == TasksProperty.PropertyName)
            {
                UpdateTasks();
            }
        }

        #endregion Update messages

        #region Update UI
        // <summary>
        // Updates the tasks UI.
        // </summary>
        public async void UpdateTasks(JobTask editTask = null)
        {
            // Requires ViewModel and its Job. The method is async void, so callers never wait for
            // it and rebuilds overlap. Children are cleared only when the header grid is added,
            // after every service-type await in the loop, so each rebuild replaces the last.
            if (ViewModel != null && ViewModel.Job != null)
            {
                try
                {
                    StackLayout taskLayout = new StackLayout { Spacing = 1 };
                    foreach (TaskViewModel taskViewModel in Tasks)
                    {
                        //If task is completed, add or update service on task
                        if (taskViewModel.Task.IsComplete)
                        {
                            Models.Old.JobService service = null;
                            if (ViewModel.Job.Services != null)
                            {
                                // A completed task is linked to a service record through its
                                // JobServiceId.
                                service = ViewModel.Job.Services.FirstOrDefault(s => s.Id == taskViewModel.Task.JobServiceId);
                                // A missing record is created only when the task's service type is
                                // required for the job. For example, JobServiceId 7 absent from
                                // Services, ServiceTypeId 3 and RequiredServiceIds containing 3
                                // appends a JobService with ServiceId 3 and Id 7. Otherwise no
                                // record is added.
                                if (service == null && ViewModel.Job.RequiredServiceIds != null && ViewModel.Job.RequiredServiceIds.Contains(taskViewModel.Task.ServiceTypeId))
                                {
                                    service = new Models.Old.JobService { ServiceId = taskViewModel.Task.ServiceTypeId, Id = taskViewModel.Task.JobServiceId };
                                    ViewModel.Job.Services.Add(service);
                                }

                                if (service != null)
                                {
                                    // Start and stop are both set to the completion time, so the
                                    // service covers that single moment.
                                    service.StartDateTime = taskViewModel.Task.CompletedOn;
                                    service.StopDateTime = taskViewModel.Task.CompletedOn;
                                    // Awaited once per completed task that has a record, one after
                                    // another, on every rebuild.
                                    service.Service = await ViewModel.TaskService.GetServiceType(service.ServiceId);


                                }
                            }
                        }

                        // The row is built after the service work, so a failed lookup skips this
                        // and every later row.
                        EnhancedGrid taskGrid = GetViewModelGrid(taskViewModel);
                        taskLayout.Children.Add(taskGrid);
                    }

                    string addText = GalroVex.Resources.Helpers.TextHelper.T("AddTask");
                    if (Tasks.Count == 0)
                    {
                        addText = GalroVex.Resources.Helpers.TextHelper.T("NoTasksAddOne");
                    }
                    Label emptyText = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = AppConstants.TextWhiteColor, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    // The add button's command is read from ViewModel at build time, as in
                    // SignatureView.
                    ImageButton addButton = new ImageButton
                    {
                        WidthRequest = 44, ImageHeightRequest = 44, ImageWidthRequest = 44,
                        HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center,
                        Source = ImageSource.FromFile("icon_add"),
                        Command = ViewModel.NewTaskCommand
                    };
                    // There is no await between clearing and adding, so the view is never left
                    // empty across a suspension. If an exception is thrown before this point, the
                    // previous content stays.
                    Children.Clear();
                    // Header grid with columns 8, star, 30 and 8 wide. Row 0 (44 high) holds the
                    // stripe, title and add button. The task list goes in row 1 and spans all four
                    // columns: left 0, right 4, top 1, bottom 2.
                    Children.Add(new EnhancedGrid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions = { 
                            new RowDefinition { Height = new GridLength(44) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                        },
                        ColumnDefinitions = { 
                            new ColumnDefinition { Width = new GridLength(8) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(30) },
                            new ColumnDefinition { Width = new GridLength(8) },
                        },
                        HeightRequest = 44,
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        BackgroundColor = AppConstants.HeaderColor,
                        Children = {
                            {
                                new StackLayout {
                                    // An 8-wide line-colored stripe at 20% opacity marks the
                                    // header's left edge in column 0.
                                    Orientation = StackOrientation.Horizontal,
                                    Padding = 0,
                                    Spacing = 0, 
                                    HeightRequest = 44,
                                    Children = {
                                        new BoxView {
                                            Color = AppConstants.LineColor,
                                            WidthRequest = 8,
                                            Opacity = 0.2,
                                            HorizontalOptions = LayoutOptions.Start,
                                            VerticalOptions = LayoutOptions.Fill
                                        }
                                    }
                                }, 0, 0
                            },
                            {
                                new StackLayout {
                                    // The title shows the localized "Tasks" text with the current
                                    // count, e.g. "Tasks (3)".
                                    Orientation = StackOrientation.Horizontal,
                                    Padding = new Thickness(8, 0, 0, 0),
                                    HeightRequest = 44,
                                    Children = {
                                        new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = AppConstants.TextWhiteColor, FontAttributes = FontAttributes.Bold, Text = String.Format("{0} ({1})", GalroVex.Resources.Helpers.TextHelper.T("Tasks"), Tasks.Count), VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand }
                                    }
                                }, 1, 0
                            },
                            {
                                new StackLayout {
                                    // The add button sits in the 30-wide column 2; its requested
                                    // width is 44.
                                    Orientation = StackOrientation.Horizontal,
                                    Padding = 0,
                                    Spacing = 0, 
                                    Children = {
                                        addButton
                                    }
                                }, 2, 0
                            },
                            { taskLayout, 0, 4, 1, 2 }
                        }
                    });
                }
                catch (Exception e)
                {
                    // Failures are written both to the Splat logger and to the debug output, and
                    // nothing is rethrown.
                    Logger.Debug(e.Message);
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
            }
        }
        /// <summary>
        /// One row of the list: the task's description, when it was completed and, where tasks
        /// can be changed, the button that completes or resets it. A long tap asks to edit or
        /// delete the task.
        /// </summary>
        EnhancedGrid GetViewModelGrid(TaskViewModel taskViewModel)
        {
            var task = taskViewModel.Task;
            // The long-tap parameter is the JobTask, not its TaskViewModel.
            var grid = new EnhancedGrid
            {
                Padding = new Thickness(8, 4),
                BackgroundColor = AppConstants.SecondaryAccentColor,
                LongTapCommand = LongTapCommand,
                LongTapCommandParameter = task,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var text = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            text.Children.Add(new Label { Text = task.Description, TextColor = AppConstants.MainColor });
            if (task.IsComplete)
                text.Children.Add(new Label { Text = String.Format("Completed {0:g}", task.CompletedOn), FontSize = 10, TextColor = AppConstants.SecondaryBorderColor });
            grid.Children.Add(text, 0, 0);
            if (canAdd)
            {
                // A completed task offers Reset and an open one offers Complete. The button goes
                // in the auto-width column 1, and both commands come from the row's TaskViewModel.
                grid.Children.Add(task.IsComplete
                    ? new Button { Text = "Reset", Command = taskViewModel.ResetCompleteTaskCommand }
                    : new Button { Text = "Complete", Command = taskViewModel.CompleteTaskCommand }, 1, 0);
            }
            return grid;
        }
        #endregion Update UI
    }
}
