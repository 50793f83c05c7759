/*
 * Renders "_EmailAddress" nodes, shown as "Unmatched Contact", with a label built from the Email
 * and DisplayName field names joined by "|". The compact card has only a header. The preview adds
 * a neighbours list of _FileEntry nodes reached by outgoing edges, and ViewAsync merges that
 * preview into one component.
 */
using System.Threading.Tasks;
using Tesserae;
using static Mosaik.UI;
using Mosaik.Helpers;
using Mosaik.FrontEnd;
using Mosaik.Schema;
using static TNT.T;

namespace Mosaik.Components.Nodes
{
    class _EmailAddressRenderer : INodeRenderer
    {
        public string NodeType => "_EmailAddress";

        public string DisplayName => t("Unmatched Contact");

        public string LabelField => nameof(Schema._EmailAddress.Email) + "|" + nameof(Schema._EmailAddress.DisplayName);

        public string Color => "#720087";

        public string Icon => "question-square";

        public CardContent CompactView(Node node)
        {
            return CardContent(Header(this, node), null);
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            // The UID query is passed as a function rather than awaited here, so Neighbors decides
            // when to run it.
            return CardContent(Header(this, node), Neighbors(() => API.Query.StartAt(node.UID).Out(nameof(Schema._FileEntry), null).TakeAll().GetUIDsAsync()))
                .PreviewWidth(80.vw())
                .PreviewHeight(80.vh());
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            return (await PreviewAsync(node, state))
                .Merge();
        }
    }
}
