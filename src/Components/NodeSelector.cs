/*
 * Builds a two-part picker: an upper list that shows the node UIDs in an observable list as
 * labelled buttons with remove controls, and a lower search area whose hits can be added to that
 * same list. The constructor links both parts through a refreshSearch delegate, which each
 * dropdown change replaces when it rebuilds the search. Every query excludes UIDs already selected
 * or passed in hideFromResults. Hits rendered since the last search are remembered so that
 * removing one from the selection can show its row again.
 */
using H5;
using H5.Core;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik.Components
{
	using UI = Tesserae.UI;

	public sealed class NodeSelector : IComponent
	{
		private readonly string _customNoSelectedItemsMessage;
		private readonly ReadOnlyArray<UID.UID128> _hideFromResults;
		private readonly bool _refreshSearchOnRemove;
		/// <summary>
		/// Maps each hit rendered since the last search to its row, keyed by UID, so that a removal
		/// can show a faded row again without rerunning the search.
		/// </summary>
		private readonly Dictionary<UID.UID128, IComponent> _renderedResultsAddedToListSinceLastSearch;
		private readonly Stack _container;

        /// <param name="noSelectedItemsMessage">Will default to "No item selected".</param>
		public NodeSelector(ObservableList<UID.UID128> selected, ReadOnlyArray<string>? onlyNodeTypes = null, ReadOnlyArray<string>? alreadySelectedNodeTypes = null, ReadOnlyArray<UID.UID128>? hideFromResults = null, bool refreshSearchOnRemove = false, string? selectedItemsTitle = null, string? noSelectedItemsMessage = null, string? searchTitle = null, string? nodeTypeDropdownLabel = null)
		{
			_customNoSelectedItemsMessage = noSelectedItemsMessage;
			_hideFromResults = hideFromResults;
			_refreshSearchOnRemove = refreshSearchOnRemove;
			_renderedResultsAddedToListSinceLastSearch = new Dictionary<UID.UID128, IComponent>();

			IComponent nodeTypeDropDown;
			IComponent renderedSearch;
			Action refreshSearch;
			// With exactly one allowed type there is nothing to choose, so the dropdown becomes an
			// empty element and the search is built once; null or several types take the dropdown
			// path.
			if (onlyNodeTypes is not null && onlyNodeTypes.Length == 1)
			{
				nodeTypeDropDown = UI.Raw();
				(renderedSearch, refreshSearch) = RenderSearch(selected, new[] { onlyNodeTypes[0] });
			}
			else
			{
				nodeTypeDropdownLabel = !string.IsNullOrWhiteSpace(nodeTypeDropdownLabel) ? nodeTypeDropdownLabel : T.t("Data type:");
				var typesDropdown = Mosaik.UI.NodeTypesMultiSelectDropdown(onlyNodeTypes, alreadySelectedNodeTypes, true);
				nodeTypeDropDown = UI.Label(nodeTypeDropdownLabel).Inline().SetContent(typesDropdown.PL(8)).PL(15).PT(8).PB(8);
				// No-op placeholder until Defer first renders; each dropdown change rebuilds the
				// search and replaces this delegate with that search's trigger.
				refreshSearch = () => { };
				renderedSearch = UI.Defer(typesDropdown.AsObservable(), (ReadOnlyArray<string> nodeTypes) =>
				{
					var (r, s) = RenderSearch(selected, nodeTypes);
					refreshSearch = s;
					return r.AsTask();
				});
			}

			selectedItemsTitle = !string.IsNullOrWhiteSpace(selectedItemsTitle) ? selectedItemsTitle : T.t("Selected Data");
			searchTitle = !string.IsNullOrWhiteSpace(searchTitle) ? searchTitle : T.t("Search For Data");
			// RenderSelected is given a lambda that reads refreshSearch when it is called, so it
			// always reaches the latest search rather than the placeholder.
			_container = UI.Stack().S().Children(
				UI.HorizontalSeparator(UI.TextBlock(selectedItemsTitle).SemiBold()).Left(),
				RenderSelected(selected, () => refreshSearch()),
				UI.HorizontalSeparator(UI.TextBlock(searchTitle).SemiBold()).Left().PT(16),
				nodeTypeDropDown,
				renderedSearch.Height(100.px()).Grow(1).WS().PL(15)
			);
		}

		private (IComponent, Action) RenderSearch(ObservableList<UID.UID128> uids, ReadOnlyArray<string> nodeTypes)
		{
			// An empty type list shows a message and returns a no-op refresh instead of building a
			// search area.
			if (!nodeTypes.Any()) return (UI.TextBlock(T.t("No data type selected")), () => { });

			var s = Mosaik.UI.SearchArea(true)
				.OnSearch((SearchRequest sr) =>
				{
					// Cleared at the start of each search because rows from earlier results are no
					// longer on screen.
					_renderedResultsAddedToListSinceLastSearch.Clear();
					// Exclusions are rebuilt on every search from the current list. For example,
					// selected {A, B} and hideFromResults {C} exclude A, B and C.
					sr
						.SetBeforeTypesFacet(nodeTypes.ToArray())
						.WithExcludeUIDs(uids.Concat(_hideFromResults ?? Array.Empty<UID.UID128>()).ToArray());
				})
				.Renderer(r => r
					.WithoutRanking()
					.WithCardCustomizer(new Action<Node, CardContent>((node, card) => { card.Body = UI.Raw(); }))
					.WithCustomizedRenderer((searchHit, renderedSearchResult) =>
					{
						var item = UI.HStack();
						var card = UI.Button()
							.Tooltip(T.t("Select this item"))
							.SetIcon(UIcons.Add)
							.OnClick(() =>
							{
								// The row is faded rather than removed, so it can be shown again
								// if this UID is removed from the selection before the next
								// search.
								uids.Add(searchHit.Node.UID);
								item.Fade();
							});
						item.Children(card, renderedSearchResult.Grow(1)).WS();
						// A later render of the same hit overwrites the earlier row for that UID.
						_renderedResultsAddedToListSinceLastSearch[searchHit.Node.UID] = item;
						return new ReplacedResult(item, renderedSearchResult);
					}, true)
				)
				.S();

			return (s, () => s.TriggerSearch());
		}

		private IComponent RenderSelected(ObservableList<UID.UID128> uids, Action refresh)
		{
			var renderedList = RenderUIDsAsLabels(uids, (uid, button) =>
				UI.HStack()
					.Children(
						button,
						UI.Button().Tooltip(T.t("Remove from selected list")).SetIcon(UIcons.Trash).OnClick(() =>
						{
							uids.Remove(uid);

							// When refreshSearchOnRemove is set, the search reruns and the removed
							// UID can reappear because it is no longer excluded. Otherwise only a
							// row faded during the current search is shown again, and a UID
							// selected before that search stays absent until the next one.
							if (_refreshSearchOnRemove)
							{
								refresh();
							}
							else
							{
								if (_renderedResultsAddedToListSinceLastSearch.TryGetValue(uid, out var rendered))
								{
									rendered.Show();
								}
							}
						})
					)
			, _customNoSelectedItemsMessage);

			return renderedList;
		}

		/// <param name="customNoSelectedItemsMessage">Will default to "No item selected".</param>
		public static IComponent RenderUIDsAsLabels(ObservableList<UID.UID128> uidsObservable, Func<UID.UID128, IComponent, IComponent>? renderCustomiser = null, string? customNoSelectedItemsMessage = null, IComponent? loadMessage = null)
		{
			// Defer re-renders whenever the list changes. An empty list shows the custom or
			// default message without calling the API.
			return UI.Defer(uidsObservable, async (IReadOnlyList<UID.UID128> uids) =>
			{
				if (uids.Count == 0)
				{
					var customNoSelectedItemsMessage2 = !string.IsNullOrWhiteSpace(customNoSelectedItemsMessage) ? customNoSelectedItemsMessage : T.t("No item selected");
					return UI.TextBlock(customNoSelectedItemsMessage2).Padding("8px 32px 10px");
				}

				// Types are fetched in one batch, then labels are fetched with one call per type,
				// using that type's label field. As a result, buttons come out grouped by type
				// rather than in list order.
				var uidToTypeAndLabel = await API.Aggregated.GetNodesTypesAsync(uids.ToArray());
				var renderedButtonsList = new List<IComponent>();
				foreach (var typeGroup in uidToTypeAndLabel.GroupBy(kv => kv.Value))
				{
					var typeStyle = NodeRenderer.GetStyle(typeGroup.Key);
					var uidToLabel = await API.Aggregated.GetMultipleNodeLabelsAsync(typeGroup.Select(kv => kv.Key).ToArray(), typeStyle.LabelField, true);

					foreach (var kv in uidToLabel)
					{
						var button = UI.Button(kv.Value).NoWrap().Ellipsis().MaxWidth(200.px()).TextLeft().SetIcon(typeStyle.Icon, typeStyle.Color).P(0).Margin(0.px());
						// The customiser wraps each button, for example adding the remove control;
						// without one, the plain button is used.
						renderedButtonsList.Add(renderCustomiser?.Invoke(kv.Key, button) ?? button);
					}
				}

				return UI.HStack()
					.Wrap()
					.Children(renderedButtonsList.ToArray())
					.MaxWidth(100.percent())
					as IComponent;
			}, loadMessage).MinHeight(40.px());
		}

		public HTMLElement Render() => _container.Render();
	}
}
