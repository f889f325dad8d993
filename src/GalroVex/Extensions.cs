/*
 * Extension helpers for degree/radian conversion and great-circle geometry on map positions,
 * treating the earth as a sphere.
 */
using System;
using System.Linq;
using Xamarin.Forms.Maps;

namespace GalroVex
{
	public static class Extensions
	{
		public static double ToRadians(this double degrees)
		{
			return degrees * Math.PI / 180;
		}
		public static double ToDegrees(this double radians)
		{
			return radians / Math.PI * 180;
		}

		/// <summary>
		/// Midpoint along the great circle between the two positions, computed in radians and
		/// converted back to degrees.
		/// </summary>
		public static Position MidpointTo(this Position p1, Position p2)
		{
			var dLon = ToRadians(p2.Longitude - p1.Longitude);
			var lat1 = ToRadians(p1.Latitude);
			var lat2 = ToRadians(p2.Latitude);
			var lon1 = ToRadians(p1.Longitude);

			var Bx = Math.Cos(lat2) * Math.Cos(dLon);
			var By = Math.Cos(lat2) * Math.Sin(dLon);
			var lat3 = Math.Atan2(Math.Sin(lat1) + Math.Sin(lat2), Math.Sqrt((Math.Cos(lat1) + Bx) * (Math.Cos(lat1) + Bx) + By * By));
			var lon3 = lon1 + Math.Atan2(By, Math.Cos(lat1) + Bx);
			return new Position(ToDegrees(lat3), ToDegrees(lon3));
		}
		public static Distance DistanceTo(this Position pos1, Position pos2)
		{
			double theta = pos1.Longitude - pos2.Longitude;
			double dist = Math.Sin(ToRadians(pos1.Latitude)) * Math.Sin(ToRadians(pos2.Latitude)) + Math.Cos(ToRadians(pos1.Latitude)) * Math.Cos(ToRadians(pos2.Latitude)) * Math.Cos(ToRadians(theta));
			// Rounding can push the cosine just past ±1, where Acos would return NaN.
			dist = Math.Max(-1, Math.Min(1, dist));
			dist = Math.Acos(dist);
			dist = ToDegrees(dist);
			// Arc degrees times 60 give nautical miles, then times 1.1515 give statute miles; one
			// degree apart on the equator gives about 69.09 miles.
			dist = dist * 60 * 1.1515;
			return Distance.FromMiles(dist);
		}
	}
}
