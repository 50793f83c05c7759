using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// A graph walk the server runs: start at some nodes, follow edges out (optionally only to some node types and
    /// over some edge types), keep a number of them, and union with other walks. It is sent as JSON, on its own
    /// (POST query, query/uids) or inside a SearchRequest.
    /// </summary>
    public sealed class Query
    {
        public sealed class Step
        {
            public string Op { get; set; }
            public string[] NodeTypes { get; set; }
            public string[] EdgeTypes { get; set; }
            public int? Count { get; set; }
            public System.DateTime? AddedSince { get; set; }
            public Query Other { get; set; }
        }

        public UID128[] StartUIDs { get; set; } = new UID128[0];
        public List<Step> Steps { get; set; } = new List<Step>();

        public static Query StartAt(UID128 uid) => new Query { StartUIDs = new[] { uid } };
        public static Query StartAt(params UID128[] uids) => new Query { StartUIDs = uids ?? new UID128[0] };
        public static Query StartAt(IEnumerable<UID128> uids) => new Query { StartUIDs = uids?.ToArray() ?? new UID128[0] };

        private Query Add(Step s) { Steps.Add(s); return this; }

        public Query Out(string targetLabel = null, string edgeType = null)
            => Add(new Step { Op = "Out", NodeTypes = targetLabel is null ? null : new[] { targetLabel }, EdgeTypes = edgeType is null ? null : new[] { edgeType } });
        public Query Out(string[] targetLabels) => Out(targetLabels, null);
        public Query Out(string[] targetLabels, string[] edgeTypes, System.DateTime? addedSince = null) => Add(new Step { Op = "Out", NodeTypes = targetLabels, EdgeTypes = edgeTypes, AddedSince = addedSince });
        /// <summary>Like Out, over edges added since the given time only.</summary>
        public Query OutWhere(string targetNodeType = null, string[] edgeType = null, System.DateTime? addedSince = null)
            => Add(new Step { Op = "Out", NodeTypes = targetNodeType is null ? null : new[] { targetNodeType }, EdgeTypes = edgeType, AddedSince = addedSince });
        public Query Take(int count) => Add(new Step { Op = "Take", Count = count });
        public Query TakeAll() => Add(new Step { Op = "TakeAll" });
        public Query Union(Query other) => Add(new Step { Op = "Union", Other = other });

        /// <summary>The nodes the walk ends at; withFields false asks for nodes without their field values.</summary>
        public Task<QueryResults> GetAsync(bool withFields = true) => REQ.New("query").WithParameter("fields", withFields).WithBody(this).PostAsync<QueryResults>();

        public Task<UIDResults> GetUIDsAsync() => REQ.New("query", "uids").WithBody(this).PostAsync<UIDResults>();
    }
}
