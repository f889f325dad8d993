/*
 * Collects a new JobBid; the submit command gives it an id from the current company and user
 * settings, sends it through the bid service, leaves the page and then broadcasts "BidSaved".
 */
using System;
using Autofac;
using GalroVex.Models.Old;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;
using GalroVex.Database;
using GalroVex.Core;

namespace GalroVex.ViewModels
{
    public class JobBidViewModel : ViewModel
    {
        public JobBidViewModel(INavigation nav, IJobBidService jobBidService) : base (nav)
        {
            JobBid = new JobBid ();
            JobBidService = jobBidService;
        }

        public JobBid JobBid { get; set; }
        public IJobBidService JobBidService { get; set; }


		Command submitBidCommand;

		public Command SubmitBidCommand
		{
			// Created on first read and then reused.
			get { return submitBidCommand ?? (submitBidCommand = new Command(SubmitBid)); }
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

        async void SubmitBid()
		{
            // The id is assigned only at submit time.
            JobBid.Id = GUID.Job(Settings.CurrentCompany, Settings.UserID);

            // If this call throws, the page stays open and no message is sent.
            await JobBidService.SubmitBid(JobBid);

            await Navigation.PopAsync ();

            // Sent only after the pop completes, so the previous page is back on top when
            // subscribers react.
            MessagingCenter.Send<JobBidViewModel>(this, "BidSaved");
        }


        /// <summary>
        /// Callers pass only navigation; Autofac supplies the bid service.
        /// </summary>
        public delegate JobBidViewModel Factory(INavigation nav);

    }
}
