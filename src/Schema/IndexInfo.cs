namespace Mosaik.Schema
{
    public class IndexInfo
    {
    }
}
