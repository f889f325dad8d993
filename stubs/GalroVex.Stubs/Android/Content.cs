// Stand-in for Android's context, intents, URIs and files (the phone host): the cache folder is a
// temporary folder, and an activity started for an intent is written to the console, since this
// phone has no other apps (such as a PDF viewer) to hand it to.
using System;

namespace Android.Content
{
    public class Context
    {
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>
        /// The app's cache folder on external storage: galrovex-cache in the temporary folder.
        /// </summary>
        public Java.IO.File ExternalCacheDir
        {
            get
            {
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galrovex-cache");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        /// <summary>
        /// Writes the intent to the console as "[intent] action data type".
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine("[intent] " + intent);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public override string ToString()
        {
            return Action + " " + Data + " " + Type;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; private set; }
    }
}
