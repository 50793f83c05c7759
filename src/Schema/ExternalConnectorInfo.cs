namespace Mosaik.Schema
{
    public class ExternalConnectorInfo
    {
    }
}
