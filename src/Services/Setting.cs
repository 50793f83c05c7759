namespace Mosaik.Schema
{
    /// <summary>One named option of a task or model, its value kept as text; Type names the kind of value ("string", "bool", "int" ...).</summary>
    public sealed class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }
}
