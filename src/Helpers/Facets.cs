using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Helpers
{
    /// <summary>
    /// The facet controls of a search: each facet of the answer (node types, a field's values,
    /// related nodes, time ranges) becomes a button that opens a list of its values with their
    /// counts; ticking a value changes the request in place and reports the change, with a token
    /// that is cancelled when the list closes.
    /// </summary>
    public static class Facets
    {
        public interface IFacetRenderer
        {
            string Key { get; }
            IComponent Render(SearchRequest request, Action<CancellationToken> onChanged);
        }

        /// <summary>Orders facets that no other rule orders; null orders them by key.</summary>
        public static IComparer<IFacetRenderer> CustomFacetsSorter { get; set; }

        public static IFacetRenderer Parse(string key, FacetGroup group)
        {
            group ??= new FacetGroup();
            group.Facets ??= new FacetValue[0];
            if (key == "Type") return new TypeFacetRenderer(key, group);
            if (key.StartsWith("Related.")) return new RelatedFacetRenderer(key, group);
            if (key == "Timestamp" || group.Facets.Any(f => f.From != null || f.To != null)) return new TimestampFacetRenderer(key, group);
            return new PropertyFacetRenderer(key, group);
        }

        /// <summary>Name, icon class and colour of a facet, from its key.</summary>
        public static (string name, string icon, string color) GetFacetStyle(string key)
        {
            if (key == "Type") return (T.t("Type"), Icon.Transform(UIcons.Apps), null);
            if (key == "Timestamp") return (T.t("Date"), Icon.Transform(UIcons.Calendar), null);
            if (key == "Node.Source") return (T.t("Source"), Icon.Transform(UIcons.Database), null);
            if (key.StartsWith("Related."))
            {
                var style = NodeRenderer.GetStyle(key.Substring("Related.".Length));
                return (style.DisplayName, FontAwesome.AppendStyle(style.Icon), style.Color);
            }
            var field = key.Contains('.') ? key.Substring(key.LastIndexOf('.') + 1) : key;
            return (SpaceWords(field), Icon.Transform(UIcons.Filter), null);
        }

        /// <summary>"ContentType" becomes "Content Type".</summary>
        private static string SpaceWords(string name)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString().TrimStart('_');
        }

        /// <summary>A saved related-node facet: the node's label, marked when the facet excludes it.</summary>
        public static IComponent RenderRelatedFacet(RelatedFacet facet)
        {
            return Tesserae.UI.Defer(async () =>
            {
                var node = await API.Nodes.GetAsync(facet.UID);
                var label = node is null ? (string)facet.UID : Labels.Get(node, NodeRenderer.GetStyle(node.Type).LabelField);
                return Tesserae.UI.TextBlock((facet.InvertedBehaviour ? T.t("not") + " " : "") + label).P(4);
            });
        }

        /// <summary>A saved time facet as its range of dates.</summary>
        public static IComponent RenderTimeFacet(TimeFacet facet) => Tesserae.UI.TextBlock(FormatRange(facet.From, facet.To)).P(4);

        private static string FormatRange(string from, string to)
        {
            static string Day(string iso) => DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d.ToLocalTime().ToString("d MMM yyyy", CultureInfo.InvariantCulture) : "…";
            return Day(from) + " – " + Day(to);
        }

        /// <summary>A facet drawn as a button opening the list of its values.</summary>
        public abstract class FacetRendererBase : IFacetRenderer
        {
            protected FacetRendererBase(string key, FacetGroup group)
            {
                Key = key;
                Group = group;
            }

            public string Key { get; }
            public FacetGroup Group { get; }

            protected abstract bool IsSelected(SearchRequest request, FacetValue value);
            protected abstract void Select(SearchRequest request, FacetValue value, bool selected);
            protected virtual IComponent Label(FacetValue value) => Tesserae.UI.TextBlock(value.Label ?? value.Value);
            protected virtual FacetToggle Toggle(FacetValue value, bool selected, Action<bool> onChange) => new FacetToggle(Label(value), value.Count, selected, onChange, null);

            public IComponent Render(SearchRequest request, Action<CancellationToken> onChanged)
            {
                if (Group.Facets.Length == 0) return null;

                var (name, icon, color) = GetFacetStyle(Key);
                var button = Tesserae.UI.Button(name).SetIcon(icon, color).Class("facet-button");

                void UpdateButton()
                {
                    var selected = Group.Facets.Count(v => IsSelected(request, v));
                    button.SetText(selected > 0 ? $"{name} ({selected})" : name);
                    if (selected > 0) button.Class("facet-button-active"); else button.RemoveClass("facet-button-active");
                }

                UpdateButton();

                button.OnClick(() =>
                {
                    var closed = new CancellationTokenSource();
                    var list = Tesserae.UI.VStack().Class("facet-values").W(300).MaxHeight(400.px()).ScrollY();
                    foreach (var value in Group.Facets)
                    {
                        list.Add(Toggle(value, IsSelected(request, value), on =>
                        {
                            Select(request, value, on);
                            UpdateButton();
                            onChanged?.Invoke(closed.Token);
                        }).WS());
                    }
                    Tippy.ShowFor(button, list, out _, placement: TooltipPlacement.BottomStart, maxWidth: 400, onHidden: () => closed.Cancel());
                });

                return button;
            }
        }

        /// <summary>Node types; ticked types go to the request's TypesFacet.</summary>
        public sealed class TypeFacetRenderer : FacetRendererBase
        {
            public TypeFacetRenderer(string key, FacetGroup group) : base(key, group) { }

            protected override bool IsSelected(SearchRequest request, FacetValue value) => request.TypesFacet?.Contains(value.Value) == true;

            protected override void Select(SearchRequest request, FacetValue value, bool selected)
            {
                var types = (request.TypesFacet ?? new List<string>()).Where(t => t != value.Value).ToList();
                if (selected) types.Add(value.Value);
                request.SetTypesFacet(types);
            }

            protected override IComponent Label(FacetValue value)
            {
                var style = NodeRenderer.GetStyle(value.Value);
                return Tesserae.UI.HStack().AlignItemsCenter().Children(
                    Tesserae.UI.Icon(FontAwesome.AppendStyle(style.Icon), style.Color).PR(8),
                    Tesserae.UI.TextBlock(value.Label ?? style.DisplayName));
            }
        }

        /// <summary>Values of a field (key "NodeType.Field"); ticked values go to the request's ValueFacets.</summary>
        public sealed class PropertyFacetRenderer : FacetRendererBase
        {
            public PropertyFacetRenderer(string key, FacetGroup group) : base(key, group) { }

            protected override bool IsSelected(SearchRequest request, FacetValue value)
                => request.ValueFacets != null && request.ValueFacets.TryGetValue(Key, out var values) && values.Any(f => f.Value == value.Value && !f.ApplyBefore);

            protected override void Select(SearchRequest request, FacetValue value, bool selected)
            {
                var values = request.ValueFacets.TryGetValue(Key, out var existing) ? existing.Where(f => f.Value != value.Value).ToList() : new List<ValueFacet>();
                if (selected) values.Add(new ValueFacet { Value = value.Value });
                // The last value unticked drops the facet: an empty list would keep none of the values.
                if (values.Count > 0) request.ValueFacets[Key] = values.ToArray(); else request.ValueFacets.Remove(Key);
            }
        }

        /// <summary>Related nodes (key "Related.NodeType", values are node UIDs); ticked nodes go to the request's RelatedFacets.</summary>
        public sealed class RelatedFacetRenderer : FacetRendererBase
        {
            public RelatedFacetRenderer(string key, FacetGroup group) : base(key, group) { }

            private string NodeType => Key.Substring("Related.".Length);

            protected override bool IsSelected(SearchRequest request, FacetValue value)
                => request.RelatedFacets != null && request.RelatedFacets.TryGetValue(Key, out var related) && related.Any(f => (string)f.UID == value.Value && !f.ApplyBefore);

            protected override void Select(SearchRequest request, FacetValue value, bool selected)
            {
                var related = request.RelatedFacets.TryGetValue(Key, out var existing) ? existing.Where(f => (string)f.UID != value.Value).ToList() : new List<RelatedFacet>();
                if (selected) related.Add(new RelatedFacet { UID = new UID128(value.Value) });
                request.RelatedFacets[Key] = related.ToArray();
            }

            // A contact or organization shows as its small card (FacetToggle's node form), any other node as its label.
            protected override FacetToggle Toggle(FacetValue value, bool selected, Action<bool> onChange)
                => new FacetToggle(new UID128(value.Value), NodeType, NodeRenderer.GetStyle(NodeType).LabelField, value.Count, selected, false, onChange, null);
        }

        /// <summary>Time ranges of a time field; one range at a time goes to the request's TimeFacets.</summary>
        public sealed class TimestampFacetRenderer : FacetRendererBase
        {
            public TimestampFacetRenderer(string key, FacetGroup group) : base(key, group) { }

            protected override bool IsSelected(SearchRequest request, FacetValue value)
                => request.TimeFacets != null && request.TimeFacets.TryGetValue(Key, out var range) && !range.ApplyBefore && range.From == value.From && range.To == value.To;

            protected override void Select(SearchRequest request, FacetValue value, bool selected)
            {
                if (selected) request.TimeFacets[Key] = new TimeFacet { From = value.From, To = value.To };
                else request.TimeFacets.Remove(Key);
            }

            protected override IComponent Label(FacetValue value) => Tesserae.UI.TextBlock(value.Label ?? FormatRange(value.From, value.To));
        }
    }
}
