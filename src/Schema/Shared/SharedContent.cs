using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mosaik.Shared
{
    /// <summary>
    /// Reads and writes the JSON of a notification or comment whose content is one of several
    /// kinds: {"Type": "&lt;class name&gt;", "Content": {...}}. The kinds are the classes of this
    /// namespace.
    /// </summary>
    internal static class SharedContent
    {
        public static string ToJson(object content)
            => new JObject
            {
                ["Type"] = content?.GetType().Name,
                ["Content"] = content is null ? JValue.CreateNull() : JToken.FromObject(content),
            }.ToString(Formatting.None);

        public static object FromJson(string json)
        {
            var obj = JObject.Parse(json);
            var typeName = (string)obj["Type"];
            var type = typeof(SharedContent).Assembly.GetTypes()
                .FirstOrDefault(t => t.Namespace == typeof(SharedContent).Namespace && t.Name == typeName);
            if (type is null) throw new JsonException($"Unknown content type '{typeName}'");
            return obj["Content"]?.ToObject(type);
        }
    }
}
