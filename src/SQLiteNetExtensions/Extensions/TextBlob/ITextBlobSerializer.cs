/*
 * Contract for turning an object into text and back, given the target type, in synchronous and
 * Task-returning forms.
 */
using System;
using System.Threading.Tasks;

namespace SQLiteNetExtensions.Extensions.TextBlob
{
    public interface ITextBlobSerializer
    {
        string Serialize(object element);
        object Deserialize(string text, Type type);
        Task<string> SerializeAsync(object element);
        Task<object> DeserializeAsync(string text, Type type);
    }
}
