namespace Mosaik.Schema
{
    /// <summary>The schema of one node or edge type: its name and its fields.</summary>
    public class SchemaDefinition
    {
        public string Name { get; set; }
        /// <summary>The field whose value identifies a node of this type (its key).</summary>
        public string Key { get; set; }
        /// <summary>A type the system uses for itself (its name starts with "_").</summary>
        public bool IsInternal { get; set; }
        public FieldDefinition[] Fields { get; set; } = new FieldDefinition[0];
    }
}
