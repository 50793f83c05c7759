namespace Mosaik.Schema
{
    /// <summary>A text-processing pipeline and the language it handles (a Tesserae Language value).</summary>
    public interface IReadOnlyPipelineInfo
    {
        string Name { get; }
        int Language { get; }
    }
}
