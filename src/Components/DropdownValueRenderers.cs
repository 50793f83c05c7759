/*
 * Supplies ready-made renderers that turn edge types, entities, indexes, languages, node types,
 * fields and pipelines into dropdown items through DropdownItemFactory.Create. Each renderer is a
 * static delegate property, so it can be passed straight in as the Func<TItem, Dropdown.Item> item
 * renderer that the typed dropdowns take.
 */
using System;
using Tesserae;
using static Mosaik.Schema.IndexesExt;

namespace Mosaik.Components
{
    public static class DropdownValueRenderers
    {
        public static Func<string, Dropdown.Item> EdgeType { get; } = (edgeType) =>
            DropdownItemFactory.Create(null, null, edgeType);

        /// <summary>
        /// An entity whose icon name does not parse to a UIcons member gets a null icon, so its
        /// item shows only the name.
        /// </summary>
        public static Func<Schema.IReadOnlyEntityInfo, Dropdown.Item> Entity { get; } = (entity) =>
            DropdownItemFactory.Create(null, TryToGetIcon(entity.Icon), entity.Name);

        /// <summary>
        /// The language number is cast to Language to show a flag, and the text combines the index
        /// type name with the index tag.
        /// </summary>
        public static Func<Schema.IndexInfo, Dropdown.Item> IndexOfType { get; } = (index) =>
            DropdownItemFactory.Create((Language)index.Language, index.Type.GetIndexIcon(), $"{index.Type.GetIndexName()}: {index.Tag}");

        public static Func<Language, Dropdown.Item> Language { get; } = (language) =>
            DropdownItemFactory.Create(language, null, Languages.GetDisplayName(language));

        /// <summary>
        /// Shows the display name but keeps the raw node type as the hover title, and the selected
        /// rendering matches the list one.
        /// </summary>
        public static Func<string, Dropdown.Item> NodeType { get; } = (nodeType) =>
            DropdownItemFactory.Create(null, null, NodeRenderer.GetDisplayName(nodeType), null, title: nodeType);

        public static Func<string, Dropdown.Item> Field { get; } = (field) =>
            DropdownItemFactory.Create(null, null, field, null, title: field);

        /// <summary>
        /// The open list shows only the field name, while the selected text is the node display
        /// name, a dot and the field name. For example, display name "Person" and field "Age" give
        /// "Person.Age".
        /// </summary>
        public static Func<(string, string), Dropdown.Item> NodeTypeAndField { get; } = (nodeTypeAndField) =>
            DropdownItemFactory.Create(null, null, nodeTypeAndField.Item2, $"{NodeRenderer.GetDisplayName(nodeTypeAndField.Item1)}.{nodeTypeAndField.Item2}");

        public static Func<Schema.IReadOnlyPipelineInfo, Dropdown.Item> Pipeline { get; } = (pipeline) =>
            DropdownItemFactory.Create((Language)pipeline.Language, null, pipeline.Name);

        /// <summary>
        /// Parses case-insensitively. Any name that fails to parse gives ifInvalid, which is null
        /// unless a fallback is passed.
        /// </summary>
        private static UIcons? TryToGetIcon(string iconName, UIcons? ifInvalid = null) => Enum.TryParse(iconName, ignoreCase: true, out UIcons appIcon)
            ? appIcon
            : ifInvalid;
    }
}
