/*
 * Builds a task-editing page from XAML and binds it to the view model it is given. The service
 * picker gets a placeholder first item, then the view model's services, and then the view model
 * chooses the selected index. The picker takes focus when the page appears, but only for a new
 * task.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalroVex.ViewModels;
using GalroVex.Controls;
using GalroVex.Models.Old;

namespace GalroVex
{
	public class TaskEditorPage : ContentPage
	{
		Picker ServicePicker;
		EntryEnterAsDone DescriptionEntry;
		EntryWithDoneToolbar PerUnitEntry;
		EntryWithDoneToolbar QuantityEntry;
		EntryWithDoneToolbar TotalEntry;
		Button SaveButton;
		Button CancelButton;

		TaskEditorViewModel ViewModel { get; set; }

		public TaskEditorPage (TaskEditorViewModel vm)
		{
			// This call must come first, because it assigns the control fields used below and they
			// stay null until then.
			InitializeComponent ();

			BindingContext = ViewModel = vm;
			Title = "Edit Task";

			// The placeholder takes index 0, so each service sits one position after its place in
			// ViewModel.Services.
			ServicePicker.Items.Add ("Service");
			foreach (var item in ViewModel.Services)
				ServicePicker.Items.Add (item);

			ServicePicker.SelectedIndex = ViewModel.ServicePickerSelectedIndex;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			if (ViewModel.IsNew)
				ServicePicker.Focus ();
		}

		void InitializeComponent ()
		{
			// FindByName can only find controls once the XAML is loaded, so the lookups below
			// depend on this call.
			this.LoadFromXaml (typeof(TaskEditorPage));
			ServicePicker = this.FindByName<Picker> ("ServicePicker");
			DescriptionEntry = this.FindByName<EntryEnterAsDone> ("DescriptionEntry");
			PerUnitEntry = this.FindByName<EntryWithDoneToolbar> ("PerUnitEntry");
			QuantityEntry = this.FindByName<EntryWithDoneToolbar> ("QuantityEntry");
			TotalEntry = this.FindByName<EntryWithDoneToolbar> ("TotalEntry");
			SaveButton = this.FindByName<Button> ("SaveButton");
			CancelButton = this.FindByName<Button> ("CancelButton");
		}
	}
}
