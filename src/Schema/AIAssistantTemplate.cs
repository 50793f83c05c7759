namespace Mosaik.Schema
{
    public class AIAssistantTemplate
    {
    }
}
