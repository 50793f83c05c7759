namespace Mosaik.Schema
{
    public class UpdateInformation
    {
    }
}
