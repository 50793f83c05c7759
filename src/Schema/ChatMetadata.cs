namespace Mosaik.Schema
{
    public class ChatMetadata
    {
    }
}
