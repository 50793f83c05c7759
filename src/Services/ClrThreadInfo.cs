namespace Mosaik.Schema
{
    /// <summary>One thread of the workspace server with its current call stack (the admin's thread dump).</summary>
    public sealed class ClrThreadInfo
    {
        public int ManagedThreadId { get; set; }
        public string Name { get; set; }
        public string State { get; set; }
        public string[] StackFrames { get; set; }
    }
}
