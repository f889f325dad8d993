/*
 * Shows a clock-in list and acts on taps. Tapping the current user while their status is "CIN"
 * clocks them out of everything. If a job is recorded as clocked, it first offers to pause that
 * job, which marks it inactive, saves it and stops its time. Cancelling skips the clock-out.
 * Tapping any other user passes them to the view model to clock.
 */
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using GalroVex.ViewModels;
using SQLiteNetExtensions.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalroVex
{
    public partial class ClockItPage : ContentPage
    {
        GalroVex.ViewModels.ClockItViewModel ViewModel { get; set; }
        public ClockItPage(GalroVex.ViewModels.ClockItViewModel vm)
        {
            this.InitializeComponent();
            this.BindingContext = ViewModel = vm;

            
        }
		protected override async void OnAppearing()

        {
            base.OnAppearing();
            await ViewModel.InitAsync();
            // The handler is attached after InitAsync and detached in OnDisappearing, so each
            // appearance has one subscription; otherwise repeated visits would fire it several
            // times per tap.
            listView.ItemSelected += ItemSelected;

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
           
            ViewModel.Users.Dispose();
            listView.ItemSelected -= ItemSelected;

        }
        async void ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Setting SelectedItem to null at the end raises this event again with no item, and
            // this guard ignores that second call.
            if (args.SelectedItem == null) {
                return;
            }

            var user = (TimeClockUser)args.SelectedItem;
            if (user.ClockStatus == "CIN" && user.Id == Core.Settings.UserID)
            {
               
                // This stays true when no job is clocked, so the clock-out runs without a prompt.
                var result = true;
                var tpService = Core.IoC.Resolve<ITimePunchService>();
                var jobService = Core.IoC.Resolve<IJobService>();
                    if (!string.IsNullOrEmpty(user.ClockedJob))
                    {
                        result = await DisplayAlert("Pause Job?", "You are attempting to clockout with a job in progress", "Pause Job", "Cancel");
                        if (result){
                          

                           

                            var item = await DatabaseConnection.Instance.GetAsync<Job>(user.ClockedJob);
                            await DatabaseConnection.Instance.GetChildrenAsync(item);

                            item.IsActive = false;

                            await DatabaseConnection.Instance.UpdateAsync(item);

                            await jobService.StopJobTime(item.Id);
                        }
                    }
                    if (result){
                        await ViewModel.ClockAllOut(user);
                }
            }
            else {
                await ViewModel.ClockUser(user);
            }
            // Clearing the selection lets the same user be tapped again.
            listView.SelectedItem = null;
        }
    }
}
