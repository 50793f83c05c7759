/*
 * Builds the organizations page: a hub header whose tag button opens a tooltip listing contact
 * sources, above a search area limited to organization nodes. Two sets shared by the search
 * callback and the tooltip's click handlers track the known sources and the selected ones. Sources
 * are loaded in a background task, all start selected, and clicking a source toggles it, redraws
 * its marker and searches again. Each result card is replaced by the organization rendering from
 * ContactsView, made draggable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Components;

public class OrganizationsView : IComponent
{
	readonly IComponent _container;

	public OrganizationsView()
	{
		var btnSelectSources = UI.Button("").SetIcon(UIcons.Tag).Class("space-command-icon-only").NoMinSize();

		_container = UI.HubStack(
							T.t("Organizations"), "#/contacts", "#/", UI.HubTitle("All", "#/contacts/organizations"), btnSelectSources)

							.Section(CreateSearchArea(btnSelectSources))
							;
	}

	public H5.Core.dom.HTMLElement Render()
	{
		return _container.Render();
	}

	IComponent CreateSearchArea(Button btnSelectSources)
	{
		var selectedSources = new HashSet<string>();
		var allSources = new HashSet<string>();

		var sa = UI.SearchArea(true)
		.OnSearch(sr =>
		{
			sr.SetBeforeTypesFacet(new string[] { Concepts._Organization });
			// A source facet is added only when the selection differs from the full set. With 3
			// known sources and 1 deselected, 2 != 3, so the facet lists the 2 selected ones;
			// before loading finishes both sets are empty and equal, so no facet is added.
			if (selectedSources.Count != allSources.Count)
			{
				sr.SetValueFacet(Concepts._Organization + "." + nameof(OrganizationData.Source), false, false, true, selectedSources.ToArray());
			}
		})
		.NoFacets()
		.SearchBox(sb => sb.SearchAsYouType().NoSuggestions().Placeholder(T.t("Search all organizations")))
		.Renderer(r =>
		{
			r.WrapResults()
			.WithResultsPerPage(50)
			.WithCustomizedRenderer((hit, card) => CustomizeCard(hit, card, r), customizeOnlyOnRender: true);

		});

		var sourcesSelectorContainer = UI.VStack().W(400).MaxHeight(50.vh()).ScrollY();

		// Runs without being awaited, so the search area is returned and can search before the
		// sets are filled.
		Task.Run(async () =>
		{
			var sText = await Mosaik.API.Contacts.ListContactSources();
			var s = sText.ToArray();

			// With no sources at all, the selector container is collapsed.
			if (!s.Any())
				sourcesSelectorContainer.Collapse();
			else
			{
				foreach (var src in s)
				{
					allSources.Add(src);
				}

				foreach (var src in s)
				{
					selectedSources.Add(src);
				}

				sourcesSelectorContainer.Clear();
				// Sources are grouped by their first space-separated word, so "Mail a" and "Mail
				// b" share a "Mail" header, drawn from that key's source display, with one row per
				// full source name.
				sourcesSelectorContainer.Children(s.GroupBy(s => s.Split(' ').First()).Select(sg =>
				{
					var source = Sources.GetSourceDisplay(sg.Key);
					return UI.VStack().PB(8).Children(
						UI.HStack().AlignItemsCenter().PT(4).PB(4).PL(4).WS().Children(
								source.IconOrImageCompoinent(true ).W(16).H(16),
								UI.TextBlock(source.DisplayName).SmallPlus().SemiBold().Grow(1).W(10).PL(8).Ellipsis()
							),
						sg.Select(s =>
						{
							// The circle is deferred so Refresh re-evaluates Contains, showing a
							// filled circle for a selected source and an outline otherwise.
							var selectionCircle = UI.Defer(async () =>
							{
								return UI.If(selectedSources.Contains(s),
									UI.Icon("fas fa-circle", TextSize.SmallPlus, "var(--tss-primary-background-color)"),
									UI.Icon("far fa-circle", TextSize.SmallPlus, "var(--tss-primary-background-color)")
									);
							});
							return UI.HStack().WS().PT(4)
							.Children(UI.Button("").WS().LessPadding().ReplaceContent(
								UI.HStack().WS().AlignItemsCenter().Children(
									selectionCircle,
									UI.TextBlock(s).TextLeft().PL(8).W(10).Grow(1).Ellipsis()
								)
							).OnClick((cb, e) =>
							{
								// Stops the default action and the event's bubbling so the click
								// is handled only as a toggle.
								e.preventDefault();
								e.cancelBubble = true;
								if (!selectedSources.Contains(s))
								{
									selectedSources.Add(s);
								}
								else
								{
									selectedSources.Remove(s);
								}

								selectionCircle.Refresh();
								sa.TriggerSearch();
							}));
						})
					);
				}));
			}

		}).FireAndForget();

		btnSelectSources.Tooltip(sourcesSelectorContainer, true);

		return sa;

	}
	ReplacedResult CustomizeCard(SearchHit hit, RenderedSearchResult card, SearchRenderer renderer)
	{
		// The OrganizationData carried on the hit is filled in from the node's properties before
		// rendering.
		var od = H5.Script.Get<OrganizationData>(hit, "OrganizationData");
		od.UID = hit.Node.UID;
		od.Domain = ((NodeOrEdge)hit.Node).GetString(nameof(OrganizationData.Domain));
		od.Name = ((NodeOrEdge)hit.Node).GetString(nameof(OrganizationData.Name));
		od.Metadata = ((NodeOrEdge)hit.Node).UnsafeGetAs<Dictionary<string, string>>(nameof(OrganizationData.Metadata));

		// Clicking an organization opens its node route with a return-to=orgs query.
		var c = ContactsView.RenderOrganization(od, uid =>
		Router.Navigate(DefaultRoutes.Node(uid) + "?return-to=orgs")
		);

		RenderedSearchResult.MakeDraggable(c.Render(), hit.Node, renderer.ResultsContainer);
		// The rendered organization replaces the default card's content.
		return new ReplacedResult(c, card);
	}
}
