/*
 * Adds the job to the base user time view model. Its Factory delegate leaves the company and time
 * punch services to whatever creates it.
 */
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
	public class WorkerTimeClockViewModel : UserTimeViewModel
	{
		public WorkerTimeClockViewModel(INavigation nav, ICompanyService companyService, ITimePunchService timePunchService, Job job)
			: base(nav, companyService, timePunchService)
		{
			Job = job;
		}

		public delegate WorkerTimeClockViewModel Factory(INavigation nav, Job job);
	}
}
