/*
 * Builds a two-tab panel where the user switches node types and edge types on or off in a shared
 * observable filter. Each tab is rebuilt through Defer from the observable's current value, with
 * one toggle per dictionary entry. The toggles are wrapped so the list can be searched and grouped
 * into "Internal" and "User Defined", with "User Defined" listed first. Every toggle change writes
 * back through viewFilter.Update, which feeds the next rebuild. An optional neighbour summary adds
 * count badges. BindSelectedTab reports tab changes to the caller, and Render returns the pivot's
 * element.
 */
using H5;
using H5.Core;
using Mosaik.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using static Tesserae.UI;
using static H5.Core.dom;
using Tesserae;
using TNT;
using Mosaik.Helpers.JS;

namespace Mosaik.Components
{
    public class NodeTypesEdgeTypesFilter : IComponent
    {
        /// <summary>
        /// Created once in the constructor, then shared by BindSelectedTab for tab events and by
        /// Render for output.
        /// </summary>
        Pivot _main;

        /// <summary>
        /// Both filter dictionaries map a type name to its checked state. In neighbourSummary the
        /// outer key is a node type and the inner dictionary maps edge type to count; passing null
        /// hides every badge.
        /// </summary>
        public NodeTypesEdgeTypesFilter(SettableObservable<(Dictionary<string, bool> nodeTypesFilter, Dictionary<string, bool> edgeTypesFilter)> viewFilter, Dictionary<string, Dictionary<string, int>> neighbourSummary = null)
        {
            _main = UI.Pivot()
                .Pivot(FilterPivots.NodeTypes.ToString(), UI.PivotTitle("Nodes", UIcons.Gem), () => Defer(viewFilter, async (currentViewFilter) =>
                {
                    // Node types whose group is null or blank get no toggle. NodeTypeGroup returns
                    // null for underscore names missing from its list, so those entries keep
                    // whatever value they already had.
                    var toggleList = currentViewFilter.nodeTypesFilter
                        .Where(nf => !string.IsNullOrWhiteSpace(NodeTypeGroup(nf.Key))) //filter out debug mode
                        .Select(nf => new TypeToggle(NodeTypeToggle(nf.Key, neighbourSummary)
                        .Checked(nf.Value)
                        .OnChange((t, e) => viewFilter.Update(ntetf => ntetf.nodeTypesFilter[nf.Key] = t.IsChecked)), NodeTypeGroup(nf.Key))
                        )
                        .ToArray();

                    // Reverse ordering puts "User Defined" above "Internal", because "U" sorts
                    // after "I".
                    var groupedTypes = UI.SearchableGroupedList(toggleList, (group) => UI.HorizontalSeparator(TextBlock(group).Tiny().Secondary()).Left())
                        .WithGroupOrdering(ReverseStringComparer.ReverseComparer);

                    return VStack().P(8).S().Background("var(--tss-default-background-color)").Children(
                        groupedTypes.H(10.px()).Grow().WS(),
                        Toggle(T.t("All"))
                            .Checked(currentViewFilter.nodeTypesFilter.All(f => f.Value))
                            .PT(16)
                            .OnChange((t, e) => viewFilter.Update(ntetf =>
                            {
                                // Loops over a copied list of keys, so the dictionary is not being
                                // enumerated while it is written. This also switches the node
                                // types hidden by the filter above.
                                foreach (var key in ntetf.nodeTypesFilter.Keys.ToList())
                                    ntetf.nodeTypesFilter[key] = t.IsChecked;
                            })));
                }).S()).Pivot(FilterPivots.EdgeTypes.ToString(), UI.PivotTitle("Edges", UIcons.Back), () => Defer(viewFilter, async (currentViewFilter) =>
                {
                    // Unlike the node tab, no edge type is filtered out here; every entry gets a
                    // toggle.
                    var toggleList = currentViewFilter.edgeTypesFilter
                        .Select(ef => new TypeToggle(EdgeTypeToggle(ef.Key, neighbourSummary)
                        .Checked(ef.Value)
                        .OnChange((t, e) => viewFilter.Update(ntetf => ntetf.edgeTypesFilter[ef.Key] = t.IsChecked)), EdgeTypeGroup(ef.Key))
                        )
                        .ToArray();

                    var groupedTypes = UI.SearchableGroupedList(toggleList, (group) => UI.HorizontalSeparator(TextBlock(group).Tiny().Secondary()).Left())
                        .WithGroupOrdering(ReverseStringComparer.ReverseComparer);

                    return VStack().P(8).S().Background("var(--tss-default-background-color)").Children(
                        groupedTypes.H(10.px()).Grow().WS(),
                        Toggle(T.t("All"))
                            .Checked(currentViewFilter.edgeTypesFilter.All(f => f.Value))
                            .PT(16)
                            .OnChange((t, e) => viewFilter.Update(ntetf =>
                            {
                                foreach (var key in ntetf.edgeTypesFilter.Keys.ToList())
                                    ntetf.edgeTypesFilter[key] = t.IsChecked;
                            })));
                }).S());
        }

        private Toggle EdgeTypeToggle(string edgeType, Dictionary<string, Dictionary<string, int>> neighbourSummary)
        {
            var color = GraphExplorerView.GetColorForEdgeType(edgeType);
            // Adds this edge type's count from every node type's inner dictionary. For example,
            // {"Person":{"Knows":3},"Company":{"Knows":2}} gives a badge of 5 for "Knows". It
            // stays 0 when no summary is given or no node lists the type.
            var count = (neighbourSummary != null && neighbourSummary.Any(ntetc => ntetc.Value.ContainsKey(edgeType))) ? neighbourSummary.SelectMany(ntetc => ntetc.Value.Where(etc => etc.Key == edgeType).Select(etc => etc.Value))
                .Sum() : 0;
            // The toggle gets two versions of the same label and badge. The second version is
            // greyed with the disabled foreground colour instead of the edge colour.
            return Toggle(HStack().Children(
                                TextBlock(edgeType.InsertSpaceBeforeUpperCase()).Foreground(color).PR(16),
                                    neighbourSummary != null ? UI.Badge(count).AlignEnd() : Empty())
                    .AlignItemsCenter(),
            HStack().Children(
                TextBlock(edgeType.InsertSpaceBeforeUpperCase()).Foreground("var(--tss-disabled-foreground-color)").PR(16),
                    neighbourSummary != null ? UI.Badge(count).AlignEnd() : Empty())
                    .AlignItemsCenter());
        }

        private Toggle NodeTypeToggle(string nodeType, Dictionary<string, Dictionary<string, int>> neighbourSummary)
        {
            var nodeStyle = NodeRenderer.GetStyle(nodeType);
            int neighbourCount;
            // Adds all edge counts listed under this node type. For example,
            // {"Knows":3,"WorksAt":1} gives 4. A node type not in the summary shows 0.
            if (neighbourSummary != null && neighbourSummary.TryGetValue(nodeType, out var summary))
                neighbourCount = summary.Select(etc => etc.Value).Sum();
            else
                neighbourCount = 0;

            return Toggle(HStack().Children(
                                Icon(nodeStyle.Icon.AppendStyle(), nodeStyle.Color).PR(8),
                                    TextBlock(nodeStyle.DisplayName).Foreground(nodeStyle.Color).PR(16),
                                    neighbourSummary != null ? UI.Badge(neighbourCount).AlignEnd() : Empty())
                    .AlignItemsCenter(),
            HStack().Children(
                Icon(nodeStyle.Icon.AppendStyle(), "var(--tss-disabled-foreground-color)").PR(8),
                    TextBlock(nodeStyle.DisplayName).Foreground("var(--tss-disabled-foreground-color)").PR(16),
                    neighbourSummary != null ? UI.Badge(neighbourCount).AlignEnd() : Empty())
                    .AlignItemsCenter());
        }

        /// <summary>
        /// Tab ids are the FilterPivots names, so parsing turns the navigated tab back into the
        /// enum. Tab ids that don't parse are ignored. Returns this so the call can be chained
        /// after construction.
        /// </summary>
        public NodeTypesEdgeTypesFilter BindSelectedTab(FilterPivots selectedFilterTab, Action<FilterPivots> updateCurrentTab)
        {
            _main.OnNavigate((pivot, e) =>
            {
                if (Enum.TryParse<FilterPivots>(pivot.SelectedTab, out var selectedTab))
                {
                    updateCurrentTab(selectedTab);
                }
            });

            _main.Select(selectedFilterTab.ToString(), false);

            return this;
        }

        /// <summary>
        /// ToString of each member is used as the pivot tab id, so renaming a member changes the
        /// ids that BindSelectedTab parses.
        /// </summary>
        public enum FilterPivots
        {
            NodeTypes,
            EdgeTypes
        }

        class TypeToggle : ISearchableGroupedItem
        {
            Toggle _toggle;
            string _group;

            public TypeToggle(Toggle toggle, string group)
            {
                _toggle = toggle;
                _group = group;
            }

            /// <summary>
            /// Matches part of the toggle's text, ignoring case. An empty search term matches every
            /// item.
            /// </summary>
            public bool IsMatch(string searchTerm) => _toggle.Text.ToLower().Contains(searchTerm.ToLower());

            public IComponent Render() => _toggle;

            public string Group => _group;

        }

        public HTMLElement Render()
        {
            return _main.Render();
        }

        /// <summary>
        /// Any name starting with an underscore is "Internal"; everything else is "User Defined". A
        /// null name throws.
        /// </summary>
        internal static string EdgeTypeGroup(string nodeType)
        {
            if (nodeType.StartsWith("_"))
                return "Internal";
            return "User Defined";
        }

        /// <summary>
        /// An underscore prefix alone is not enough to be "Internal". Only the listed names
        /// qualify, and other underscore names return null, which keeps them out of the node tab.
        /// </summary>
        internal static string NodeTypeGroup(string nodeType)
        {
            if (nodeType.StartsWith("_"))
            {
                switch (nodeType)
                {
                    case "_FileEntry":
                    case "_Folder":
                    case "_Abbreviation":
                    case "_WebPage":
                    case "_EmailAddress":
                    case "_Organization":
                    case "_Contact":
                    case "_Ticket":
                    case "_TicketComment":
                    case "_Issue":
                    case "_IssueComment":
                    case "_IssueUser":
                    case "_Message":
                    case "_MessageChannel":
                    case "_Repository":
                    case "_ClipboardEntry":
                        return "Internal";
                    default:
                        return null;
                }
            }
            return "User Defined";
        }

        /// <summary>
        /// In debug mode every type starts checked. Otherwise a type starts checked only if
        /// NodeTypeGroup gives it a group, so unlisted underscore types start unchecked.
        /// </summary>
        internal static  bool ShouldCheckByDefault(string nodeType, bool debugMode)
        {
            if (debugMode)
                return true;

            switch (NodeTypeGroup(nodeType))
            {
                case "Internal":
                case "User Defined":
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Sorts strings in descending order, ignoring case, and puts nulls last.
    /// </summary>
    public sealed class ReverseStringComparer : StringComparer
    {
        private static readonly StringComparer _reverseStringComparer = new ReverseStringComparer();
        public static StringComparer ReverseComparer { get { return _reverseStringComparer; } }

        public override int Compare(string x, string y)
        {
            if (x == y) return 0;
            if (x == null) return 1;
            if (y == null) return -1;
            // Negating the ordinal comparison reverses the order. For example,
            // Compare("Internal","User Defined") is positive, so "User Defined" comes first.
            return -string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(string x, string y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;
            // Equality here is exact and case-sensitive, whereas Compare ignores case.
            return x.Equals(y);
        }

        public override int GetHashCode(string obj)
        {
            // A null string throws instead of getting a hash code.
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            return obj.GetHashCode();
        }
    }
}
