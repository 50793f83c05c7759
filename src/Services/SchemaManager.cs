/*
 * Loads the workspace's node schemas, edge schemas and node styles in one request and keeps them
 * in dictionaries keyed by name. GetAllSchemasAsync serves the last result, or joins a load
 * already running, before it starts LoadAsync. LoadAsync swaps in fresh dictionaries only after
 * the response arrives. Until the first load finishes, Nodes, Edges and the styles are empty, so
 * both TryGet methods return false. CustomNodeRenderers is never filled here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Components.NodeRendering;
using Mosaik.Helpers;
using Mosaik.Schema;

namespace Mosaik
{
    /// <summary>
    /// The workspace's node and edge schemas and the stored style of each node type, fetched from the
    /// server (GET schemas/all) and kept here; plus the cache of custom node renderer definitions.
    /// </summary>
    public static class SchemaManager
    {
        public static Dictionary<string, SchemaDefinition> Nodes { get; private set; } = new Dictionary<string, SchemaDefinition>();
        public static Dictionary<string, SchemaDefinition> Edges { get; private set; } = new Dictionary<string, SchemaDefinition>();
        public static Dictionary<string, NodeRendererDefinition> CustomNodeRenderers { get; } = new Dictionary<string, NodeRendererDefinition>();

        private static Dictionary<string, NodeStyle> _styles = new Dictionary<string, NodeStyle>();
        private static AllSchemas _last;
        private static Task<AllSchemas> _loading;

        public static Task<AllSchemas> GetAllSchemasAsync(bool forceRefresh = false)
        {
            // Once a load has succeeded, callers get the cached object. forceRefresh skips this
            // check, but a forced call still joins a load already in flight rather than starting a
            // second one.
            if (!forceRefresh && _last != null) return Task.FromResult(_last);
            if (_loading != null && !_loading.IsCompleted) return _loading;
            // If the last load threw, _loading is a completed, faulted task and _last is
            // unchanged, so the next call retries.
            _loading = LoadAsync();
            return _loading;
        }

        private static async Task<AllSchemas> LoadAsync()
        {
            // A null response becomes an empty AllSchemas and null arrays become empty ones, so
            // the LINQ below never meets null.
            var all = await REQ.New("schemas", "all").GetAsync<AllSchemas>() ?? new AllSchemas();
            all.Nodes ??= new SchemaDefinition[0];
            all.Edges ??= new SchemaDefinition[0];
            all.Styles ??= new NodeStyle[0];

            // Entries with a null name are dropped, and for a repeated name the later entry wins:
            // two "Person" schemas keep the second. New dictionaries replace the old ones, so a
            // reference taken earlier keeps the old contents.
            Nodes = all.Nodes.Where(s => s?.Name != null).GroupBy(s => s.Name).ToDictionary(g => g.Key, g => g.Last());
            Edges = all.Edges.Where(s => s?.Name != null).GroupBy(s => s.Name).ToDictionary(g => g.Key, g => g.Last());
            _styles = all.Styles.Where(s => s?.NodeType != null).GroupBy(s => s.NodeType).ToDictionary(g => g.Key, g => g.Last());
            _last = all;
            return all;
        }

        public static bool TryGetNodeSchema(string nodeType, out SchemaDefinition schema)
        {
            schema = null;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            return nodeType != null && Nodes.TryGetValue(nodeType, out schema);
        }

        public static bool TryGetNodeStyle(string nodeType, out NodeStyle style)
        {
            style = null;
            return nodeType != null && _styles.TryGetValue(nodeType, out style);
        }

        public sealed class AllSchemas
        {
            public SchemaDefinition[] Nodes { get; set; }
            public SchemaDefinition[] Edges { get; set; }
            public NodeStyle[] Styles { get; set; }
        }

        /// <summary>The stored look of one node type; a null member means "use the default".</summary>
        public sealed class NodeStyle
        {
            public string NodeType { get; set; }
            public string DisplayName { get; set; }
            public string LabelField { get; set; }
            public string Icon { get; set; }
            public string Color { get; set; }
            public string[] Shortcuts { get; set; }
            public string[] ChatFields { get; set; }
        }
    }
}
