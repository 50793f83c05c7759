using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>The language processing set up in the workspace: entity types, pipelines and the linking of nodes to text.</summary>
    public static class NLP
    {
        public sealed class NodeLinking
        {
            public string NodeType { get; set; }
            public string Field { get; set; }
        }

        public static async Task<IReadOnlyEntityInfo[]> GetEntities() => await REQ.New("nlp", "entities").GetAsync<EntityInfo[]>() ?? new EntityInfo[0];
        public static async Task<IReadOnlyPipelineInfo[]> GetPipelines() => await REQ.New("nlp", "pipelines").GetAsync<PipelineInfo[]>() ?? new PipelineInfo[0];
        /// <summary>Which node types (and fields) are found in text.</summary>
        public static async Task<NodeLinking[]> GetAllLinking() => await REQ.New("nlp", "linking").GetAsync<NodeLinking[]>() ?? new NodeLinking[0];
        /// <summary>Adds an abbreviation: its short forms and what they stand for; answers its id.</summary>
        public static Task<UID128> AddAbbreviation(string[] abbreviatedAs, string description) => REQ.New("nlp", "abbreviations").WithBody(new { AbbreviatedAs = abbreviatedAs, Description = description }).PostAsync<UID128>();
    }
}
