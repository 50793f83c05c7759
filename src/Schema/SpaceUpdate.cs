using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mosaik.Schema
{
    /// <summary>
    /// A changed space, pushed over the websocket: {"Type": "&lt;kind of space&gt;", "Content": {...}},
    /// where the kind is one of the ISpaceMetadata classes (UserDataConnectorTask,
    /// UserDefinedSpaceMetadata, SavedSearchSpaceMetadata, FolderInfo, EmailArchiveSpaceMetadata).
    /// </summary>
    public class SpaceUpdate
    {
        public ISpaceMetadata Content { get; set; }

        public static SpaceUpdate FromJson(string json)
        {
            var obj = JObject.Parse(json);
            var typeName = (string)obj["Type"];
            var type = typeof(SpaceUpdate).Assembly.GetTypes()
                .FirstOrDefault(t => t.Namespace == typeof(SpaceUpdate).Namespace && t.Name == typeName && typeof(ISpaceMetadata).IsAssignableFrom(t) && !t.IsInterface);
            if (type is null) throw new JsonException($"Unknown kind of space '{typeName}'");
            return new SpaceUpdate { Content = (ISpaceMetadata)obj["Content"].ToObject(type) };
        }

        public string ToJson() => new JObject { ["Type"] = Content?.GetType().Name, ["Content"] = Content is null ? JValue.CreateNull() : JToken.FromObject(Content) }.ToString(Formatting.None);
    }
}
