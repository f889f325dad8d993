/*
 * Keeps an object property stored in a string column. Reading deserializes the text property named
 * by TextBlobAttribute into the relationship property, and updating serializes that property back
 * into the text property. One static serializer is shared by every caller and is created lazily as
 * a JsonBlobSerializer unless SetTextSerializer has set one.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions.TextBlob.Serializers;

namespace SQLiteNetExtensions.Extensions.TextBlob {
    public static class TextBlobOperations {

        /// <summary>
        /// Shared by the whole process; setting it to null makes the next GetTextSerializer call
        /// create a JSON serializer again.
        /// </summary>
        private static ITextBlobSerializer _serializer = null;

        public static void SetTextSerializer(ITextBlobSerializer serializer) {
            _serializer = serializer;
        }

        public static ITextBlobSerializer GetTextSerializer() {
            return _serializer ?? (_serializer = new JsonBlobSerializer());
        }

        /// <summary>
        /// Looks the text property up on typeof(T), the compile-time type, not on the element's
        /// runtime type.
        /// </summary>
        public static async Task GetTextBlobChildAsync<T>(T element, PropertyInfo relationshipProperty) {
            Type type = typeof(T);
            Type propertyType = relationshipProperty.PropertyType;

            TextBlobAttribute textBlobAttribute = relationshipProperty.GetAttribute<TextBlobAttribute>();
            PropertyInfo textProperty = type.GetRuntimeProperty(textBlobAttribute.TextProperty);
            string text = (string) textProperty.GetValue(element);
            // A null column leaves the property null. Otherwise the text is deserialized into the
            // property's declared type, so "[1,2]" becomes a List<int> when the property is a
            // List<int>.
            object obj = (text != null) ? await GetTextSerializer().DeserializeAsync(text, propertyType) : null;
            relationshipProperty.SetValue(element, obj);

        }

        /// <summary>
        /// Uses the runtime type; the text property may be declared on it or inherited, as on
        /// reading.
        /// </summary>
        public static async Task UpdateTextBlobPropertyAsync<T>(T element, PropertyInfo relationshipProperty) {
            Type objType = element.GetType();
            Type propertyType = relationshipProperty.PropertyType;

            TextBlobAttribute textBlobAttribute = relationshipProperty.GetAttribute<TextBlobAttribute>();
            PropertyInfo textProperty = objType.GetRuntimeProperty(textBlobAttribute.TextProperty);

            object obj = relationshipProperty.GetValue(element);

            // A null property value writes null text, which clears the column the next time the
            // row is saved.
            string text = (obj != null) ? await GetTextSerializer().SerializeAsync(obj) : null;

            textProperty.SetValue(element, text);

        }
    }
}
