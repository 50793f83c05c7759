namespace Mosaik.Schema
{
    public class ChatAI_Message
    {
    }
}
