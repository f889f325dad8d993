/*
 * Shows time-clock workers to a view. When the network is connected, InitAsync fetches workers
 * from the cloud and saves them, then reads the stored list. The clock actions go through the
 * punch service and then read the list again. The nested collection wraps that list and, once a
 * second, raises Replace events for clocked-in workers so that elapsed times redraw. Presenters
 * add display values computed from clock status and time in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Xamarin.Forms;
using Acr.XamForms.Mobile.Net;
using GalroVex.Cloud;
using GalroVex.CloudDbMap;
using GalroVex.Core;
using GalroVex.Models.Old;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;

namespace GalroVex.ViewModels
{
    public class ClockItViewModel : ViewModel
    {
        private INetworkService _networkService;
        private readonly ITimePunchService _timePunchService;
        private readonly IJobService _jobService;
        public ClockItViewModel(INavigation nav, INetworkService networkService, ITimePunchService timePunchService, IJobService jobService) : base(nav)
        {
            _networkService = networkService;
            _timePunchService = timePunchService;
            _jobService = jobService;

            Users = new TimeClockUserCollection();
        }

        public TimeClockUserCollection Users { get; private set; }
        
        public async Task InitAsync()
        {

            // The Map calls in this class rely on this map, so InitAsync must run before ClockUser
            // or ClockAllOut.
            Mapper.CreateMap<TimeClockUser, TimeClockUserPresenter>();

            if (_networkService.IsConnected)
            {
                //go get data then save to db
                var cloud = IoC.Resolve<IGalroVexCloud>();
                var cloudResponse = await cloud.GetTimeClockUsers(Settings.UserID, 0);
                // The cloud data is saved locally first, so the read below comes from the same
                // store whether online or offline.
                await SaveFromCloud.TimeClockUsers(cloudResponse);
            }

            //getit from database
            var response = await _timePunchService.GetListOfUsers();
            Users.Clocks = Mapper.Map<List<TimeClockUser>, List<TimeClockUserPresenter>>(response);
            // The whole list is raised as a Replace event, so bound views redraw every row.
            Users.Reset();
        }

        public async Task ClockUser(TimeClockUser user)
        {
            //if clocked in clock user out, else do opposite
            //also, if clocked in, clock them into current job if we can
            if (user.ClockStatus == "CIN")
            {
                // Id must have a value, because Nullable.Value throws InvalidOperationException
                // when it does not.
                await _timePunchService.ClockOutUser(user.Id.Value);
            }
            else
            {
                await _timePunchService.ClockInUser(user.Id.Value);
                var current = await _jobService.GetCurrentJob();
                // A worker who has just clocked in starts work only when a current job exists and
                // is active; otherwise they stay clocked in with no job.
                if (current != null && current.IsActive)
                {
                    await _timePunchService.BeginWorkOn(user.Id.Value, current.Id);
                }
            }

            //get the list again
            var response = await _timePunchService.GetListOfUsers();
            Users.Clocks = Mapper.Map<List<TimeClockUser>, List<TimeClockUserPresenter>>(response);
            // This passes the caller's object, not a row from the list just read; if that object
            // is not a presenter, the cast yields null.
            Users.RefreshClock(user as TimeClockUserPresenter);

            // This is raised as well as the collection event, so bindings to the Users property
            // itself refresh too.
            OnPropertyChanged("Users");
        }

        /// <summary>
        /// The user argument is not read; every worker whose status is "CIN" is clocked out, one
        /// awaited call at a time, then the list is read again.
        /// </summary>
        public async Task ClockAllOut(TimeClockUser user)
        {
            var response = await _timePunchService.GetListOfUsers();
            foreach (var item in response)
            {
                // The check uses the freshly read models, not the presenters held in Users.
                if (item.ClockStatus == "CIN")
                    await _timePunchService.ClockOutUser(item.Id.Value);
            }

            //get the list again
            response = await _timePunchService.GetListOfUsers();
            Users.Clocks = Mapper.Map<List<TimeClockUser>, List<TimeClockUserPresenter>>(response);
            Users.Reset();
        }

        
        /// <summary>
        /// Enumerable view over Clocks that raises Replace events so bound views redraw elapsed
        /// times. Clocks is empty until it is first assigned.
        /// </summary>
        public class TimeClockUserCollection : IEnumerable<TimeClockUserPresenter>, INotifyCollectionChanged, IDisposable
        {
            private Timer _timer;
            /// <summary>
            /// Marked volatile because ToggleTimer writes it while the timer reads it on a
            /// thread-pool thread.
            /// </summary>
            private volatile bool _timerPaused;
            public TimeClockUserCollection()
            {
                // The first tick comes after 1000 ms and then one every 1000 ms; ticks are queued
                // without waiting, so two can run at once.
                _timer = new Timer(UpdateClocks, null, 1000, 1000);
            }


            public List<TimeClockUserPresenter> Clocks { get; set; } = new List<TimeClockUserPresenter>();


            public void UpdateClocks(object obj)
            {
                if (_timerPaused)
                    return;

                // Only rows with a time in are raised. For example, with five workers of whom two
                // have TimeIn set, the event carries those two as both new and old items.
                var clockedIn = Clocks.Where(x => x.TimeIn != null).ToList();

                // The change is raised on the UI thread, where bound views may redraw.
                if (CollectionChanged != null && clockedIn.Count > 0)
                {
                    // The handler is read again on the UI thread, because it may have been removed
                    // between the check and the dispatch.
                    Device.BeginInvokeOnMainThread(() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        clockedIn, clockedIn)));
                }
            }

            public void RefreshClock(TimeClockUserPresenter user)
            {
                if (CollectionChanged != null)
                {
                    // Unlike UpdateClocks, this raises the event right away on the caller's
                    // thread.
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        user, user));
                }
            }

            public void ToggleTimer()
            {
                // While paused, ticks still fire but return at once; the timer keeps running.
                _timerPaused = !_timerPaused;
            }

            public void Reset()
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        Clocks, Clocks));
                }
            }


            #region INotifyCollectionChanged implementation

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            #endregion



            #region IEnumerable implementation

            public IEnumerator<TimeClockUserPresenter> GetEnumerator()
            {
                // This enumerates whichever list Clocks refers to when the call is made.
                return Clocks.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Clocks.GetEnumerator();
            }

            public void Dispose()
            {
                _timer.Cancel();
                _timer.Dispose();
                _timer = null;
            }

            #endregion
        }

        public class TimeClockUserPresenter : TimeClockUser
        {
            public TimeClockUserPresenter() : base()
            { }


            public string Name
            {
                get
                {
                    return string.Format("{0} {1}", FirstName, LastName);
                }
            }

            public string TimeClock
            {
                get
                {
                    if (TimeIn != null)
                    {
                        var tSpan = DateTime.UtcNow - TimeIn.Value;
                        // The hh format shows only the hours part of the TimeSpan. For example, 1
                        // day 2 hours 5 minutes shows as "02:05:00", and 1 hour 15 minutes 30
                        // seconds shows as "01:15:30".
                        return tSpan.ToString(@"hh\:mm\:ss");
                    }
                    return string.Empty;
                }
            }

            /// <summary>
            /// Both images are loaded once and shared by every presenter.
            /// </summary>
            private static ImageSource inImage = ImageSource.FromFile("in");
            private static ImageSource outImage = ImageSource.FromFile("out");
            public ImageSource ClockedImage
            {
                get
                {
                    // Any status other than "CIN", null included, shows the out image, as
                    // ClockedText shows "OUT".
                    return ClockStatus == "CIN" ? inImage : outImage;
                }
            }

            public string ClockedText
            {
                get
                {
                    return ClockStatus == "CIN" ? "IN" : "OUT";
                }
            }
        }

        public delegate ClockItViewModel Factory(INavigation nav);
    }
}
