/*
 * Time entry record keyed by the inherited string Id, holding a first start, an optional current
 * start and hour totals.
 */
using System;
using GalroVex.Models.Old;
using SQLiteNetExtensions.Attributes;

namespace GalroVex.Database
{
	public class TimeEntry : BaseGUIDModel
    {
		public TimeEntry()
		{
		}

        public DateTime FirstStart { get; set; }

        public DateTime? Start { get; set; }

        public double TotalHours { get; set; }

        public double ManHours { get; set; }
	}
}
