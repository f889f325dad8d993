/*
 * Holds the job being signed and the captured signature image stream. While the page is visible it
 * listens for an UpdateSignature message from AddSignatureResponseService that carries an
 * Attachment. OnEnter subscribes and OnLeave unsubscribes, so the handler runs only between the
 * two calls. On each message the attachment becomes the job's signature and is saved locally under
 * the current company.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PCLStorage;
using Splat;
using GalroVex.Core;
using GalroVex.Models.Old;
using GalroVex.Models.Server;
using GalroVex.Mvvm;
using GalroVex.Services;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;
using Stream = System.IO.Stream;

namespace GalroVex.ViewModels
{
    public partial class SignItViewModel : ViewModel
    {
        private Job job;
        private Command saveSignatureCommand;

        public delegate SignItViewModel Factory(INavigation nav, Job job);

        public SignItViewModel(INavigation nav, IJobService jobService, IFileSystem fileSystem, IBitmapLoader bitmapLoader, Job job) : base(nav)
        {
            JobService = jobService;
            FileSystem = fileSystem;
            BitmapLoader = bitmapLoader;
            Job = job;
        }

        public Job Job
        {
            get { return job; }
            set
            {
                job = value;
                OnPropertyChanged("Job");
            }
        }

        private IJobService JobService { get; set; }
        private IFileSystem FileSystem { get; set; }
        private IBitmapLoader BitmapLoader { get; set; }

		public Stream Image { get; set; }

		public override void OnEnter ()
		{
			MessagingCenter.Subscribe<AddSignatureResponseService, Attachment> (this, "UpdateSignature", async (sender, attachment) => 
			{
				// Any exception from the assignment, the conversion or the awaited local save is
				// caught and discarded, so the message handler never throws.
				try{
					Job.Signature = attachment;
					var dto = AttachmentDto.FromAttachment (Job.Signature);
					await dto.SaveLocallyAsync (Settings.CurrentCompany);
				}catch{ }
			});
		}
		public override void OnLeave ()
		{
			MessagingCenter.Unsubscribe<AddSignatureResponseService, Attachment> (this, "UpdateSignature");
		}

        public Command SaveSignatureCommand
        {
            // Created on first read to wrap SaveSignature; the page checks CanExecute and sets
            // Image before executing it.
            get { return saveSignatureCommand ?? (saveSignatureCommand = new Command(SaveSignature)); }
            set
            {
                if(saveSignatureCommand == value) return;
                saveSignatureCommand = value;
                OnPropertyChanged("SaveSignatureCommand");
            }
        }
    }
}
