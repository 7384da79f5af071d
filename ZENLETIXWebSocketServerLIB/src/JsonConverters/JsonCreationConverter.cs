using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZENLETIX.WebSocketServerLIB.JsonConverters
{
    /// <summary>
    /// Builds the concrete type chosen by Create from the JSON, then fills in its properties. It is
    /// used only to read JSON.
    /// </summary>
    public abstract class JsonCreationConverter<T> : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Create an instance of objectType, based properties in the JSON object
        /// </summary>
        /// <param name="objectType">type of object expected</param>
        /// <param name="jObject">
        /// contents of JSON object that will be deserialized
        /// </param>
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Returning false makes Json.NET serialize normally, so WriteJson is never called.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader,
                                        Type objectType,
                                         object existingValue,
                                         Newtonsoft.Json.JsonSerializer serializer)
        {
            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create only looks at the parsed object to pick the type; Populate sets the values
            // afterwards.
            T target = Create(objectType, jObject);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
