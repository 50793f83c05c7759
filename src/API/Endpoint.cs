namespace Mosaik.Helpers
{
    /// <summary>Paths of server endpoints that are asked for by name (REQ.New(Endpoint.X)).</summary>
    public static class Endpoint
    {
        public static readonly string[] InsightStatus = { "graph", "insight-status" };
    }
}
