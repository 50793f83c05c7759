namespace Mosaik.Schema
{
    public class JsonNotification
    {
    }
}
