/*
 * Renders _TicketComment nodes. The compact card shows the Subject title and the plain Text. The
 * preview lays out the sender, the attachments and the sanitized HTML body in a scrollable stack.
 * ViewAsync sizes the preview to 80% of the viewport and merges it.
 */
using Mosaik.Helpers.JS;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Tesserae;
using static Tesserae.UI;
using H5;
using static H5.Core.dom;
using TNT;
using UID;
using Mosaik.Schema;
using Mosaik.Helpers;

namespace Mosaik.Components.Nodes
{
  internal sealed class _TicketCommentRenderer : INodeRenderer
  {
    public string NodeType => "_TicketComment";
    
    public string DisplayName => T.t("Ticket Comment");
    
    public string LabelField => "Subject";
    
    public string Color => "#136598";
    
    public string Icon => "question-square";
    
    public CardContent CompactView(Node node) =>
      UI.CardContent(UI.Header(this, node, title: CreateTitle(node)), TextBlock(node.GetString("Text")))
    ;

    Stack CreateTitle(Node node) => HStack().WS<Stack>().AlignItemsCenter().Children<Stack>(
      Tesserae.UI.Icon(FontAwesome.AppendStyle(Icon), Color).PR<Icon>(8),
      TextBlock(node.GetString("Subject")).SemiBold().Primary()
    );

    public async Task<CardContent> PreviewAsync(Node node, Parameters state)
    {
      return UI.CardContent(UI.Header(this, node, title: CreateTitle(node)), CreateView(node));
    }
        
    public async Task<IComponent> ViewAsync(Node node, Parameters state)
    {
      var card = await PreviewAsync(node, state);
      return card.
        PreviewHeight(80.vh()).
        PreviewWidth(80.vw()).
        Merge();
    }

    IComponent CreateView(Node node)
    {
      Label lblFrom;
      Label lblATT;

      // Var captures each label in a local so that the last argument given to NeighborsLinks can
      // collapse that label later. The HTML body is sanitized with DOMPurify inside Defer, so its
      // text block is created only after the asynchronous sanitize finishes.
      return ScrollBar.Scroll(VStack().Children(
                Var(Label(T.t("From:")), out lblFrom).Inline().AutoWidth(1, true).SetContent(Mosaik.UI.NeighborsLinks(node.UID, new string[] { "_Contact", "_EmailAddress" }, "_TicketCommentFrom", () => lblFrom.Collapse())),
                Var(Label(T.t("Attachments:")), out lblATT).Inline().AutoWidth(1, true).SetContent(Mosaik.UI.NeighborsLinks(node.UID, "_FileEntry", "_HasAttachment", () => lblATT.Collapse())),
                Defer(async () => TextBlock(await FrontEnd.DOMPurify.Sanitize(node.GetString("HTML")), true).WS()).WS()
      ).S());
    }
  }
}
