/*
 * Builds the People page: a hub header with an "All" link and an icon-only filter button, above a
 * search area that only returns contact nodes. The known contact sources are fetched in the
 * background. They appear as a grouped, toggleable list in a tooltip on the filter button. Two
 * hash sets captured by closures hold the source state, and each toggle re-runs the search so the
 * query reads the current set. Static helpers replace each search hit with a contact card and fill
 * the contacts sidebar with Organizations and People entries.
 */
using System;
using H5.Core;
using Mosaik.Core;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;

namespace Mosaik.Components
{
	public class PeopleView: IComponent
	{
		/// <summary>
		/// Built once in the constructor; Render only renders this stored component.
		/// </summary>
		readonly IComponent _container;

		public PeopleView()
		{
			// The same button instance goes into the header and into CreateSearchArea, so the
			// source selector tooltip attaches to the visible filter button.
			var btnSelectSources = UI.Class(UI.Button("")
				.SetIcon(IconNames.Filter)
				, "space-command-icon-only")
				.NoMinSize();

			_container = UI.HubStack(
					T.t("People"),
					"#/contacts",
					"#/",
					new IComponent[] { UI.HubTitle("All", "#/contacts/people") },
					new IComponent[] { btnSelectSources })
				.S()
				.Section(CreateSearchArea(btnSelectSources), true);
		}

		public HTMLElement Render()
		{
			return _container.Render();
		}

		IComponent CreateSearchArea(Button btnSelectSources)
		{
			// Shared by the search callback, the background loader and every toggle handler;
			// comparing the two set sizes decides whether any source filter is applied.
			var selectedSources = new HashSet<string>();
			var allSources = new HashSet<string>();

			var sa = UI.SearchArea(true)
				.OnSearch(sr =>
				{
					sr.SetBeforeTypesFacet("_Contact");

					// When the sets are the same size (all selected, or both still empty before
					// loading), no source facet is added. With 3 sources and 2 selected, the facet
					// lists those 2. Deselecting every source still adds the facet, with no
					// values.
					if (selectedSources.Count != allSources.Count)
					{
						sr.SetValueFacet("_Contact.Source", invert: false, or: false, specifyAllPossibleValues: true, selectedSources.ToArray());
					}
				})
				.NoFacets()
				.SearchBox(sb => sb.SearchAsYouType()
					.NoSuggestions()
					.Placeholder(T.t("Search all contacts")))
				.Renderer(r => r.WrapResults()
					.WithoutRanking()
					.WithResultsPerPage(50)
					.WithCustomizedRenderer(
						(hit, card) => CustomizeCard(hit, card, r), true));

			// Tooltip body: 400 wide, at most half the viewport high, scrolling vertically.
			var sourcesSelectorContainer = ScrollBar.ScrollY(UI.VStack().W(400).MaxHeight(50.vh()));

			// Not awaited; searches run without a source facet until the sets are filled.
			Task.Run(async () =>
			{
				var sources = await Mosaik.API.Contacts.ListContactSources();

				// With no sources both sets stay empty, so no source facet is ever applied.
				if (!sources.Any())
				{
					sourcesSelectorContainer.Collapse();
					return;
				}

				// Both sets get every source, so initially everything is selected and no facet
				// applies.
				foreach (var s in sources)
				{
					allSources.Add(s);
				}

				foreach (var s in sources)
				{
					selectedSources.Add(s);
				}

				sourcesSelectorContainer.Clear();
				// Groups by the text before the first space; "Mail Work" and "Mail Home" share a
				// "Mail" header, whose icon and name come from GetSourceDisplay.
				sourcesSelectorContainer.Children(sources.GroupBy(s => s.Split(' ').First()).Select(sg =>
				{
					var sd = Sources.GetSourceDisplay(sg.Key);
					return UI.VStack()
						.PB(8)
						.Children(
							UI.HStack()
								.WS()
								.AlignItemsCenter()
								.PT(4)
								.PB(4)
								.PL(4)
								.Children
								(
									sd.IconOrImageCompoinent()
										.W(16)
										.H(16),
									UI.TextBlock(sd.DisplayName)
										.SmallPlus()
										.SemiBold()
										.Ellipsis()
										.PL(8)
										.Grow(1)
										.W(10)
								),
							sg.Select(s =>
						{
							// Re-evaluated on Refresh, showing a filled circle for selected
							// sources and an outline for the rest.
							var selectionCircle = UI.Defer(() =>
								UI.If(selectedSources.Contains(s),
									UI.Icon("fas fa-circle", TextSize.SmallPlus, Theme.PrimaryBackgroundColor),
									UI.Icon("far fa-circle", TextSize.SmallPlus, Theme.PrimaryBackgroundColor)).AsTask()
								);

							return UI.HStack()
								.WS()
								.PT(4)
								.Children
								(
									UI.Button("")
										.WS()
										.LessPadding()
										.ReplaceContent(UI.HStack()
											.WS()
											.Children
											(
												selectionCircle,

												UI.TextBlock(s)
													.TextLeft()
													.PL(8)
													.Grow(1)
													.W(10)
													.Ellipsis()
											)
											.AlignItemsCenter()
										)
										.OnClick((_, e) =>
										{
											// Keeps the click from triggering default behaviour or
											// reaching enclosing elements.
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
											// Only this row's circle is redrawn; other rows keep
											// their state.
											selectionCircle.Refresh();

											// Re-running the search makes OnSearch rebuild the
											// facet from the updated set.
											sa.TriggerSearch();
										}, true)
								);
						})
						);
				}));
			}).FireAndForget();

			btnSelectSources.Tooltip(sourcesSelectorContainer, true, placement: TooltipPlacement.Bottom);

			return sa;
		}

		internal static ReplacedResult CustomizeCard(SearchHit hit, RenderedSearchResult renderedSearchResult, SearchRenderer renderer)
		{
			// Copies node fields into a ContactData; Metadata is null when the node has no such
			// property.
			var cd = new ContactData()
			{
				UID = hit.Node.UID,
				Email = hit.Node.GetString("Email"),
				FirstName = hit.Node.GetString("FirstName"),
				LastName = hit.Node.GetString("LastName"),
				CanonicalName = hit.Node.GetString("CanonicalName"),
				DisplayName = hit.Node.GetString("DisplayName"),
				Metadata = hit.Node.HasOwnProperty("Metadata") ? hit.Node["Metadata"].As<Dictionary<string, string>>() : null
			};

			// Clicking the card opens the node page with return-to=people appended.
			var card = ContactsView.RenderContact(cd, uid => Router.Navigate(DefaultRoutes.Node(uid) + "?return-to=people"));
			var element = card.Render();
			// The card is rendered here so its element can be made draggable within the results
			// container.
			RenderedSearchResult.MakeDraggable(element, hit.Node, renderer.ResultsContainer);

			return new ReplacedResult(card, renderedSearchResult);
		}

		/// <summary>
		/// Replaces the contacts section's children with two entries; each registered callback
		/// marks its entry selected when the URL hash contains its route.
		/// </summary>
		internal static void LoadSidebar(SidebarNav contactsNav, App.Sidebar.RefreshTracker sidebarRefreshSelectionItems)
		{
			var orgNav = new SidebarNav("PEOPLE_VIEW_ORGS", "fi-rr-building", T.t("Organizations"), false)
				.OnClick(() => Router.Navigate("#/contacts/organizations"));
			var peopleNav = new SidebarNav("PEOPLE_VIEW_PEOPLE", "fi-rr-user", T.t("People"), false)
				.OnClick(() => Router.Navigate("#/contacts/people"));

			sidebarRefreshSelectionItems.Add(()=>orgNav.IsSelected = window.location.hash.Contains("#/contacts/organizations"));
			sidebarRefreshSelectionItems.Add(()=>peopleNav.IsSelected = window.location.hash.Contains("#/contacts/people"));

			contactsNav.Clear();
			contactsNav.Add(orgNav);
			contactsNav.Add(peopleNav);
		}
	}
}
