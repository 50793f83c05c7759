/*
 * Renders _Notification nodes as cards whose body is the node's HtmlContent string inserted as raw
 * markup. PreviewAsync builds its card synchronously and wraps it in a completed task. ViewAsync
 * awaits that task and merges header and content without setting any preview size.
 */
using System;
using System.Threading.Tasks;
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
  internal class _NotificationRenderer : INodeRenderer
  {
    public string NodeType => "_Notification";

    public string DisplayName => T.t("Notification");
    
    public string LabelField => "Title";
    
    public string Color => "#424242";

    public string Icon => "comment-alt";

    //====================================================
    public CardContent CompactView(Node node) => 
      UI.CardContent(UI.Header(this, node), null);
      
    //============================================================
    public Task<CardContent> PreviewAsync(Node node, Parameters state)
    {
      return Task.FromResult(
        UI.CardContent(UI.Header(this, node), CreateView(node, state))
      );
    }

    //============================================================
    public async Task<IComponent> ViewAsync(Node node, Parameters state)
    {
      var card = await PreviewAsync(node, state);
      return card.Merge();
    }

    IComponent CreateView(Node node, Parameters state)
    {
      // The HtmlContent string goes through Raw with its boolean flag set. The result is wrapped
      // in a second Raw component before styling.
      return Raw(Raw(node.GetString("HtmlContent"), true)).S<Raw>();
    }

  }
}
