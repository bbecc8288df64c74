// Replacement of the online game service's client library: JSON objects read from the service's
// answers and messages (GSData), and script data built for requests (GSRequestData).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameSparks.Core
{
    public class GSData
    {
        // Non-ASCII text (player names) is written as it is rather than as \u escapes.
        internal static readonly JsonSerializerOptions JsonOptions =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal readonly JsonObject Object;

        internal GSData(JsonObject obj)
        {
            Object = obj;
        }

        /// <summary>Parses a JSON object; throws JsonException when the text is not one.</summary>
        internal static GSData Parse(string json)
        {
            JsonObject obj = JsonNode.Parse(json) as JsonObject;
            if (obj == null)
            {
                throw new JsonException("expected a JSON object");
            }
            return new GSData(obj);
        }

        /// <summary>The object's JSON text.</summary>
        public string JSON => Object.ToJsonString(JsonOptions);

        public bool ContainsKey(string key)
        {
            return Object.ContainsKey(key);
        }

        /// <summary>A string value as it is; any other value as its JSON text; null when missing or null.</summary>
        public string GetString(string key)
        {
            JsonNode node = Object[key];
            if (node == null)
            {
                return null;
            }
            if (node.GetValueKind() == JsonValueKind.String)
            {
                return node.GetValue<string>();
            }
            return node.ToJsonString(JsonOptions);
        }

        /// <summary>A number as an int (a fraction is cut off); null when missing, not a number or out of range.</summary>
        public int? GetInt(string key)
        {
            JsonNode node = Object[key];
            if (node == null || node.GetValueKind() != JsonValueKind.Number)
            {
                return null;
            }
            string text = node.ToJsonString();
            int i;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                return i;
            }
            double d;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                && d > int.MinValue - 1.0 && d < int.MaxValue + 1.0)
            {
                return (int)d;
            }
            return null;
        }

        /// <summary>true or false; null when missing or not a boolean.</summary>
        public bool? GetBoolean(string key)
        {
            JsonNode node = Object[key];
            if (node == null)
            {
                return null;
            }
            switch (node.GetValueKind())
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        /// <summary>A nested object; null when missing or not an object.</summary>
        public GSData GetGSData(string key)
        {
            JsonObject obj = Object[key] as JsonObject;
            return obj == null ? null : new GSData(obj);
        }

        /// <summary>The objects of an array (other items are skipped); null when missing or not an array.</summary>
        public List<GSData> GetGSDataList(string key)
        {
            JsonArray array = Object[key] as JsonArray;
            if (array == null)
            {
                return null;
            }
            List<GSData> list = new List<GSData>();
            foreach (JsonNode item in array)
            {
                JsonObject obj = item as JsonObject;
                if (obj != null)
                {
                    list.Add(new GSData(obj));
                }
            }
            return list;
        }

        /// <summary>A JSON value as a plain .NET value: string, long or double, bool, null,
        /// Dictionary&lt;string, object&gt; or List&lt;object&gt;.</summary>
        internal static object ToPlain(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            switch (node.GetValueKind())
            {
                case JsonValueKind.String:
                    return node.GetValue<string>();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    string text = node.ToJsonString();
                    long l;
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                    {
                        return l;
                    }
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, JsonNode> pair in (JsonObject)node)
                    {
                        dict[pair.Key] = ToPlain(pair.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonNode item in (JsonArray)node)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                default:
                    return null;
            }
        }
    }

    /// <summary>Script data a request sends (e.g. CreateChallengeRequest.SetScriptData).</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData() : base(new JsonObject())
        {
        }

        public GSRequestData AddString(string key, string value)
        {
            Object[key] = value;
            return this;
        }
    }
}
