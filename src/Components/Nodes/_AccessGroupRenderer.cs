/*
 * Renders _AccessGroup nodes as cards headed by the group's photo and name, with a Team component
 * as the body. The Team receives a custom renderer definition that is looked up in
 * SchemaManager.CustomNodeRenderers, checked by Validate and cached in a static field until
 * ResetDefinition clears it. GetEmpty supplies a placeholder Team tab when no usable definition
 * exists. Icon and Color are static so GetGroupProfilePic can use them without an instance.
 */
using TNT;
using static H5.Core.dom;
using Mosaik.Components.NodeRendering;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;
using Tesserae;
using UID;

namespace Mosaik.Components.Nodes
{
    public class _AccessGroupRenderer : INodeRenderer, INodeStyle
    {
        /// <summary>
        /// Cached result of GetCustomRenderer; null forces a fresh lookup on the next call.
        /// </summary>
        static NodeRendererDefinition _accessGroupNodeRenderer;

        const string ContentTabName = "Team";

        public const string Type = "_AccessGroup";
        public const string AccessGroupNodeTypeStatic = Type;

        public string NodeType => "_AccessGroup";
        public string DisplayName => ContentTabName.t();
        public string LabelField => "Name";
        public static string Icon => "users";
        string INodeStyle.Icon => Icon;
        public static string Color => "#136598";
        string INodeStyle.Color => Color;
        /// <summary>
        /// Builds a new UID128 from the fixed string on every access.
        /// </summary>
        public static UID128 Public { get => new UID128("PUBL1CaccesSgr8up11111"); }
        public CardContent CompactView(Node node)
        {
            return UI.CardContent(UI.Header(this, node, CreateTitle(node)), null);
        }
        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            var customRenderer = GetCustomRenderer();
            // The preview is sized to 98 percent of the viewport height and 80 percent of its
            // width.
            return UI.CardContent(UI.Header(this, node, CreateTitle(node)),
                    CreateView(node, state, customRenderer)
                ).PreviewHeight(98.vh()).PreviewWidth(80.vw());
        }

        /// <summary>
        /// Returns the holder at once, showing the group icon. A background task then fetches the
        /// photo and swaps in a circular image through an object URL. If the fetch fails, the icon
        /// stays.
        /// </summary>
        public static IComponent GetGroupProfilePic(UID128 uid, UnitSize width, UnitSize height)
        {
            var holder = UI.Raw().W(width).H(height);
            holder.Content(UI.Icon(JS.FontAwesome.AppendStyle(Icon), Color));

            Task.Run(async () =>
            {
                var blob = await API.UserManagement.GetGroupPhotoAsync(uid);

                holder.Content(UI.Image(H5.Core.dom.URL.createObjectURL(blob)).W(width).H(height).Cover().Circle());
            }).FireAndForget();

            return holder;
        }
        internal IComponent CreateTitle(Node node)
        {
            // The header photo is 32 by 32 pixels, and the name comes from the node's Name field.
            IComponent image = GetGroupProfilePic(node.UID, 32.px(), 32.px());

            return UI.HStack().WS().AlignItemsCenter().Children(
                        image,
                        UI.TextBlock(Labels.Get(node, LabelField)).SemiBold().Primary().Ellipsis().PL(8)
                    ).WS();
        }
        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            NodeRendererDefinition customRenderer = GetCustomRenderer();
            return CreateView(node, state, customRenderer);
        }
        IComponent CreateView(Node node, Parameters state, NodeRendererDefinition customRenderer)
        {
            return new Team(node, customRenderer);
        }
        /// <summary>
        /// A definition whose ContentView is a TabsContent is returned as is, whatever its first
        /// tab holds. Null or any other content type yields GetEmpty.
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
        /// A missing key stores null so that Validate replaces it with the default. The cached
        /// value is reused until ResetDefinition.
        /// </summary>
        public static NodeRendererDefinition GetCustomRenderer()
        {
            if (_accessGroupNodeRenderer is null)
            {
                if (SchemaManager.CustomNodeRenderers.TryGetValue("_AccessGroup", out var definition))
                {
                    _accessGroupNodeRenderer = definition;
                }
                else
                {
                    _accessGroupNodeRenderer = null;
                }

                _accessGroupNodeRenderer = Validate(_accessGroupNodeRenderer);
            }
            return _accessGroupNodeRenderer;
        }
        /// <summary>
        /// Fallback definition: a single Team tab with placeholder text shown without parsing.
        /// </summary>
        public static NodeRendererDefinition GetEmpty()
        {
            var empty = NodeRendererDefinition.GetEmpty();

            empty.ContentView = new TabsContent(
                new TabContent(ContentTabName, "users", new PlainTextContent("... the team info will show here ...", useParser: false)));

            return empty;
        }
        /// <summary>
        /// This clears out the cached definition so it's refreshed from SchemaManager
        /// </summary>
        public static void ResetDefinition()
        {
            _accessGroupNodeRenderer = null;
        }
        /// <summary>
        /// Blocks editing only of a TabContent at index 0 titled Team; everything else may be
        /// edited.
        /// </summary>
        public static bool ShouldAllowEdit(object o, int index)
        {
            if (o is TabContent tabContent)
            {
                if (index == 0 && tabContent.Title == ContentTabName)
                    return false;
            }

            return true;
        }
    }
}
