/*
 * Converts text-blob values to JSON text and back with Newtonsoft.Json. The async methods run the
 * matching sync method in a new task.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace SQLiteNetExtensions.Extensions.TextBlob.Serializers {
    public class JsonBlobSerializer : ITextBlobSerializer {
        public JsonBlobSerializer() {
        }

        public Task<string> SerializeAsync(object element) {
            // StartNew uses TaskScheduler.Current, which is the thread pool unless this is called
            // from inside a task that runs on another scheduler.
            return Task.Factory.StartNew<string>(() => Serialize(element));
        }

        public Task<object> DeserializeAsync(string text, Type type) {
            return Task.Factory.StartNew<object>(() => Deserialize(text, type));
        }

        public string Serialize(object element) {

            return JsonConvert.SerializeObject(element);

        }

        public object Deserialize(string text, Type type) {

            // Throws when text is null; TextBlobOperations checks for null text before it calls
            // here.
            return JsonConvert.DeserializeObject(text, type);

        }
    }

}
