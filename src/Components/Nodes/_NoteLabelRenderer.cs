/*
 * Renders graph nodes of type _NoteLabel as cards. The compact view shows only the header, while
 * the preview and full view add a list of the _Note nodes linked to the label. ViewAsync builds on
 * PreviewAsync, sizes the preview to 80% of viewport height and width, and merges it into one
 * component.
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
  internal sealed class _NoteLabelRenderer : INodeRenderer
  {
    public string NodeType => "_NoteLabel";
    
    public string DisplayName => T.t("Label");
    
    public string LabelField => "Name";
    
    public string Color => "#136598";
    
    public string Icon => "tag";
    
    public CardContent CompactView(Node node) =>
      UI.CardContent(UI.Header(this, node), null)
    ;
      
    public async Task<CardContent> PreviewAsync(Node node, Parameters state)
    {
      var card = UI.Header(this, node);
      var content = CreateView(node);
      return UI.CardContent(card, content);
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
      IComponent comp = UI.Neighbors(async () =>
      {
        // Follows outgoing _LabelOf edges to _Note nodes and takes every match.
        // limitToOntologyKeys also keeps the displayed neighbors to _Note.
        var query = API.Query.StartAt(node.UID).Out("_Note", "_LabelOf").TakeAll();
        var res = await query.GetUIDsAsync();
        return res;
      }, limitToOntologyKeys: new string[] { "_Note" }).S<Neighbors>();
      return comp;
    }
  }
}
