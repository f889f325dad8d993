// Stand-in for Xamarin.Insights, an analytics service: it records nothing.
using System;
using System.Collections.Generic;

namespace Xamarin
{
    public static class Insights
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(string apiKey, object context, bool blockOnStartupCrashes = true)
        {
            IsInitialized = true;
        }

        /// <summary>
        /// Identify, Track and Report do nothing here; Xamarin.Insights sends them to its service.
        /// </summary>
        public static void Identify(string uid, IDictionary<string, string> table)
        {
        }

        public static void Track(string trackIdentifier, IDictionary<string, string> table = null)
        {
        }

        public static void Report(Exception exception = null)
        {
        }
    }
}
