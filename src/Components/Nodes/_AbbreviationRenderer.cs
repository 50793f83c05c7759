/*
 * Renders _Abbreviation nodes as cards. The title row shows the abbreviations, an arrow and the
 * description. The full view has a Related search tab followed by tabs taken from a custom
 * renderer definition. That definition is looked up in SchemaManager.CustomNodeRenderers, passed
 * through Validate and cached in a static field until ResetDefinition clears it. GetEmpty supplies
 * a placeholder Content tab when no usable definition exists.
 */
using TNT;
using System.Linq;
using Tesserae;
using Mosaik.Components.NodeRendering;
using Mosaik.Schema;
using System.Threading.Tasks;

namespace Mosaik.Components.Nodes
{
    public sealed class _AbbreviationRenderer : INodeRenderer, INodeStyle
    {
        /// <summary>
        /// Cached result of GetCustomRenderer, shared by every instance; null makes the next call
        /// look the definition up again.
        /// </summary>
        static NodeRendererDefinition _abbreviationNodeRenderer;

        const string ContentTabName = "Content";

        public string NodeType => "_Abbreviation";
        public string DisplayName => "Abbreviation".t();
        public string LabelField => "DescriptionAndAbbreviation|Description";
        public string Color => "#136598";
        public string Icon => "audio-description";
        public CardContent CompactView(Node node)
        {
            return UI.CardContent(UI.Header(this, node, CreateTitle(node)), null);
        }

        static Stack CreateTitle(Node node) => CreateTitle(
            node.UnsafeGetAs<ReadOnlyArray<string>>("AbbreviatedAs"),
            node.GetString("Description"));

        /// <summary>
        /// Adds each abbreviation in order, then an arrow icon, then the description. For example,
        /// two abbreviations give two primary text blocks, one arrow and one secondary text block,
        /// and an empty list gives only the arrow and the description.
        /// </summary>
        public static Stack CreateTitle(ReadOnlyArray<string> abbreviatedAs, string description)
        {
            Stack abbreviationTitle = UI.HStack().WS().AlignItemsCenter();

            foreach (var ab in abbreviatedAs)
                abbreviationTitle.Add(UI.TextBlock(ab).SemiBold().Primary().PR(8));

            abbreviationTitle.Add(UI.Icon(Tesserae.UIcons.LongArrowRight, Tesserae.UIconsWeight.Regular, Tesserae.TextSize.Base, "var(--tss-secondary-foreground-color)").PR(8));
            abbreviationTitle.Add(UI.TextBlock(description).SemiBold().Secondary());
            return abbreviationTitle;
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            var customRenderer = GetCustomRenderer();
            return UI.CardContent(UI.Header(this, node, CreateTitle(node)), CreateView(node, customRenderer));
        }
        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            var content = await PreviewAsync(node, state);

            return content.Merge();
        }

        IComponent CreateView(Node node, NodeRendererDefinition customRenderer)
        {
            Pivot pivot = UI.Pivot().HideIfSingle();

            // The Related tab always comes first and takes the place of the definition's first
            // tab.
            pivot.Pivot("abbrev-content", UI.PivotTitle("Related"), () => RenderRelated(node));

            if (customRenderer.ContentView is TabsContent tabsContent)
            {
                // Skip(1) drops the first tab, so a definition with tabs Content, Notes and Links
                // shows Related, Notes and Links; a tab's content is rendered only when its lambda
                // runs.
                foreach (var tabContent in tabsContent.Tabs.Skip(1))
                    pivot.Pivot(tabContent.Title, UI.PivotTitle(tabContent.Title), () => tabContent.Content.Render(node));
            }

            IComponent c = pivot.WS().Height(70.vh());

            return c;
        }

        IComponent RenderRelated(Node node)
        {
            return UI.SearchArea(multiSelect: true)
                .OnSearch(s => s.SetRelatedFacet("_Abbreviation", node.UID))
                .WithFacets()
                .S();
        }
        /// <summary>
        /// Any definition whose ContentView is a TabsContent comes back unchanged, whatever its
        /// first tab holds. A null definition, or one with another content type, is replaced by
        /// GetEmpty.
        /// </summary>
        public static NodeRendererDefinition Validate(NodeRendererDefinition definition)
        {
            if (definition is NodeRendererDefinition { ContentView: TabsContent tabsContent })
            {
                if (tabsContent.Tabs.Length >= 1)
                {
                    TabContent firstTab = tabsContent.Tabs[0];

                    if (firstTab is not null)
                    {
                        if (firstTab.Title == ContentTabName)
                        {
                            return definition;
                        }
                    }
                }

                return definition;
            }

            return GetEmpty();
        }
        /// <summary>
        /// Looks the definition up only while the cache is null. A missing key leaves null for
        /// Validate to replace with the default, so the lookup is not repeated until
        /// ResetDefinition.
        /// </summary>
        public static NodeRendererDefinition GetCustomRenderer()
        {
            if (_abbreviationNodeRenderer is null)
            {
                if (SchemaManager.CustomNodeRenderers.TryGetValue("_Abbreviation", out var definition))
                {
                    _abbreviationNodeRenderer = definition;
                }
                else
                {
                    _abbreviationNodeRenderer = null;
                }

                _abbreviationNodeRenderer = Validate(_abbreviationNodeRenderer);
            }
            return _abbreviationNodeRenderer;
        }
        public static NodeRendererDefinition GetEmpty()
        {
            var empty = NodeRendererDefinition.GetEmpty();

            empty.ContentView = new TabsContent(
                new TabContent(ContentTabName, "AD", new PlainTextContent("... the abbreviation information will show here ...", useParser: false)));

            return empty;
        }
        /// <summary>
        /// This clears out the cached definition so it's refreshed from SchemaManager
        /// </summary>
        public static void ResetDefinition()
        {
            _abbreviationNodeRenderer = null;
        }
        /// <summary>
        /// Returns false only for a TabContent at index 0 titled Content; any other index, title or
        /// object type stays editable.
        /// </summary>
        public static bool ShouldAllowEdit(object o, int index)
        {
            if (o is TabContent tabContent)
            {
                // Don't allow the user to edit the first pivot on the default abbreviation definition
                if (index == 0 && tabContent.Title == ContentTabName)
                    return false;
            }

            return true;
        }
    }
}
