using Tesserae;
using UID;

namespace Mosaik.Schema
{
    /// <summary>One word or phrase of a parsed query; ParsedAs says what the server read it as.</summary>
    public class QueryToken
    {
        public string Text { get; set; }
        public bool Ignore { get; set; }
        public bool IsPartial { get; set; }
        public bool IsQuoted { get; set; }
        public QueryTokenType ParsedAs { get; set; }
        public UID128 ParsedAsUID { get; set; }
        public string ParsedAsNodeType { get; set; }
        /// <summary>Spelling alternatives the server offers ("did you mean").</summary>
        public ReadOnlyArray<QueryToken> Alternatives { get; set; }
    }
}
