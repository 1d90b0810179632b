// Stand-in for the Windows Runtime's Windows.Data.Json.JsonArray (called members only); hands on
// to Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public sealed class JsonArray : IEnumerable<IJsonValue>
    {
        private readonly JArray _array;

        public JsonArray()
            : this(new JArray())
        {
        }

        internal JsonArray(JArray array)
        {
            _array = array;
        }

        public IEnumerator<IJsonValue> GetEnumerator()
        {
            // A non-object element throws here; Windows yields it and throws only at GetObject.
            return _array.Select(token => (IJsonValue)new JsonObject((JObject)token)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
