using System.Collections.Generic;

namespace GalroVex.Resources.Helpers
{
    /// <summary>
    /// The app's texts by key; an unknown key is shown as it is.
    /// </summary>
    public static class TextHelper
    {
        static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "Tasks", "Tasks" },
            { "AddTask", "Add a task" },
            { "NoTasksAddOne", "No tasks yet, add one" },
        };

        public static string T(string key)
        {
            string text;
            return Texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
