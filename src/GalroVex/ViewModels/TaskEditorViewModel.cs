using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Mvvm;
using GalroVex.Models.Old;
using GalroVex.Models;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;


namespace GalroVex.ViewModels
{
    public class TaskEditorViewModel : ViewModel
	{
		private int _servicePickerSelectedIndex;
		private string _perUnitText;
		private string _quantityText;
		private string _totalText;
		private Command cancelCommand;
		private Command saveCommand;

		public TaskEditorViewModel(INavigation nav, Job job, Models.Old.JobTask task, Company company, ITaskService taskService, bool isBid)
			: base(nav)
		{
			Job = job;
			Task = task;
			Company = company;
			TaskService = taskService;
			IsBid = isBid;

			Company.CompanyServices.Sort((sv1, sv2) => 
				sv1.Name.CompareTo(sv2.Name));

			// The picker index is computed once the services are sorted, as the picker lists them.
			SetPickerSelectedIndex();
			UpdateTextFields();

			// Picker row 0 means no service, so row n maps to CompanyServices[n - 1].
			Services = (from service in Company.CompanyServices
						select service.Name).ToList();
		}

		Job Job { get; set; }
		Models.Old.JobTask Task { get; set; }
		Company Company { get; set; }
		ITaskService TaskService { get; set; }
		bool IsBid { get; set; }


		public List<string> Services { get; set; }

		public bool IsNew
		{
			get { return Task.IsNew; }
		}

		
		/// <summary>
		/// Setting this replaces the task's job service; the backing field is written directly
		/// during construction to avoid that, and the page showing the same index changes nothing.
		/// </summary>
		public int ServicePickerSelectedIndex
		{
			get { return _servicePickerSelectedIndex; }
			set
			{
				if (_servicePickerSelectedIndex == value) return;
				_servicePickerSelectedIndex = value;
				OnPropertyChanged("ServicePickerSelectedIndex");
				UpdateForSelectedIndex(value);
			}
		}

		void UpdateForSelectedIndex(int value)
		{
			OnPropertyChanged("SaveEnabled");
			OnPropertyChanged("SaveBackgroundColor");

			// With no service selected, only the enabled flags refresh; the task keeps whatever
			// service it had.
			if (value == 0)
			{
				OnPropertyChanged("PerUnitEnabled");
				OnPropertyChanged("QuantityEnabled");
				OnPropertyChanged("TotalEnabled");
				OnPropertyChanged("DescriptionEnabled");
				return; 
			}

            // A fresh JobService and CompanyService copy are built so saving writes a new listing
            // instead of changing the shared company service.
            var companyService = Company.CompanyServices[value - 1];

            var serviceId = Database.GUID.CompanyService(Core.Settings.CurrentCompany);

            // must recreate job service, because the model won't supply its ref
            // without a copy, saving would simply update the old service listing only
            var jobService = new JobService
            {
                Id = Database.GUID.JobService(Core.Settings.CurrentCompany, Core.Settings.UserID),
                ActualPrice = Company.CompanyServices[value - 1].BasePrice,
                IsDirty = true,
                JobId = Task.JobId,
                Quantity = int.TryParse(QuantityText, out int quantity) ? quantity : 1,
                ServiceId = serviceId,
                Service = new CompanyService
                {
                    Id = serviceId,
                    BasePrice = companyService.BasePrice,
                    CompanyId = companyService.CompanyId,
                    Description = companyService.Description,
                    IsDirty = true,
                    Name = companyService.Name,
                    OriginalService = false
                },
                CompanyServiceId = companyService.Id
            };

		    Task.JobService = jobService;
		    Task.JobServiceId = jobService.Id;

			// The forced refresh swaps the description for the chosen service's description,
			// overwriting any typed text.
			UpdateTextFields(true);
		}

		void SetPickerSelectedIndex()
		{
			if (Task.JobService == null)
			{
				_servicePickerSelectedIndex = 0;
				return;
			}

			var service = Task.JobService;
			// The task's service is a copy of the company's (CompanyServiceId names the original) or
			// the company's own. -1 when it is not in the company list gives index 0 (no selection).
			_servicePickerSelectedIndex = Company.CompanyServices.FindIndex(s => s.Id == service.CompanyServiceId || s.Id == service.ServiceId) + 1;
		}

		void UpdateTextFields(bool forceUpdate=false)
		{
			if (Task.JobService != null)
			{
				// Quantities below 1 show as "1", and writing that back through the setter sets
				// the stored quantity to 1. A new service's total is its unit price times the
				// quantity; otherwise the saved total is kept.
				var actualPrice = Task.JobService.ActualPrice;
				QuantityText = Task.JobService.Quantity < 1 ? "1" : Task.JobService.Quantity.ToString();
				PerUnitText = Task.JobService.Service.BasePrice.ToString("F2");
				TotalText = (forceUpdate ? Task.JobService.Service.BasePrice * Task.JobService.Quantity : actualPrice).ToString("F2");
			}

			// Only called with forceUpdate after a job service has been assigned, since it reads
			// through JobService.
			DescriptionText =  forceUpdate 
                                    ? Task.JobService.Service.Description 
                                    : Task.Description;
			OnPropertyChanged("DescriptionEnabled");
		}

				
		public string PerUnitText { 
			get { return _perUnitText; }
			set
			{
				// Edits are ignored until a service is selected, so the field is not stored
				// either. Text the field already holds (a binding echoes it back) changes nothing.
				if (Task.JobService != null && value != _perUnitText)
				{
					_perUnitText = value;
					try { Task.JobService.Service.BasePrice = Convert.ToDouble(value); }
					catch { Task.JobService.Service.BasePrice = 0; }

					// Changing the unit price recomputes the total, e.g. 12.50 × 3 = 37.50,
					// overwriting any manual total.
					Task.JobService.ActualPrice = Task.JobService.Service.BasePrice * Task.JobService.Quantity;
					TotalText = Task.JobService.ActualPrice.ToString("F2");

					OnPropertyChanged("PerUnitText");
					OnPropertyChanged("PerUnitEnabled");
				}
			}
		}
		public bool PerUnitEnabled
		{
			get { return PermissionTypes.IsEditable(Core.Settings.UserPermissions.ServiceBasePrice)
						 && ServicePickerSelectedIndex != 0; }
		}


		public string QuantityText { 
			get { return _quantityText; }
			set
			{
				if (Task.JobService != null && value != _quantityText)
				{
					_quantityText = value;
					// Text that does not parse becomes quantity 0, so the total becomes 0.
					try { Task.JobService.Quantity = Convert.ToInt32(value); } 
					catch { Task.JobService.Quantity = 0; }

					Task.JobService.ActualPrice = Task.JobService.Service.BasePrice * Task.JobService.Quantity;
					TotalText = Task.JobService.ActualPrice.ToString("F2");

					OnPropertyChanged("QuantityText");
					OnPropertyChanged("QuantityEnabled");
				}
			}
		}
		public bool QuantityEnabled
		{ 
			get { return PermissionTypes.IsEditable(Core.Settings.UserPermissions.ServiceQuantity) 
						 && ServicePickerSelectedIndex != 0; }
		}


		public string TotalText { 
			get { return _totalText; }
			set
			{
				if (Task.JobService != null)
				{
					_totalText = value;
					// A manual total is kept only until the next unit price or quantity edit
					// recomputes it.
					try { Task.JobService.ActualPrice = Convert.ToDouble(value); }
					catch { Task.JobService.ActualPrice = 0; }
					OnPropertyChanged("TotalText");
					OnPropertyChanged("TotalEnabled");
				}
			}
		}
		public bool TotalEnabled
		{ 
			get { return PermissionTypes.IsEditable(Core.Settings.UserPermissions.ServiceActualPrice)
						 && ServicePickerSelectedIndex != 0; }
		}


		public string DescriptionText { 
			get { return Task.Description; }
			set
			{
				Task.Description = value;
				OnPropertyChanged("DescriptionText");
			}
		}

		public bool DescriptionEnabled { get { return ServicePickerSelectedIndex != 0; } }

		public Command CancelCommand
		{
			get { return cancelCommand ?? (cancelCommand = new Command(Cancel)); }
			set
			{
				if(cancelCommand == value) return;
				cancelCommand = value;
				OnPropertyChanged("CancelCommand");
			}
		}
		async void Cancel()
		{
			await Navigation.PopAsync();
		}

		public bool SaveEnabled
		{
			get { return _servicePickerSelectedIndex != 0; }
		}

		public Color SaveBackgroundColor
		{
			get { return SaveEnabled ? AppConstants.HighlightColor : Color.Gray; }
		}

		public Command SaveCommand
		{
			get { return saveCommand ?? (saveCommand = new Command(Save)); }
			set
			{
				if(saveCommand == value) return;
				saveCommand = value;
				OnPropertyChanged("SaveCommand");
			}
		}
		/// <summary>
		/// Navigation is popped before the message is sent, so listeners run after this page has
		/// closed.
		/// </summary>
		async void Save()
		{
			if (Task.IsNew)
			{
				if (IsBid)
					await TaskService.CreateBidTask(Job, Task);
				else
					await TaskService.CreateTask(Job, Task);
				
				await Navigation.PopAsync();
				MessagingCenter.Send(this, "AddTask", Task);
			}
			else
			{
				if (IsBid)
					await TaskService.UpdateBidTask(Task);
				else
					await TaskService.UpdateTask(Task);

				await Navigation.PopAsync();
				MessagingCenter.Send(this, "UpdateTask", Task);
			}
		}

		// factory
		public delegate TaskEditorViewModel Factory(INavigation nav, Job job, Models.Old.JobTask task, Company company, ITaskService taskService, bool isBid);
	}
}
