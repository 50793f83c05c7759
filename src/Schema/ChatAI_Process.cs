namespace Mosaik.Schema
{
    /// <summary>A step the assistant is working through while it answers (searching, reading ...), with its progress from 0 to 1.</summary>
    public class ChatAI_Process
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public double Progress { get; set; }
        public bool Done { get; set; }
    }
}
