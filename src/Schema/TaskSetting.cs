namespace Mosaik.Schema
{
    /// <summary>One named setting of a data connector task.</summary>
    public class TaskSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
