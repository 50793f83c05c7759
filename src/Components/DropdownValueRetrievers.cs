/*
 * Loads the options that dropdowns choose from: edge types, node types and fields from
 * SchemaManager, entities and pipelines from the NLP API, indexes for each index type, and
 * supported languages. Most getters send their options through ApplyFilterIfSpecified. When a
 * filter set is given, it keeps only the options in that set; for grouped lists it also drops
 * groups left empty. The async getters await the API first and filter the returned list
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    public static class DropdownValueRetrievers
    {
        public static ReadOnlyArray<string> GetEdgeTypes(HashSet<string> filterAvailableOptionsTo = null)
            => ApplyFilterIfSpecified(SchemaManager.Edges.Keys, filterAvailableOptionsTo);

        public static async Task<ReadOnlyArray<IReadOnlyEntityInfo>> GetEntities(HashSet<IReadOnlyEntityInfo> filterAvailableOptionsTo = null)
            => ApplyFilterIfSpecified(await API.NLP.GetEntities(), filterAvailableOptionsTo);

        /// <summary>
        /// This overload filters with a predicate instead of a set and does not go through
        /// ApplyFilterIfSpecified.
        /// </summary>
        public static async Task<ReadOnlyArray<IReadOnlyEntityInfo>> GetEntities(Func<IReadOnlyEntityInfo, bool> filterAvailableOptions)
            => (await API.NLP.GetEntities())
                .Where(filterAvailableOptions)
                .ToArray();

        public static async Task<ReadOnlyArray<GroupedValues<IndexInfo>>> GetIndexesOfType(
            string restrictToNodeType = null,
            IndexTypes? restrictToIndexType = null
        )
        {
            // Starts one API call for each IndexTypes value, or only for restrictToIndexType when
            // it is set, and awaits them all together. Task.WhenAll returns the groups in enum
            // order. Each group is headed by the enum name, and unlike the grouped schema getter,
            // empty groups are kept.
            var groupsOfIndexesPerIndexType = await Task.WhenAll(Enum.GetValues(typeof(IndexTypes)).Cast<IndexTypes>()
                .Where(indexType => restrictToIndexType == null || indexType == restrictToIndexType)
                .Select(async indexType =>
                {
                    var indexType_str = indexType.ToString();
                    var indexesOfType = await API.Indexes.OfType(indexType);

                    return new GroupedValues<IndexInfo>(indexType_str, indexesOfType
                        .Where(index => string.IsNullOrWhiteSpace(restrictToNodeType) || index.NodeType == restrictToNodeType)
                        .ToArray()
                    );
                })
            );

            return groupsOfIndexesPerIndexType;
        }

        public static ReadOnlyArray<string> GetNodeTypes(HashSet<string> filterAvailableOptionsTo = null, bool allowInternalNodeTypes = true)
        {
            var allNodeTypes = SchemaManager.Nodes
                .Where(kvp => allowInternalNodeTypes || !kvp.Value.IsInternal)
                .Select(kvp => kvp.Key);

            return ApplyFilterIfSpecified(allNodeTypes, filterAvailableOptionsTo);
        }

        public static ReadOnlyArray<GroupedValues<(string NodeType, string Field)>> GetNodeTypesAndFields(HashSet<(string, string)> filterAvailableOptionsTo = null, bool allowInternalNodeTypes = true)
        {
            // Makes one group per node schema, headed by its display name and holding (node type
            // name, field name) pairs. Internal schemas are skipped when allowInternalNodeTypes is
            // false.
            var allNodeTypesAndFields = SchemaManager.Nodes
                .Select(kvp => kvp.Value)
                .Where(schema => allowInternalNodeTypes || !schema.IsInternal)
                .Select(schema => GroupedValues.For(
                    NodeRenderer.GetDisplayName(schema.Name),
                    schema.Fields.Select(field => (schema.Name, field.Name)).ToArray().AsReadOnlyArray()
                ));

            return ApplyFilterIfSpecified(allNodeTypesAndFields, filterAvailableOptionsTo);
        }

        public static async Task<ReadOnlyArray<IReadOnlyPipelineInfo>> GetPipelines(HashSet<IReadOnlyPipelineInfo> filterAvailableOptionsTo = null)
            => ApplyFilterIfSpecified(await API.NLP.GetPipelines(), filterAvailableOptionsTo);

        public static ReadOnlyArray<Language> GetSupportedLanguages(HashSet<Language> filterAvailableOptionsTo = null)
        {
            // Starts from every Language enum value and keeps only the values that
            // Languages.IsSupportedLanguages accepts.
            var allSupportedLanguages = Enum.GetValues(typeof(Language))
                .Cast<Language>()
                .Where(Languages.IsSupportedLanguages);

            return ApplyFilterIfSpecified(allSupportedLanguages, filterAvailableOptionsTo);
        }

        private static ReadOnlyArray<T> ApplyFilterIfSpecified<T>(
            IEnumerable<T> options,
            HashSet<T> filterAvailableOptionsTo = null
        )
        {
            // A null filter keeps every option, while an empty set keeps none. ToArray
            // materializes the lazy query once before it is returned.
            if (filterAvailableOptionsTo != null)
            {
                options = options.Where(option => filterAvailableOptionsTo.Contains(option));
            }

            return options.ToArray();
        }

        /// <summary>
        /// Filters each group's values with the flat overload and then removes groups with no
        /// values. The removal runs even without a filter, so, for example, a node schema with no
        /// fields never shows up as an empty header.
        /// </summary>
        private static ReadOnlyArray<GroupedValues<T>> ApplyFilterIfSpecified<T>(
            IEnumerable<GroupedValues<T>> groups,
            HashSet<T> filterAvailableOptionsTo = null
        ) => groups
            .Select(group => filterAvailableOptionsTo == null
                ? group
                : GroupedValues.For(group.OptionalHeader, ApplyFilterIfSpecified(group.Values, filterAvailableOptionsTo))
            )
            .Where(g => g.Values.Length > 0)
            .ToArray();
    }
}
