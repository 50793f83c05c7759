/*
 * Renders _Repository nodes with a custom title that shows the Owner and Name fields separated by
 * an arrow icon. Both the compact and preview headers use this title. The preview body is a pivot
 * with two tabs filled from graph queries: the issues linked to the repository, and the users who
 * created those issues. ViewAsync sizes the preview to 80% of the viewport and merges it.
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
  internal sealed class _RepositoryRenderer : INodeRenderer
  {
    /// <summary>
    /// Compile-time constant with the same value as NodeType, for use where no renderer instance is
    /// at hand.
    /// </summary>
    public const string NodeTypeStatic = "_Repository";
    public string NodeType => "_Repository";
    
    public string DisplayName => T.t("Repository");
    
    public string LabelField => "Name";
    
    public string Color => "#08335E";
    
    public string Icon => "book";
    
    public CardContent CompactView(Node node) =>
      UI.CardContent(UI.Header(this, node, title:CreateTitle(node)), null)
    ;
    
    Stack CreateTitle(Node node) => HStack().WS<Stack>().AlignItemsCenter().Children<Stack>(
      Tesserae.UI.Icon(FontAwesome.AppendStyle(Icon), Color).PR<Icon>(8),
      TextBlock(node.GetString("Owner")).SemiBold().Primary().PR<TextBlock>(8),
      Tesserae.UI.Icon(UIcons.AngleSmallRight, UIconsWeight.Regular, TextSize.Small, "var(--tss-secondary-foreground-color)").PR<Icon>(8),
      TextBlock(node.GetString("Name")).SemiBold().Primary()
    );
      
    public async Task<CardContent> PreviewAsync(Node node, Parameters state)
    {
      var card = UI.Header(this, node, title: CreateTitle(node));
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
      Pivot piv = Pivot();
      // Each tab's content is passed as a lambda that builds the Neighbors component, not as a
      // component that is already built.
      piv.Pivot(
        "issues", UI.PivotTitle("Issues"), ()=> UI.Neighbors(async () =>
        {
          var query = API.Query.StartAt(node.UID).Out("_Issue", "_RepositoryOf").TakeAll();
          var res = await query.GetUIDsAsync();
          return res;
        }, limitToOntologyKeys: new string[] { "_Issue" }).S<Neighbors>(),
        true
      );
      piv.Pivot(
        "users", UI.PivotTitle("Users"), ()=> UI.Neighbors(async () =>
        {
          // Makes two hops. It goes from the repository to its issues over _RepositoryOf, then
          // from each issue to its creator over _IssueCreatedBy. The Users tab therefore lists the
          // people who opened issues in this repository.
          var query = API.Query.
            StartAt(node.UID).
            Out("_Issue", "_RepositoryOf").
            Out("_IssueUser", "_IssueCreatedBy").
            TakeAll();
          var res = await query.GetUIDsAsync();
          return res;
        }, limitToOntologyKeys: new string[] { "_IssueUser" }).S<Neighbors>(),
        true
      );
      return piv.S<Pivot>();
    }
  }
}
