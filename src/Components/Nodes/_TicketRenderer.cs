/*
 * Renders _Ticket nodes as a conversation. The preview stacks a card for the ticket and its
 * submitter, then an Assigned To row, then one card per comment. Comments load in the background
 * after the stack is returned, so they appear once their query finishes. Render builds both the
 * ticket card and each comment card.
 */
using static Tesserae.UnitSizeExtensions;
using Mosaik.Helpers.JS;
using System;
using System.Linq;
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
  internal sealed class _TicketRenderer : INodeRenderer
  {
    public string NodeType => "_Ticket";
    
    public string DisplayName => T.t("Ticket");
    
    public string LabelField => "Subject";
    
    public string Color => "#136598";
    
    public string Icon => "question-square";
    
    public CardContent CompactView(Node node) =>
      UI.CardContent(UI.Header(this, node, title: CreateTitle(node)), null)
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
      Stack res = VStack().WS<Stack>();

      // Submitter links come from _Contact or _EmailAddress neighbors over _TicketSubmittedBy. The
      // ticket card shows Subject and plain Text and has no attachments row.
      var info = Mosaik.UI.NeighborsLinks(node.UID, new string[] { "_Contact", "_EmailAddress" }, "_TicketSubmittedBy");
      res.Add(Render(node.GetString("Subject"), node.GetString("Text"), false, info, null));

      res.Add(HStack().WS<Stack>().Children<Stack>(
        TextBlock("Assigned To ").Secondary().PR<TextBlock>(px(8)),
        Mosaik.UI.NeighborsLinks(node.UID, new string[] { "_Contact", "_EmailAddress" }, "_TicketAssignedTo")
      ).PB<Stack>(8));

      // Not awaited: CreateView returns the stack at once, and AppendComments adds cards to it
      // later.
      AppendComments(node.UID, res).FireAndForget();
      return res;
    }

    async Task AppendComments(UID128 nodeUID, Stack stack)
    {
      var query = API.Query.
        StartAt(nodeUID).
        Out("_TicketComment", "_TicketHasComment").
        TakeAll();
      var res = await query.GetAsync();
      // Comments are added oldest first by CreatedAt. Each comment card has no title and renders
      // its HTML field as markup.
      foreach (var comment in res.Nodes.OrderBy(n=>n.GetTime("CreatedAt")))
      {
        var title = Mosaik.UI.NeighborsLinks(comment.UID, new string[] { "_Contact", "_EmailAddress" }, "_TicketCommentFrom");
        var att = Mosaik.UI.NeighborsLinks(comment.UID, new string[] { "_FileEntry" }, "_HasAttachment");
        stack.Add(Render(null, comment.GetString("HTML"), true, title, att));
      }
    }

    /// <summary>
    /// The title line is left out when the title is null or whitespace, which comment cards rely
    /// on. The attachments row appears only when a component is passed. Both callers pass a
    /// non-null author.
    /// </summary>
    static IComponent Render(string title, string text, bool isHTML, IComponent author, IComponent attachments)
    {
      return Card(
        VStack().WS<Stack>().Children<Stack>(
          author.PB<IComponent>(8), 
          If(!string.IsNullOrWhiteSpace(title), TextBlock(title).SemiBold().PB<TextBlock>(px(8))),
          TextBlock(text, isHTML, false).SemiBold(),
          If(attachments!=null, attachments?.PT(8))
        )
      ).NoAnimation();
    }
  }
}
