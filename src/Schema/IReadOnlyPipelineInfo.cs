namespace Mosaik.Schema
{
    public interface IReadOnlyPipelineInfo
    {
    }
}
