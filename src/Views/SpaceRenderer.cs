using System.Threading.Tasks;
using Mosaik.Components;
using Mosaik.Schema;
using Tesserae;
using static TNT.T;

namespace Mosaik.Views
{
    /// <summary>
    /// Renders workspace-type nodes; the styling interfaces let per-node image and icon override
    /// the type defaults.
    /// </summary>
    public class SpaceRenderer : INodeRenderer, INodeStyle, INodeImageStyle, INodeCustomStyle
    {
        /// <summary>
        /// Every workspace gets the same colour, per type and per node alike; the node's own data
        /// is not consulted.
        /// </summary>
        private static string _color => "#000000";

        /// <summary>
        /// Fallback icon when a node carries no "Icon" value of its own.
        /// </summary>
        public static string _icon => "bookmark";

        /// <summary>
        /// The name of node type that this renderer renders.
        /// </summary>
        public string NodeType => "_Space";

        /// <summary>
        /// The display name of this object.
        /// </summary>
        public string DisplayName => t("Space");

        /// <summary>
        /// The field name that should be used as the label for nodes rendered here.
        /// </summary>
        public string LabelField => "DisplayName";

        /// <summary>
        /// A color for this object.
        /// </summary>
        public string Color => _color;

        /// <summary>
        /// An icon representing this type.
        /// </summary>
        public string Icon => _icon;

        /// <summary>
        /// The compact view for this object. This is what is rendered
        /// when this object is rendered in a list, table, or other collection.
        /// </summary>
        public CardContent CompactView(Node node)
        {
            // Only the header is shown, so list and table rows stay one line tall whatever the
            // workspace holds.
            return new CardContent(
                new Header(this, node));
        }

        /// <summary>
        /// A preview of this node. This is rendered when the node is
        /// hovered on or shown as an additional preview.
        /// </summary>
        public async Task<CardContent> PreviewAsync(Node node, Parameters parameters)
        {
            // The preview adds the workspace's content under the same header the compact card
            // uses, keyed by the node's UID.
            return new CardContent(
                new Header(this, node),
                SpaceView.CreateSpaceContent(node.UID)
            );
        }

        /// <summary>
        /// The view of this node. This is what is rendered when the node is
        /// shown in full view.
        /// </summary>
        public async Task<IComponent> ViewAsync(Node node, Parameters parameters)
        {
            // Full view never renders here: it routes to the workspace's own page and returns
            // null, so callers must accept a null component from this renderer.
            Router.Navigate(DefaultRoutes.Spaces.ForUserSpace(node.UID));
            return null;
        }

        /// <summary>
        /// Gets the image field for given node.
        /// </summary>
        public string GetImage(Node node) => node.GetString("Image");

        /// <summary>
        /// Gets the color for a given node.
        /// </summary>
        public string GetColor(Node node) => _color;

        /// <summary>
        /// Gets the icon for a given node.
        /// </summary>
        public string GetIcon(Node node) => node.GetString("Icon") ?? _icon;

        /// <summary>
        /// Gets the name of node.
        /// </summary>
        public string GetDisplayName(Node node) => node.GetString("DisplayName");

        /// <summary>
        /// Gets the display label for a node.
        /// </summary>
        public string GetLabel(Node node) => GetDisplayName(node);

    }
}
