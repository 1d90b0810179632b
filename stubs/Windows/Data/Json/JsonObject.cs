// Stand-in for the Windows Runtime's Windows.Data.Json.JsonObject (called members only); hands on
// to Newtonsoft.Json. A missing name throws, as the Windows Runtime does.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public sealed class JsonObject : IJsonValue
    {
        private readonly JObject _object;

        internal JsonObject(JObject obj)
        {
            _object = obj;
        }

        public static JsonObject Parse(string input)
        {
            return new JsonObject(JObject.Parse(input));
        }

        public JsonObject GetObject()
        {
            return this;
        }

        public string GetNamedString(string name)
        {
            // A number or boolean is cast to text here, where the Windows Runtime throws on any
            // value that is not a string.
            return (string)Named(name);
        }

        public string GetNamedString(string name, string defaultValue)
        {
            return _object[name] == null ? defaultValue : (string)_object[name];
        }

        public bool GetNamedBoolean(string name)
        {
            return (bool)Named(name);
        }

        public JsonArray GetNamedArray(string name, JsonArray defaultValue)
        {
            return _object[name] == null ? defaultValue : new JsonArray((JArray)_object[name]);
        }

        private JToken Named(string name)
        {
            return _object[name] ?? throw new KeyNotFoundException(name);
        }
    }
}
