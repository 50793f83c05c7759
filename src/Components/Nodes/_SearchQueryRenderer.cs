/*
 * Renders saved _SearchQuery nodes. Headers link to a search for the stored Query text, and
 * opening the full view goes straight to that search. Static helpers build an inline display of a
 * search label that shows referenced nodes by icon, colour and label. Another helper deletes a
 * saved query from the user's history through the backend.
 */
using Mosaik.Helpers.JS;
using System;
using System.Linq;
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
  public class _SearchQueryRenderer : INodeRenderer
  {
    public string NodeType => "_SearchQuery";
    
    public string DisplayName => T.t("Previous Search");
    
    public string LabelField => "Query";
    
    public string Color => "#136598";
    
    public string Icon => "search";
    
    public CardContent CompactView(Node node) =>
      UI.CardContent(UI.Header(this, node, links:DefaultRoutes.SearchFor(GetRequest(node))), null)
    ;
      
    public async Task<CardContent> PreviewAsync(Node node, Parameters state)
    {
      var card = UI.Header(this, node, links: DefaultRoutes.SearchFor(GetRequest(node)));
      return UI.CardContent(card, null);
    }
        
    public async Task<IComponent> ViewAsync(Node node, Parameters state)
    {
      Router.Navigate(DefaultRoutes.SearchFor(GetRequest(node)));
      // Navigation has already started, so no component is returned.
      return null;
    }

    static SearchRequest GetRequest(Node node)
    {
      // Only the Query value is copied from the node. Other request settings keep whatever the
      // constructor gives them.
      var request = new SearchRequest("");

      request.Query = new SearchQuery();
      request.Query.Value = node.GetString("Query");
      return request;
    }

    public static HTMLSpanElement GetSearchText(string label, string prefix = "")
    {
      var span = SPAN();
      if (string.IsNullOrWhiteSpace(label))
        return span;

      if (!string.IsNullOrWhiteSpace(prefix))
        span.appendChild(Span(_("pl-1", text: prefix)));

      // RemoveEmptyEntries drops runs of spaces, so "a  b" yields two words. Each word becomes its
      // own padded span, appended in order.
      foreach (var word in label.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (UID128.LooksValid(word) && UID128.IsValid(word))
        {
          UID128 uid = new UID128(word);
          var nodeSpan = Span(_("pl-1"));
          span.appendChild(nodeSpan);

          // The placeholder span is appended before the asynchronous style and label lookups
          // finish. This keeps the node label at its word's position even though it is filled in
          // later.
          NodeRenderer.GetNodeStyle(uid, view =>
          {
            API.Aggregated.GetNodeLabel(uid, view.LabelField, (string s) =>
            {
              var t = SPAN(
                I(_(FontAwesome.AppendStyle(view.Icon))),
                Span(_("pl-2", text: s))
              );
              t.style.color = view.Color;
              nodeSpan.appendChild(t);
            }, true);
          });
        }
        else
        {
          span.appendChild(Span(_("pl-1", text: word)));
        }
      }
      return span;
    }

    public static async Task ForgetRequest(UID128 uid, Action onDestroy)
    {
      // The toast and onDestroy, which may be null, run only after the delete request completes.
      var req = REQ.New("search", "forget", "searchquery", (string)uid);
      await req.DeleteAsync();
      Toast().Success(T.t("Search removed from your history 🔥"));
      onDestroy?.Invoke();
    } 
  }
}
