namespace Mosaik.Schema
{
    /// <summary>A connector that feeds data in from outside through an API token (counted per connector kind; no member is read).</summary>
    public class ExternalConnectorInfo
    {
    }
}
