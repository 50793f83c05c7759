namespace Mosaik.Schema
{
    /// <summary>The schema of one node or edge type: its name and its fields.</summary>
    public class SchemaDefinition
    {
        public string Name { get; set; }
        public FieldDefinition[] Fields { get; set; } = new FieldDefinition[0];
    }
}
