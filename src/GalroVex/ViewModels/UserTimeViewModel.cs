/*
 * Tracks a work-time clock for a job and exposes it to bindings. Start records a start time and
 * sets a one-second device timer that keeps writing EndTime, which makes TimeWorked report a new
 * value. Stop clears both times and lets the timer end at its next tick. A non-default StartTime
 * is what marks the clock as working, and ClockInOutCommand switches between Start and Stop.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;

using GalroVex.Models.Old;
using GalroVex.Mvvm;

using INavigation = Xamarin.Forms.INavigation;
using GalroVex.Services.Interfaces;

namespace GalroVex.ViewModels
{
	public abstract class UserTimeViewModel : ViewModel
	{
		Job job;
		public Job Job {
			get { return job;}
			set 
			{ 
				job = value; 
				OnPropertyChanged ("Job");
			}
		}
		protected ITimePunchService TimePunchService { get; set; }
		protected ICompanyService CompanyService { get; set; }

		protected UserTimeViewModel (INavigation nav, ICompanyService companyService, ITimePunchService timePunchService) 
			: base (nav) 
		{
			CompanyService = companyService;
			TimePunchService = timePunchService;
		}

		DateTime startTime;
		public DateTime StartTime {
			get { return startTime;}
			set 
			{ 
				startTime = value; 
				// Any non-default start time counts as working, and resetting it to default in
				// Stop clears IsWorking.
				IsWorking = startTime != default(DateTime);
				OnPropertyChanged ("ClockTextShort");
				OnPropertyChanged ("TextLabelPadding");
			}
		}

		DateTime endTime;
		public DateTime EndTime {
			get { return endTime;}
			set 
			{ 
				endTime = value; 
				OnPropertyChanged ("TimeWorked");
			}
		}

		bool isWorking;
		public bool IsWorking {
			get { return isWorking;}
			set 
			{ 
				isWorking = value; 
				OnPropertyChanged ("IsWorking");
			}
		}

		/// <summary>
		/// Worked out on each read: zero before a start, time elapsed up to now while EndTime is
		/// unset, and otherwise EndTime minus StartTime. For example, a start at 9:00 and an end at
		/// 9:45 give 45 minutes.
		/// </summary>
		public TimeSpan TimeWorked 
		{
			get
			{
				if (StartTime == default(DateTime))
					return TimeSpan.Zero;

				if (EndTime == default(DateTime))
					return DateTime.Now - StartTime;

				return EndTime - StartTime;
			}
		}

		public Thickness TextLabelPadding
		{
			get
			{
				if (StartTime == default(DateTime))
					return new Thickness (56, 20, 0, 0);

				return new Thickness (40, 20, 0, 0);
			}
		}

		bool running;
		public void Start ()
		{
			// This guard stops a second timer from being set while one is already running.
			if (running)
				return;

			running = true;

			// A start time that is already set is kept, so elapsed time is still measured from it.
			if (StartTime == default(DateTime))
				StartTime = DateTime.Now;

			// The timer keeps running while the callback returns true, so once Stop clears
			// running, the next tick returns false and the timer ends.
			Device.StartTimer (TimeSpan.FromMilliseconds (1000), () => 
			{
				EndTime = DateTime.Now;
				return running;
			});
		}

		public void Stop ()
		{
			if (!running)
				return;

			EndTime = DateTime.Now;

			// Both times go back to default, so TimeWorked reads zero and the next clock-in starts
			// from the current time.
			StartTime = default(DateTime);
			EndTime = default(DateTime);
			running = false;
		}

		public virtual async Task Setup()
		{
			await SetupTimePunches();
		}

		public async Task SetupTimePunches()
		{
			await CompanyService.GetCurrentCompanyAsync();

			OnPropertyChanged ("TimeWorked");
		}

		ICommand clockInOutCommand;
		public ICommand ClockInOutCommand
		{
			// The command is created on first read and the same one is returned afterwards.
			get { return clockInOutCommand ?? (clockInOutCommand = new Command (ClockInOut)); }
			set
			{
				if (clockInOutCommand == value)
					return;	

				clockInOutCommand = value;	
				OnPropertyChanged ("ClockInOutCommand");
			}
		}

		async void ClockInOut ()
		{
			// The company lookup is started but not awaited, so the clock changes state without
			// waiting for it.
			_ = CompanyService.GetCurrentCompanyAsync ();

			// A default StartTime means the clock is stopped, so this starts it; otherwise it
			// stops it.
			if (StartTime == default(DateTime))
				Start ();
			else
				Stop ();
		}
	}
}
