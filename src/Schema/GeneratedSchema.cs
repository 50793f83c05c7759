namespace Mosaik.Schema
{
    /// <summary>The workspace schema's types by name, e.g. GeneratedSchema._Message.Name is "_Message".</summary>
    public static class GeneratedSchema
    {
        public class _Message : Schema._Message { }
        public class _Contact : Schema._Contact { }
        public class _FileEntry : Schema._FileEntry { }
        public class _MessageChannel : Schema._MessageChannel { }
    }
}
