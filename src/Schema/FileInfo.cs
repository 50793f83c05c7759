namespace Mosaik.Schema
{
    public class FileInfo
    {
    }
}
