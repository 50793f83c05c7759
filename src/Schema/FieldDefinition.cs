namespace Mosaik.Schema
{
    /// <summary>One field of a node schema: its name and value type (e.g. "String", "Time").</summary>
    public class FieldDefinition
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
