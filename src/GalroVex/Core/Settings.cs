namespace GalroVex.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GalroVex.Models.Old;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// The app's settings, kept in a JSON file beside the database so that they survive a
    /// restart. Every change is written to the file at once.
    /// </summary>
    public static class Settings
    {
        public const string FileName = "galrovex.settings.json";

        static JObject values;

        /// <summary>
        /// The settings file, in the personal folder where MainActivity keeps galrovex.db.
        /// </summary>
        public static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FileName); }
        }

        static T Get<T>(string name, T defaultValue = default(T))
        {
            lock (FileName)
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                var token = values[name];
                return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
            }
        }

        static void Set<T>(string name, T value)
        {
            lock (FileName)
            {
                Get<object>(name);
                values[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, values.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// Forgets what was read, so the next read comes from the file again.
        /// </summary>
        public static void Reload()
        {
            lock (FileName)
                values = null;
        }

        #region Session
        public static int CurrentCompany { get { return Get<int>("CurrentCompany"); } set { Set("CurrentCompany", value); } }
        public static int UserID { get { return Get<int>("UserID"); } set { Set("UserID", value); } }
        public static string SessionID { get { return Get<string>("SessionID"); } set { Set("SessionID", value); } }
        public static string Authorization { get { return Get<string>("Authorization"); } set { Set("Authorization", value); } }
        public static UserPermission UserPermissions { get { return Get<UserPermission>("UserPermissions"); } set { Set("UserPermissions", value); } }
        #endregion

        #region Servers
        /// <summary>
        /// The address of the cloud that IGalroVexCloud calls.
        /// </summary>
        public static string BaseURL { get { return Get<string>("BaseURL"); } set { Set("BaseURL", value); } }

        /// <summary>
        /// The admin site's address, ending with a slash.
        /// </summary>
        public static string SingleSignOnURL { get { return Get<string>("SingleSignOnURL"); } set { Set("SingleSignOnURL", value); } }
        #endregion

        #region Sync and uploads
        public static DateTime? SuccessfulSync { get { return Get<DateTime?>("SuccessfulSync"); } set { Set("SuccessfulSync", value); } }

        /// <summary>
        /// The upload queue's items as JSON (TypeNameHandling.Auto).
        /// </summary>
        public static string Queue { get { return Get("Queue", "[]"); } set { Set("Queue", value); } }

        /// <summary>
        /// Time entries waiting for their position before they are queued, as JSON.
        /// </summary>
        public static string TimeEntryHoldingPond { get { return Get("TimeEntryHoldingPond", "[]"); } set { Set("TimeEntryHoldingPond", value); } }

        /// <summary>
        /// The id of the bid being written, while there is one.
        /// </summary>
        public static string CurrentJobBid { get { return Get<string>("CurrentJobBid"); } set { Set("CurrentJobBid", value); } }
        #endregion

        #region Device
        public static Size ScreenSize { get { return Get<Size>("ScreenSize"); } set { Set("ScreenSize", value); } }
        #endregion
    }
}
