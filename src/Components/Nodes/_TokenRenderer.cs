/*
 * Renders _Token nodes as cards whose body lists the nodes reached over outgoing edges from the
 * token. PreviewAsync builds its card synchronously and returns a completed task. ViewAsync merges
 * that card without sizing the preview.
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
  internal class _TokenRenderer : INodeRenderer
  {
    public string NodeType => "_Token";

    public string DisplayName => T.t("Token");
    
    public string LabelField => "Value";
    
    public string Color => "#136598";

    public string Icon => "highlighter";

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
      return UI.Neighbors(async () =>
      {
        // Out is called with no node or edge type, and Neighbors gets no ontology-key filter, so
        // the list is not limited to one kind of neighbor.
        var query = API.Query.StartAt(node.UID).Out().TakeAll();
        var res = await query.GetUIDsAsync();
        return res;
      }, null, false);
    }

  }
}
