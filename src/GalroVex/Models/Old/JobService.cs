using SQLiteNetExtensions.Attributes;

namespace GalroVex.Models.Old
{
	/// <summary>
	/// Older record linking one company service to one job, with the price, quantity and completing
	/// user for that job.
	/// </summary>
	public class JobService : BaseGUIDModel
	{
		public JobService ()
		{
		}

		/// <summary>
		/// Copies the scalar fields and builds a new nested CompanyService. Service must not be
		/// null here, because the CompanyService copy constructor reads its fields.
		/// </summary>
		public JobService (JobService oldService) : base (oldService)
		{
		    ActualPrice = oldService.ActualPrice;
            Quantity = oldService.Quantity;

            ServiceId = oldService.ServiceId;
            CompanyServiceId = oldService.CompanyServiceId;
            JobId = oldService.JobId;
            CompletedBy = oldService.CompletedBy;

		    // Copies the related service into a new instance, so the copy never shares the
		    // original's Service object.
		    Service = new CompanyService(oldService.Service);
		}

		/// <summary>
		/// Gets or sets the actual price.
		/// </summary>
		/// <value>The actual price.</value>
		public double ActualPrice { get; set; }

		public int Quantity { get; set; }

        [ForeignKey(typeof(CompanyService))]
        public string ServiceId { get; set; }
        [ForeignKey(typeof(Job))]
        public string JobId { get; set; }
		/// <summary>
		/// Gets or sets the User ID of the person who completed the job.
		/// </summary>
		/// <value>The completed by.</value>
		public int? CompletedBy { get; set; }

		/// <summary>
		/// Gets or sets the job Service.
		/// </summary>
		/// <value>The service.</value>
		[OneToOne(null, null, OnDeleteAction.None)]
		public CompanyService Service { get; set; }

        public string CompanyServiceId { get; set; }

        public int? AssignedUserId { get; set; }

        /// <summary>
        /// When the service was done, as the completion of its task.
        /// </summary>
        public System.DateTime? StartDateTime { get; set; }
        public System.DateTime? StopDateTime { get; set; }
	}
}
