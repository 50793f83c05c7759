/*
 * A settable Name and integer Language behind IReadOnlyPipelineInfo; Language defaults to 0.
 */
namespace Mosaik.Schema
{
    public class PipelineInfo : IReadOnlyPipelineInfo
    {
        public string Name { get; set; }
        public int Language { get; set; }
    }
}
