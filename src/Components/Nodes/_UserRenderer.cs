/*
 * Renders nodes of type "_User" as cards. The compact view shows only the header. The preview adds
 * a pivot with a profile tab and a files tab, and the full view merges that preview into one
 * component. The node image and the profile picture both get their photo URL from the same static
 * helper.
 */
using System;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using Mosaik.Components.Nodes;
using Tesserae;
using TNT;
using static Tesserae.UI;

namespace Mosaik.Components.Nodes
{
    public class _UserRenderer : INodeRenderer, INodeImageStyle
    {
        /// <summary>
        /// Holds three field names joined by '|' and is used as the label field; being static,
        /// other code can read it without a renderer instance.
        /// </summary>
        public static string LabelFieldStatic = "FullName|UserName|Email";

        /// <summary>
        /// Holds the same string that NodeType returns; UserNodeTypeStatic is a second name for it.
        /// </summary>
        public const string Type = "_User";
        public const string UserNodeTypeStatic = Type;

        public string NodeType => "_User";

        public string DisplayName => T.t("User");

        public string LabelField => LabelFieldStatic;

        public string Color => "#136598";

        public string Icon => "user";

        public string GetImage(Node node) => GetUserPhotoUrl(node.UID);

        public CardContent CompactView(Node node)
        {
            return UI.CardContent(this.Header(node)
                );
        }

        public Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            return Task.FromResult(UI.CardContent(this.Header(node), CreateView(node, state)));
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            // Builds the preview and flattens it, so the full view shows the same header and tabs
            // as the preview.
            return (await PreviewAsync(node, state)).Merge();
        }

        private IComponent CreateView(Node node, Parameters state)
        {
            // Each tab takes a factory, so no tab content is built until it is needed. The files
            // tab lists the "_FileEntry" nodes reached over outgoing "_Owns" edges and keeps the
            // edge sort order.
            return Tesserae.UI.Pivot().S<Pivot>()
                .Pivot("details", UI.PivotTitle(T.t("Profile")), () => CreateProfile(node), false)
                .Pivot("files", UI.PivotTitle(T.t("Files")), () => UI.Neighbors(() => API.Query.StartAt(node.UID).Out("_FileEntry","_Owns").TakeAll().GetUIDsAsync(), null, true, default(Schema.FacetDisplayOptions), null, null, null, Schema.SortModeEnum.SortOrderEdge)
                    .S<Neighbors>(),
                    false);
        }

        private IComponent CreateProfile(Node node)
        {
            // Each row shows one node field as text, and "Member of" lists links to the user's
            // "_AccessGroup" neighbors.
            return Tesserae.UI.Stack().S<Stack>().Children(
   Tesserae.UI.Label(T.t("User name")).Inline().AutoWidth().SetContent(Tesserae.UI.TextBlock(node.GetString("UserName"))
   ),
   Tesserae.UI.Label(T.t("Name")).Inline().AutoWidth().SetContent(Tesserae.UI.TextBlock(node.GetString("FullName"))
   ),
   Tesserae.UI.Label(T.t("Email")).Inline().AutoWidth().SetContent(Tesserae.UI.TextBlock(node.GetString("Email"))
   ),
   Tesserae.UI.Label(T.t("Member of")).Inline().AutoWidth().SetContent(
                                UI.NeighborsLinks(node.UID, "_AccessGroup")
                            )
   );
        }

        public static HTMLImageElement GetUserProfilePic(UID.UID128 uid)
        {
            return Tesserae.UI.Image(Tesserae.UI._("img-row", null, GetUserPhotoUrl(uid)));
        }

        public static string GetUserPhotoUrl(UID.UID128 userUID)
        {
            // Builds a URL from the segments users, user, the UID cast to a string, photo and
            // public.
            return Helpers.REQ.New("users", "user", (string)userUID, "photo", "public").GetURL();
        }
    }
}
