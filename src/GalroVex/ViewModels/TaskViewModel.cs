/*
 * Exposes one job task to a page, with flags for whether its notes hold photos or text and three
 * commands that ask for delete, complete and reset-complete. Each command only publishes a
 * MessagingCenter message carrying the task, and subscribers handle confirmation and the work. All
 * three share one can-execute rule: they are disabled while IsRunning is true. UpdateCommands is
 * how that flag changes and how bound controls are refreshed.
 */
using System;
using System.Linq;
using GalroVex.Mvvm;
using System.Threading.Tasks;
using Autofac;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;



namespace GalroVex.ViewModels
{
    public class TaskViewModel : ViewModel
    {
        public TaskViewModel(INavigation nav, ITaskService taskService, Job job, JobTask task) : base(nav)
        {
            TaskService = taskService;
            Job = job;
            Task = task;           
        }

        public ITaskService TaskService { get; set; }

        JobTask task;
        public JobTask Task
        {
            get { return task; }
            set
            {
                task = value;
                OnPropertyChanged("Task");
            }
        }
        Job job;
        public Job Job
        {
            get { return job; }
            set
            {
                job = value;
                OnPropertyChanged("Job");
            }
        }
        /// <summary>
        /// Computed on every read and never raises a change notification. Returns false when Notes
        /// is null; otherwise returns true if any note has an ImageId. Task itself must already be
        /// set.
        /// </summary>
        public bool HasPhotos
        {
            get
            {
                if (this.Task.Notes == null) return false;
                return (this.Task.Notes.Any(n => n.ImageId != null));
            }
        }
        /// <summary>
        /// A note counts only if its Text is neither null nor empty, so a note that holds only a
        /// photo does not make this true.
        /// </summary>
        public bool HasNotes
        {
            get
            {
                if (this.Task.Notes == null) return false;
                return (this.Task.Notes.Any(n => !String.IsNullOrEmpty(n.Text)));
            }
        }
     

        bool IsRunning { get; set; }
        /// <summary>
        /// For example, UpdateCommands(true) makes every predicate return false, and
        /// ChangeCanExecute lets bound buttons disable themselves. Calling the getters here also
        /// builds any command not yet created.
        /// </summary>
        public void UpdateCommands(bool isRunning)
        {
            this.IsRunning = isRunning;
            DeleteTaskCommand.ChangeCanExecute();
            CompleteTaskCommand.ChangeCanExecute();
            ResetCompleteTaskCommand.ChangeCanExecute();
        }

        Command deleteTaskCommand;
        public Command DeleteTaskCommand
        {
            // Created lazily on first read, with a predicate that reads IsRunning at each check
            // rather than at creation.
            get { return deleteTaskCommand ?? (deleteTaskCommand = new Command(DeleteTask, () => IsRunning == false)); }
            set
            {
                // Skips the notification when the same instance is assigned again. A replacement
                // command uses whatever can-execute rule it was built with.
                if (deleteTaskCommand == value)
                {
                    return;
                }
                deleteTaskCommand = value;
                OnPropertyChanged("DeleteTaskCommand");
            }
        }
        async void DeleteTask()
        {
            MessagingCenter.Send<TaskViewModel, JobTask>(this, "AskDeleteTask", task);
        }

        Command completeTaskCommand;
        public Command CompleteTaskCommand
        {
            get { return completeTaskCommand ?? (completeTaskCommand = new Command(CompleteTask, () => IsRunning == false)); }
            set
            {
                if (completeTaskCommand == value)
                {
                    return;
                }
                completeTaskCommand = value;
                OnPropertyChanged("CompleteTaskCommand");
            }
        }
        void CompleteTask()
        {
            MessagingCenter.Send<TaskViewModel, JobTask>(this, "AskCompleteTask", task);
        }

        Command resetCompleteTaskCommand;
        public Command ResetCompleteTaskCommand
        {
            get { return resetCompleteTaskCommand ?? (resetCompleteTaskCommand = new Command(ResetCompleteTask, () => IsRunning == false)); }
            set
            {
                if (resetCompleteTaskCommand == value)
                {
                    return;
                }
                resetCompleteTaskCommand = value;
                OnPropertyChanged("ResetCompleteTaskCommand");
            }
        }
        void ResetCompleteTask()
        {
            MessagingCenter.Send<TaskViewModel, JobTask>(this, "AskResetCompleteTask", task);
        }

        /// <summary>
        /// The delegate's parameters match the constructor's parameters in the same order.
        /// </summary>
        public delegate TaskViewModel Factory(INavigation nav, ITaskService taskService, Job job, JobTask task);
	}
}
