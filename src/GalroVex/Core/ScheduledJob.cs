namespace GalroVex.Core
{
    using System;

    public class ScheduledJob
    {
        public ScheduledJob()
        {
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime? Appointment { get; set; }
        public int? Duration { get; set; }
        public DateTime? Completed { get; set; }
        public string Phone { get; set; }
        public string LocationName { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }

        /// <summary>
        /// Empty when Appointment or Duration is null. Both ends are converted to local time, so
        /// 14:00 UTC with Duration 90 at UTC+1 shows "3:00 PM - 4:30 PM".
        /// </summary>
        public string StartToEndDisplay { get { return !Appointment.HasValue || !Duration.HasValue ? string.Empty : string.Format("{0} - {1}", Appointment.Value.ToLocalTime().ToString("h:mm tt"), Appointment.Value.ToLocalTime().AddMinutes(Duration.Value).ToString("h:mm tt")); } }
        /// <summary>
        /// Empty parts still leave their separators, so a missing Street2 gives a double space.
        /// </summary>
        public string Full { get { return string.Format("{0} {1} {2}, {3} {4}", Street1, Street2, City, State, Zip); } }
    }
}
