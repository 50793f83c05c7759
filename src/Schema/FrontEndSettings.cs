namespace Mosaik.Schema
{
    public class FrontEndSettings
    {
    }
}
