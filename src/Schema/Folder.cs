namespace Mosaik.Schema
{
    public class Folder
    {
    }
}
