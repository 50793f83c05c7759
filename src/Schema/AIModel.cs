namespace Mosaik.Schema
{
    public class AIModel
    {
    }
}
