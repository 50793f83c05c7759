/*
 * Renders a horizontal bar of search filters ("facets") for a search request and reports filter
 * changes through the onFacetsChanged callback. UpdateFacets clears the bar and then either
 * fetches at once or waits until the bar is mounted. UpdateFacetsAsync posts the request to the
 * search facets endpoint, renders one component per facet, and builds the handlers for the filter
 * menu and the visible-filters popup. Edits made inside a facet go through UpdateApply, which
 * notifies after the facet's tooltip closes. Saved filters live on the server, "kept" filters live
 * in a static dictionary keyed by lock key, and hidden facet keys live in a static set persisted
 * in user storage.
 */
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Core;
using Mosaik.Core.Shared;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.Schema;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Helpers
{
	public class FacetsRenderer : IComponent
	{
		private readonly Button _btnFilters;
		private readonly Button _btnClearSelection;
		private readonly Button _btnConfigureVisibleFilters;
		private readonly Stack _container;
		private readonly SortableStack _facetsParent;
		/// <summary>
		/// These three handlers are replaced by each completed fetch; the button lambdas read the
		/// field at click time, so a click always runs the latest version.
		/// </summary>
		private Action _onFiltersClick;
		private Action _onClearSelection;
		private Action _onConfigureVisibleFilters;

		public HTMLElement Render() => _container.Render();

		public bool IsEmpty { get; internal set; }

		internal static readonly string GlobalLockKey = "-global-search-";
		/// <summary>
		/// Shared counter that gives each instance a distinct "facets-N" id, which the constructor
		/// uses as the lock key when the caller passes none.
		/// </summary>
		private static int _facetsId = 0;
		/// <summary>
		/// Shared by every instance. An entry means the filters for that lock key are kept;
		/// RenderFacets shows the lock icon while the entry exists, and ResetFacets and
		/// LockUnlockFacets remove it.
		/// </summary>
		internal static readonly Dictionary<string, SavedFacets> LockedFacets = new Dictionary<string, SavedFacets>();
		/// <summary>
		/// Baseline clone taken before the facets are rendered; IsRequestChanged compares it with
		/// _request, which is the live object the facet components edit.
		/// </summary>
		private SearchRequest _originalRequest;
		private SearchRequest _request;
		private Func<Facets.IFacetRenderer, bool> _shouldShowFacet = s => true;
		private double _searchInputTimeout = -1;
		private readonly Action<SearchRequest> _onFacetsChanged;
		private List<Facets.IFacetRenderer> _parsedFacets;
		/// <summary>
		/// Fetch deferred by UpdateFacets while the bar is not mounted; the WhenMounted hook on
		/// _facetsParent runs it, and a later UpdateFacets call replaces it, so only the newest
		/// parameters are used.
		/// </summary>
		private Action _updateFacets;
		private string _facetsLockKey;
		private FacetsResult _facetResults;
		/// <summary>
		/// Loaded once per process from user storage and shared by all instances.
		/// RenderFacetHideDisplay edits it in place, and the configure popup writes it back when it
		/// closes.
		/// </summary>
		private static HashSet<string> _hiddenFacets = UserStorage.Get<HashSet<string>>("HiddenFacetsSerialized") ?? new HashSet<string>();
		/// <summary>
		/// Baseline that the Clear menu action resets to. It is set by WithInitialRequest and
		/// cloned on every use, so it is never edited.
		/// </summary>
		private SearchRequest _requestToClearTo;

		public FacetsRenderer(Action<SearchRequest> onFacetsChanged, string facetsLockKey)
		{
			_onFacetsChanged = onFacetsChanged;
			IsEmpty = true;
			var id = $"facets-{_facetsId++}";
			// The WhenMounted hook runs any fetch that UpdateFacets stored while the bar was off
			// screen.
			_facetsParent = new SortableStack(Stack.Orientation.Horizontal)
					.Class("facets-bar")
					.AlignItemsCenter()
					.ScrollX()
					.WhenMounted(() =>
					{
						_updateFacets?.Invoke();
					});

			_btnFilters = UI.Button("")
					.SetIcon(UIcons.FilterList)
					.Collapse()
					.OnClick(() => _onFiltersClick.Invoke());

			_btnClearSelection = UI.Button("")
					.SetIcon(UIcons.FilterListX)
					.Collapse()
					.OnClick(() => _onClearSelection.Invoke());

			_btnConfigureVisibleFilters = UI.Button("")
					.SetIcon(UIcons.EditAlt)
					.Tooltip(T.t("Choose which filters to show"))
					.OnClick(() => _onConfigureVisibleFilters.Invoke());

			_container = UI.HStack().WS().AlignItemsCenter().PB(8)
					.Children(
					_btnClearSelection,
						_btnFilters,
						_facetsParent.W(10).Grow(),
						_btnConfigureVisibleFilters
					);

			// A null or empty key falls back to the generated id, so _facetsLockKey is never null
			// after construction, and instances built without a key never share a lock entry.
			_facetsLockKey = string.IsNullOrEmpty(facetsLockKey) ? id : facetsLockKey;

			Tutorial.RegisterTip(UserTips.ConfigureFacetsTip, _btnConfigureVisibleFilters, TutorialItem.Tooltip(T.t("Filter Configuration"), T.t("Fine-tune your filter settings to optimize your experience. Click here to configure which filters are displayed, ensuring you see what's most relevant. You can also drag filters around to re-order them.")));
		}

		/// <summary>
		/// Hides the bar and forgets both requests. IsEmpty stays true until a fetch finishes and
		/// sets it to false.
		/// </summary>
		public void Clear()
		{
			IsEmpty = true;
			_container.Collapse();
			_facetsParent.Clear();
			_btnFilters.Collapse();
			_btnClearSelection.Collapse();
			_request = null;
			_originalRequest = null;
		}

		public FacetsRenderer WithFacetsFilter(Func<Facets.IFacetRenderer, bool> filter)
		{
			// Passing null restores the accept-all filter. The filter applies from the next
			// RenderFacets call onward.
			_shouldShowFacet = filter ?? (f => true);
			return this;
		}

		public void UpdateFacets(
			string[] extraPath,
			int hitsCount,
			SearchRequest request,
			Dictionary<string, string> headers,
			Action<SearchStats> updateStats,
			CancellationToken cancellationToken)
		{
			// Clearing first removes the old facets at once, instead of leaving them visible until
			// the new fetch returns.
			Clear();

			if (UI.IsMounted(_facetsParent))
			{
				UpdateFacetsAsync(extraPath, hitsCount, request, headers, updateStats, cancellationToken).FireAndForget();
				// A fetch started now makes any stored deferred fetch obsolete, so it is dropped.
				_updateFacets = null;
			}
			else
			{
				_updateFacets = () => UpdateFacetsAsync(extraPath, hitsCount, request, headers, updateStats, cancellationToken).FireAndForget();
			}
		}

		private async Task UpdateFacetsAsync(string[] extraPath, int hitsCount, SearchRequest request, Dictionary<string, string> headers, Action<SearchStats> updateStats, CancellationToken cancellationToken)
		{
			// _request keeps the caller's object itself, not a copy, so facet edits change the
			// caller's request. The clone is the unchanged baseline.
			this._request = request;
			this._originalRequest = request.Clone();

			var facets = await REQ
					.New("search")
					.AppendPath(extraPath)
					.AppendPath("facets")
					.WithBody(request)
					.WithCancellationToken(cancellationToken)
					.WithHeaders(headers)
					.PostAsync<FacetsResult>();

			// If the token was cancelled while the post was in flight, this throws before the
			// stale result can be rendered.
			cancellationToken.ThrowIfCancellationRequested();

			// hasFacets is true only when at least one facet component was actually rendered.
			var hasFacets = RenderFacets(request, hitsCount, facets);

			if (hasFacets)
			{
				Tutorial.RegisterTip(UserTips.UseFacetsTip, _facetsParent, TutorialItem.Tooltip(T.t("Narrow Down Your Search"), T.t("Pinpoint your search results precisely with powerful filters. Use these options to narrow down your search and locate what you need.")));
			}

			// Set even when nothing was rendered, because a fetch did complete.
			IsEmpty = false;

			updateStats?.Invoke(facets.Stats);

			// Each handler is created by the first popup through ??= and then reused by later
			// popups opened from the same fetch.
			Action onCollapsed = null;
			Action onCollapsedEmpty = null;

			_onFiltersClick = () =>
			{
				var btnSave = UI.Button(T.t("Save Filter")).SetIcon(UIcons.Disk).TextLeft().NoWrap();
				var btnLoad = UI.Button(T.t("Load Filter")).SetIcon(UIcons.FolderOpen).TextLeft().NoWrap();
				var btnLock = UI.Button(_facetsLockKey != null && LockedFacets.ContainsKey(_facetsLockKey) ? T.t("Release Filters") : T.t("Keep Filters")).SetIcon(LockedFacets.ContainsKey(_facetsLockKey) ? "fi fi-rr-lock" : "fi fi-rr-unlock").TextLeft().NoWrap();
				var btnClear = UI.Button(T.t("Clear")).SetIcon(UIcons.Eraser).TextLeft().NoWrap();

				var anySelected = false;

				// A facet counts as selected only when it is among the active facets and the
				// request holds at least one entry for it without ApplyBefore. For Type, any
				// selected type counts.
				if (this._request != null && _facetResults.ActiveFacets != null && _facetResults.ActiveFacets.Any())
				{
					foreach (var item in _facetResults.ActiveFacets)
					{
						if (item.Key == "Type")
						{
							if (_request.TypesFacet != null && _request.TypesFacet.Any())
							{
								anySelected = true;
								break;
							}
						}
						else
						{
							if (_request.TimeFacets.TryGetValue(item.Key, out var _tf) && !_tf.ApplyBefore)
							{
								anySelected = true;
								break;
							}

							if (_request.RelatedFacets.TryGetValue(item.Key, out var _rf) &&
								 _rf.Any(rf => !rf.ApplyBefore))
							{
								anySelected = true;
								break;
							}

							if (_request.ValueFacets.TryGetValue(item.Key, out var _vf) &&
								 _vf.Any(vf => !vf.ApplyBefore))
							{
								anySelected = true;
								break;
							}
						}
					}
				}

				// Counts how many of the four menu buttons will show. Clear and Save count as two,
				// Load and Lock as one each. Example: nothing selected, no rendered facets and no
				// lock entry gives 4 - 2 - 1 - 1 = 0, so no menu opens.
				var validFilterManipulation = 4;

				if (anySelected)
				{
					btnClear.Show();
					btnSave.Show();
				}
				else
				{
					btnClear.Collapse();
					btnSave.Collapse();
					validFilterManipulation -= 2;
				}

				if (!hasFacets)
				{
					btnLoad.Collapse();
					validFilterManipulation -= 1;
				}

				if (_facetsLockKey != null)
				{
					// The lock button also shows when the key is already locked, so kept filters
					// can be released even with nothing selected.
					if (anySelected || LockedFacets.ContainsKey(_facetsLockKey))
					{
						btnLock.Show();
					}
					else
					{
						btnLock.Collapse();
						validFilterManipulation -= 1;
					}
				}
				else
				{
					btnLock.Collapse();
					validFilterManipulation -= 1;
				}

				if (validFilterManipulation > 0)
				{
					var stack = UI.VStack().Children(
						btnLock.W(200),
							btnSave.W(200),
							btnLoad.W(200),
							btnClear.W(200)
					);

					// ShowFor returns a hide action, which each button calls before it does its
					// own work.
					Tippy.ShowFor(
								_btnFilters,
								stack,
								out var hide,
								placement: TooltipPlacement.RightStart);

					btnClear.OnClick(() =>
					{
						hide();
						ResetFacets();
					});

					btnSave.OnClick(() =>
					{
						hide();
						SaveFacet().FireAndForget();
					});

					btnLoad.OnClick(() =>
					{
						// ShowLoadFacets replaces the menu's content with the saved-filter list;
						// back removes the list class, narrows the stack and puts the menu buttons
						// back.
						ShowLoadFacets(stack, facets, back: () => UI.RemoveClass(stack.W(150), "facets-saved-list")
									.Children(btnSave, btnLoad, btnClear), hide: hide).FireAndForget();
					});

					if (_facetsLockKey != null)
					{
						btnLock.OnClick(() =>
						{
							hide();
							LockUnlockFacets();
						});
					}
				}
			};

			_onConfigureVisibleFilters = () =>
			{
				// Combines available and active facet keys, leaving out "Type", so the Type facet
				// cannot be hidden from this popup.
				var acceptedFacets = facets.Facets.Keys.Concat(facets.ActiveFacets.Keys).Where(k => k != "Type").ToHashSet();


				if (acceptedFacets.Any())
				{
					var orderedFacets = acceptedFacets.OrderBy(e => e).ToArray();
					var content = UI.VStack().MinWidth(250.px()).MaxHeight(400.px())
									.ScrollY()
									.Children(FacetsRenderer.SearchableSavedFacet.RenderFacetHideDisplay(orderedFacets));

					content.WhenMounted(() =>
					{
						// When the popup closes, the set is persisted only if it differs from what
						// storage holds, or if storage holds nothing. The toggles edit
						// _hiddenFacets in place, so this comparison picks up changes made while
						// the popup was open.
						content.WhenRemoved(onCollapsed ??= () =>
						{
							var existingHidden = UserStorage.Get<HashSet<string>>("HiddenFacetsSerialized");
							if (existingHidden == null || !existingHidden.SetEquals(_hiddenFacets))
							{
								UserStorage.Set("HiddenFacetsSerialized", _hiddenFacets);
								_updateFacets?.Invoke();
								// Removes the hidden facets' selections from the live request
								// before notifying, so hidden filters stop narrowing the search.
								_request.ClearHiddenFacets(_hiddenFacets);
								_onFacetsChanged?.Invoke(_request);
							}
							_btnConfigureVisibleFilters.Tooltip(T.t("Choose which filters to show"));
						});
					});

					Tippy.ShowFor(_btnConfigureVisibleFilters, content, out var _, placement: TooltipPlacement.RightStart, delayHide: 1000);
				}
				else
				{
					var content = UI.TextBlock(T.t("There are not filters to hide in this search"));

					content.WhenMounted(() =>
					{
						content.WhenRemoved(onCollapsedEmpty ??= () => _btnConfigureVisibleFilters.Tooltip(T.t("Choose which filters to show")));
					});

					Tippy.ShowFor(_btnConfigureVisibleFilters, content, out var _, placement: TooltipPlacement.RightStart, delayHide: 500);
				}
			};
		}

		/// <summary>
		/// Toggles the kept state for this lock key and swaps the filter button icon to match.
		/// </summary>
		private void LockUnlockFacets()
		{
			if (LockedFacets.ContainsKey(_facetsLockKey))
			{
				LockedFacets.Remove(_facetsLockKey);
				_btnFilters.SetIcon("fi fi-rr-filter");
			}
			else
			{
				var facetsToSave = GetFacetsToSave();

				// The JSON round trip gives the stored entry its own objects. GetFacetsToSave puts
				// the request's own facet entries into the result, and without the copy, later
				// edits to the request would change the kept filters.
				LockedFacets[_facetsLockKey] = JsonConvert.DeserializeObject<SavedFacets>(JsonConvert.SerializeObject(facetsToSave));
				_btnFilters.SetIcon("fi fi-rr-lock");
			}
		}

		/// <summary>
		/// Shows the clear-selection button wired to deselectAll when something is selected, and
		/// collapses it otherwise.
		/// </summary>
		internal void RefreshClearSelection( bool isAnySelected,Action deselectAll)
		{
			if (isAnySelected)
			{
				_btnClearSelection.Show().OnClick(deselectAll).Tooltip(T.t("Clear selection"));
			}
			else
			{
				_btnClearSelection.Collapse().OnClick(() => { });
			}
		}

		/// <summary>
		/// Returns whether any facet component was rendered, not whether the result had any facets
		/// at all.
		/// </summary>
		private bool RenderFacets(SearchRequest request, int hitsCount, FacetsResult facetResults)
		{
			var _facets = new List<KeyValuePair<string, FacetGroup>>();

			// Available facets are offered only when there are at least two hits. With zero or one
			// hit, only the facets that are already active are shown.
			if (facetResults.Facets != null && hitsCount > 1)
				_facets.AddRange(facetResults.Facets);

			if (facetResults.ActiveFacets != null)
				_facets.AddRange(facetResults.ActiveFacets);

			this._facetResults = facetResults;

			var hasFacets = _facets.Any();

			var anyFacetRendered = false;
			var anyHiddenFacets = false;

			// _request is null when Clear ran during the fetch; in that case no facets are built.
			if (hasFacets && this._request != null)
			{
				_parsedFacets = new List<Facets.IFacetRenderer>();

				foreach (var facetPair in _facets)
				{
          // This key is always skipped and never gets a component.
          if (facetPair.Key == "Related._Token")
          {
            continue;
          }

          var facet = Facets.Parse(facetPair.Key, facetPair.Value);
          // A facet rejected by the filter predicate but not hidden is dropped without setting
          // anyHiddenFacets. Only user-hidden keys keep the bar visible.
          if (_shouldShowFacet(facet) && !_hiddenFacets.Contains(facetPair.Key))
					{
						_parsedFacets.Add(facet);
					}
					else if (_hiddenFacets.Contains(facetPair.Key))
					{
						anyHiddenFacets = true;
					}
				}

				// The order comes from FacetOrderComparer, which prefers the order the user last
				// dragged into.
				_parsedFacets.Sort(new FacetOrderComparer(Facets.CustomFacetsSorter));

				foreach (var facet in _parsedFacets)
				{
					// Each facet edits _request directly and calls UpdateApply with a token that
					// is cancelled when the facet's tooltip hides.
					var renderedFacet = facet.Render(this._request, ct => UpdateApply(ct));

					// A facet that returns no component is skipped and does not count as rendered.
					if (renderedFacet == null)
						continue;

					_facetsParent.Add(facet.Key, renderedFacet);
					anyFacetRendered = true;
				}

				// Saves the new order under "facet-order" 500 ms after the last drag. The comparer
				// reads that key on the next render.
				_facetsParent.OnSortingChanged(newOrder => Debouncer.Debounce("update-facets", 
					() => UserStorage.Set("facet-order", newOrder), 500));

				// Hidden facets alone keep the bar visible, so the configure button stays
				// reachable for unhiding them.
				if (anyFacetRendered || anyHiddenFacets)
				{
					_btnFilters.Show();
					_container.Show();
				}
			}

			// A kept-filters entry forces the bar and filter button visible even with no facets,
			// so the lock can still be released from the menu.
			if (!String.IsNullOrEmpty(_facetsLockKey) && LockedFacets.ContainsKey(_facetsLockKey))
			{
				_btnFilters.Show();
				_container.Show();
				_btnFilters.SetIcon("fi fi-rr-lock");
			}
			else
			{
				_btnFilters.SetIcon("fi fi-rr-filter");
			}


			return anyFacetRendered;
		}

		/// <summary>
		/// Lists the user's saved filters inside the menu stack. An empty list shows a toast but
		/// still renders an empty searchable list.
		/// </summary>
		private async Task ShowLoadFacets(Stack stack, FacetsResult existingFacets, Action back, Action hide)
		{
			var savedFacets = await Search.ListSavedFacets();

			if (savedFacets.Length == 0)
			{
				UI.Toast().Information("You have no saved filters");
			}

			var searchableFacets = savedFacets
					.Select(f => new SearchableSavedFacet(f, existingFacets, () =>
					{
						// Applies the saved filters to the live request, limited to facets present
						// in the current results, then closes the menu and notifies.
						ApplySavedFacetsToRequest(JsonConvert.DeserializeObject<SavedFacets>(f.Json), _request, existingFacets);

						hide();
						_onFacetsChanged(_request);
					}))
					.OrderBy(f => f.IsApplicable ? 0 : 1)
					.ThenBy(f => f.Name)
					.ToArray();

			var sl = UI.SearchableList(searchableFacets)
				.SearchBox(sb => sb.NotUnderlined())
				.BeforeSearchBox(UI.Button("").SetIcon(UIcons.AngleSmallLeft).OnClick(back));

			stack.W(300).Class("facets-saved-list").Children(
					sl.WS().H(300)
			);
		}

		/// <summary>
		/// With existingFacets null every saved value is applied. Otherwise only keys present in
		/// the current results are applied, and type values are limited to those the Type facet
		/// offers (active or not).
		/// </summary>
		internal static void ApplySavedFacetsToRequest(SavedFacets savedFacets, SearchRequest request, FacetsResult existingFacets = null)
		{
			// With results given, types are matched against the "Type" group, looked up in active
			// facets first. Example: saved types [A, B] with only A offered sets the types to [A].
			// If the Type group is missing, the request's types are left unchanged.
			if (savedFacets.TypeFacets != null)
			{

				if (existingFacets == null)
				{
					request.SetTypesFacet(savedFacets.TypeFacets);
				}
				else
				{
					if (existingFacets.ActiveFacets.TryGetValue("Type", out var typeGroup) || existingFacets.Facets.TryGetValue("Type", out typeGroup))
					{
						request.SetTypesFacet(savedFacets.TypeFacets
									.Where(t => typeGroup.Facets.Any(f => f.Value == t))
									.ToArray());
					}
				}
			}

			if (savedFacets.TimeFacets != null)
			{
				foreach (var (k, tv) in savedFacets.TimeFacets)
				{
					// A From or To string that DateTime.Parse cannot read throws FormatException
					// and stops the remaining facets from being applied.
					if (existingFacets == null || (existingFacets.Facets.ContainsKey(k) || existingFacets.ActiveFacets.ContainsKey(k)))
						request.SetTimeFacet(k, DateTime.Parse(tv.From), DateTime.Parse(tv.To));
				}
			}

			if (savedFacets.RelatedFacets != null)
			{
				foreach (var (routeKey, relatedFacetGroup) in savedFacets.RelatedFacets)
				{
					// Saved related keys are stored without the "Related." prefix (GetFacetsToSave
					// strips it), so the prefix is added back to match result keys, while
					// SetRelatedFacet takes the bare key.
					var originalKey = "Related." + routeKey;

					if (existingFacets == null || (existingFacets.Facets.ContainsKey(originalKey) || existingFacets.ActiveFacets.ContainsKey(originalKey)))
					{
						foreach (var relatedFacet in relatedFacetGroup)
						{
							request.SetRelatedFacet(routeKey, relatedFacet.UID, invertedBehavior: relatedFacet.InvertedBehaviour, relatedFacet.ApplyBefore);
						}
					}
				}
			}
			if (savedFacets.ValueFacets != null)
			{
				foreach (var (key, valueFacetGroup) in savedFacets.ValueFacets)
				{
					if (existingFacets == null || (existingFacets.Facets.ContainsKey(key) || existingFacets.ActiveFacets.ContainsKey(key)))
					{
						foreach (var valueFacet in valueFacetGroup)
						{
							request.SetValueFacet(key, valueFacet.KeepOtherTypes, valueFacet.InvertedBehaviour, valueFacet.ApplyBefore, valueFacet.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// The selection is serialized before the name dialog opens, so it is saved as it was when
		/// Save was clicked. A cancelled dialog or a blank name saves nothing, and the name is
		/// trimmed.
		/// </summary>
		private async Task SaveFacet()
		{
			var facetsToSave = GetFacetsToSave();

			var json = JsonConvert.SerializeObject(facetsToSave);

			var txtName = UI.TextBox("").SetPlaceholder("Give the filters a name");
			var response = await UI.Dialog(txtName, UI.TextBlock("Save filter"))
				.OkCancelAsync(
					ok: b => b.SetText(T.t("Save")).SetIcon(UIcons.Disk)
				);

			if (response == Dialog.Response.Ok && !string.IsNullOrWhiteSpace(txtName.Text))
			{
				await Search.SaveFacet(txtName.Text.Trim(), json);
			}
		}

		/// <summary>
		/// Collects only the facets that are active in the last result and have entries without
		/// ApplyBefore. Each key goes to the first category that matches it. Needs _facetResults
		/// and _request, which a rendered fetch sets.
		/// </summary>
		private SavedFacets GetFacetsToSave()
		{
			var facetsToSave = new SavedFacets();

			foreach (var item in _facetResults.ActiveFacets)
			{
				if (item.Key == "Type")
				{
					if (_request.TypesFacet != null && _request.TypesFacet.Any())
					{
						facetsToSave.TypeFacets = _request.TypesFacet.ToArray();
					}

					continue;
				}

				if (_request.TimeFacets.TryGetValue(item.Key, out var tf) && !tf.ApplyBefore)
				{
					if (facetsToSave.TimeFacets == null)
						facetsToSave.TimeFacets = new Dictionary<string, TimeFacet>();

					facetsToSave.TimeFacets[item.Key] = tf;

					continue;
				}

				if (_request.RelatedFacets.TryGetValue(item.Key, out var rf) &&
						rf.Any(rf => !rf.ApplyBefore))
				{
					if (facetsToSave.RelatedFacets == null)
						facetsToSave.RelatedFacets = new Dictionary<string, RelatedFacet[]>();

					// Example: "Related.Author" with two entries, one of them ApplyBefore, is
					// saved as RelatedFacets["Author"] holding only the other entry.
					facetsToSave.RelatedFacets[item.Key.Substring("Related.".Length)] = rf.Where(rf => !rf.ApplyBefore).ToArray();

					continue;
				}

				if (_request.ValueFacets.TryGetValue(item.Key, out var vf) &&
						vf.Any(vf => !vf.ApplyBefore))
				{
					if (facetsToSave.ValueFacets == null)
						facetsToSave.ValueFacets = new Dictionary<string, ValueFacet[]>();

					facetsToSave.ValueFacets[item.Key] = vf.Where(vf => !vf.ApplyBefore).ToArray();
				}
			}

			return facetsToSave;
		}

		/// <summary>
		/// Notifies once the facet's tooltip has closed, or after five seconds when the tooltip is
		/// forced closed. An unchanged request schedules nothing.
		/// </summary>
		private void UpdateApply(CancellationToken tooltipWasHidden)
		{
			// Cancels timers left by the previous edit, so a five-second hide or 50 ms notify
			// scheduled by an earlier call cannot fire in the middle of new edits.
			window.clearTimeout(debounceTriggerOnTimeout);
			window.clearTimeout(debounceTriggerOnTooltipHidden);

			if (IsRequestChanged())
			{
				debounceTriggerOnTimeout = window.setTimeout(_ =>
				{
					if (tooltipWasHidden.IsCancellationRequested) return;

					Tippy.HideAll(); // Forces triggering of tooltipWasHidden
				}, 5000);

				// Every changed edit registers another callback on the same token. Each callback
				// clears the pending 50 ms timer before setting a new one, so one cancellation
				// produces a single notification.
				tooltipWasHidden.Register(() =>
				{
					window.clearTimeout(debounceTriggerOnTimeout);
					window.clearTimeout(debounceTriggerOnTooltipHidden);
					debounceTriggerOnTooltipHidden = window.setTimeout(_ =>
					{
						window.clearTimeout(debounceTriggerOnTimeout);
						_onFacetsChanged(_request);
					}, 50);
				});
			}
		}

		/// <summary>
		/// Timer handles returned by window.setTimeout, kept so the next edit or the tooltip
		/// closing can cancel them.
		/// </summary>
		private double debounceTriggerOnTimeout = 0;
		private double debounceTriggerOnTooltipHidden = 0;

		/// <summary>
		/// Sends a clone of the initial request, so the baseline stays unedited, and drops this
		/// key's kept filters. Relies on WithInitialRequest having been called.
		/// </summary>
		private void ResetFacets()
		{
			_onFacetsChanged(_requestToClearTo.Clone());
			LockedFacets.Remove(_facetsLockKey);
		}

		private bool IsRequestChanged()
		{
			// A missing request or baseline counts as changed.
			if (this._request == null || this._originalRequest == null)
				return true;

			return !this._request.HasSameFacetsAs(this._originalRequest);
		}

    /// <summary>
    /// Orders facets first by the user's saved drag order, then by fixed type rules, then by the
    /// custom sorter or by key.
    /// </summary>
    private class FacetOrderComparer : IComparer<Facets.IFacetRenderer>
    {
      private readonly IComparer<Facets.IFacetRenderer> _customFacetsSorter;

      public FacetOrderComparer(IComparer<Facets.IFacetRenderer> customFacetsSorter)
      {
        _customFacetsSorter = customFacetsSorter;
      }

      public int Compare(Facets.IFacetRenderer x, Facets.IFacetRenderer y)
      {
        // Keys not in the saved order sort before keys that are. Example: saved order ["B", "A"]
        // with facets A, B and C gives C, B, A. The order is reread from storage on every
        // comparison.
        if (UserStorage.TryGet<string[]>("facet-order", out var order))
        {
          var ixA = Array.IndexOf(order, x.Key);
          var ixB = Array.IndexOf(order, y.Key);

          if (ixA >= 0 && ixB >= 0)
            return ixA - ixB;

          if (ixA >= 0)
            return 1;

          if (ixB >= 0)
            return -1;
        }

        // Fixed priority after the saved order: the "Node.Source" property facet, then the type
        // facet, then the timestamp facet.
        if (x is Facets.PropertyFacetRenderer propA && propA.Key == "Node.Source")
          return -1;

        if (y is Facets.PropertyFacetRenderer propB && propB.Key == "Node.Source")
          return 1;

        if (x is Facets.TypeFacetRenderer)
          return -1;

        if (y is Facets.TypeFacetRenderer)
          return 1;

        // Timestamp should in theory be first unless a type facet is defined
        if (x is Facets.TimestampFacetRenderer)
          return -1;

        if (y is Facets.TimestampFacetRenderer)
          return 1;

        // Without a custom sorter, the fallback is string.CompareTo on the keys.
        return _customFacetsSorter is not null ? _customFacetsSorter.Compare(x, y) : x.Key.CompareTo(y.Key);
      }
    }

    /// <summary>
    /// Keeps the reference; ResetFacets clones it each time it is used.
    /// </summary>
    internal void WithInitialRequest(SearchRequest searchRequest)
    {
      this._requestToClearTo = searchRequest;
    }

		/// <summary>
		/// One row in the saved-filter list: a load button, a delete button and a tooltip preview.
		/// It also supplies the static helpers that render facet toggles and saved-filter previews.
		/// </summary>
		private class SearchableSavedFacet : ISearchableItem
		{
			private readonly SavedFacet _savedFacet;
			private readonly Stack _container;
			private bool isHidden;

			public string Name { get => _savedFacet.Name; }
			public bool IsApplicable { get; }

			public SearchableSavedFacet(SavedFacet savedFacet, FacetsResult existingFacets, Action loadThis)
			{
				_savedFacet = savedFacet;
				_container = UI.HStack().WS();
				isHidden = false;
				var button = UI.Button(savedFacet.Name).TextLeft().SetIcon(UIcons.FolderArrowUpRight).Grow(1).W(10);
				// After the server delete succeeds, the row fades out and isHidden keeps it out of
				// later searches.
				var btnDelete = UI.Button("").SetIcon(UIcons.Trash, "var(--tss-danger-background-color)").OnClickSpinWhile(async () =>
				{
					await Search.DeleteSavedFacet(savedFacet.UID);
					_container.FadeThenCollapse();
					isHidden = true;
				});

				// A filter counts as applicable only when every one of its keys exists in the
				// current results. Loading is blocked otherwise.
				IsApplicable = CanBeLoaded(savedFacet, existingFacets);

				if (!IsApplicable)
				{
					button.Class("facets-invalid-load").OnClick(() => UI.Toast().Error(T.t($"Filters not applicable : {savedFacet.Name}")));
				}
				else
				{
					button.OnClick(() =>
					{
						loadThis();
						UI.Toast().Information(T.t($"Loaded filters : {savedFacet.Name}"));
					});
				}

				// The preview is built only when the tooltip is first requested, so JSON parsing
				// and rendering are skipped for rows the user never hovers.
				button.Tooltip(UI.Defer(
					async () =>
				{
					var savedFacets = JsonConvert.DeserializeObject<SavedFacets>(savedFacet.Json);
					var stack = UI.VStack().WS();

					var components = await RenderSavedFacetDisplay(savedFacets, existingFacets);

					stack.Children(components);

					return stack;
				}).W(300)
				);

				_container.Children(
						button,
						btnDelete
				);
			}

			/// <summary>
			/// Builds one toggle per facet key, on when the key is not hidden. Each click flips the
			/// key's membership in the shared hidden set at once; the configure popup persists the
			/// set when it closes.
			/// </summary>
			internal static IList<IComponent> RenderFacetHideDisplay(IEnumerable<string> facetKeys)
			{
				var components = new List<IComponent>();

				foreach (var key in facetKeys)
				{
					var (name, icon, color) = Facets.GetFacetStyle(key);
					var iconComponent = !String.IsNullOrWhiteSpace(icon) ? UI.Icon(icon, color) : UI.Empty();

					var inner = UI.HStack().Children(iconComponent, UI.TextBlock(name));
					var hidden = new SettableObservable<bool>(_hiddenFacets.Contains(key));
					var toggle = new FacetToggle(inner, 0, !_hiddenFacets.Contains(key), (h) => {
						if (_hiddenFacets.Contains(key))
						{
							_hiddenFacets.Remove(key);
						}
						else
						{
							_hiddenFacets.Add(key);
						}

						hidden.Value = !hidden.Value;
					});
					components.Add(toggle.WS());
				}
				return components;
			}

			/// <summary>
			/// Renders a read-only preview of a saved filter, grouped by type, related, value and
			/// time. Groups whose key is missing from the current results get the
			/// "facets-invalid-load" class.
			/// </summary>
			internal static async Task<IList<IComponent>> RenderSavedFacetDisplay(SavedFacets savedFacets, FacetsResult existingFacets)
			{
				var components = new List<IComponent>();

				if (savedFacets.TypeFacets != null)
				{
					var anyActiveTypeFacet = TryGetExistingFacet("Node.Type", out var activeTypeFacet);
					var label = UI.Label(UI.TextBlock(T.t("Type")).SemiBold());

					if (!anyActiveTypeFacet || !savedFacets.TypeFacets.All(t => activeTypeFacet.Facets.Any(f => f.Value == t)))
					{
						label.Class("facets-invalid-load");
					}

					components.Add(label.PT(8).SemiBold());

					foreach (var typeFacet in savedFacets.TypeFacets)
					{
						if (!anyActiveTypeFacet || activeTypeFacet.Facets.All(f => f.Value != typeFacet))
						{
							label.Class("facets-invalid-load");
						}
						components.Add(UI.TextBlock(typeFacet));
					}

				}

				if (savedFacets.RelatedFacets != null)
				{
					foreach (var (key, relatedFacetGroup) in savedFacets.RelatedFacets)
					{
						// Saved related keys usually lack the "Related." prefix, so it is added
						// for the style lookup when absent.
						var (name, icon, color) = Facets.GetFacetStyle(key.StartsWith("Related.") ? key : "Related." + key);
						var iconComponent = !String.IsNullOrWhiteSpace(icon) ? UI.Icon(icon, color) : UI.Empty();

						var label = UI.Label(UI.HStack().WS().Children(iconComponent, UI.TextBlock(name).SemiBold()));
						var hasRelatedFacet = TryGetExistingFacet(key.Contains(".") ? key : "Related." + key, out _);
						if (!hasRelatedFacet)
						{
							label.Class("facets-invalid-load");
						}
						components.Add(label.SemiBold().PT(8));

						foreach (var relatedFacet in relatedFacetGroup)
						{
							var facet = Facets.RenderRelatedFacet(relatedFacet);

							if (!hasRelatedFacet)
							{
								facet = facet.Class("facets-invalid-load");
							}

							components.Add(facet);
						}
					}
				}

				if (savedFacets.ValueFacets != null)
				{
					foreach (var (key, valueFacetGroup) in savedFacets.ValueFacets)
					{
						var (name, icon, color) = Facets.GetFacetStyle(key);
						var iconComponent = !String.IsNullOrWhiteSpace(icon) ? UI.Icon(icon, color) : UI.Empty();

						var label = UI.Label(UI.HStack().WS().Children(iconComponent, UI.TextBlock(name).SemiBold()));
						var hasValueFacet = TryGetExistingFacet(key, out _);
						if (!hasValueFacet)
						{
							label.Class("facets-invalid-load");
						}
						components.Add(label.SemiBold().PT(8));

						if (key == "_FileEntry.ContentType")
						{
							// Content types are grouped by file type, one row per distinct type.
							// Example: two MIME types that map to the same file type produce one
							// row.
							var contentTypeToGroup = new HashSet<FilesType>();

							foreach (var valueFacet in valueFacetGroup)
							{
								var type = FileExtensions.MimeTypeToFileType(valueFacet.Value);

								if (contentTypeToGroup.Add(type))
								{
									var ft_icon = FileExtensions.GetFileIcon(type);
									var ft_color = FileExtensions.GetFileIconColor(type);
									var ft_name = T.t(type.ToString());

									var ftitem = UI.HStack().WS().Children(
													UI.Icon(ft_icon, ft_color).W(24).P(4),
													UI.TextBlock(ft_name).P(4)
									);

									if (!hasValueFacet)
									{
										ftitem = ftitem.Class("facets-invalid-load");
									}

									components.Add(ftitem);
								}
							}
						}
						else
						{
							foreach (var valueFacet in valueFacetGroup)
							{
								var facet = UI.TextBlock(valueFacet.Value).P(4);

								if (!hasValueFacet)
								{
									facet = facet.Class("facets-invalid-load");
								}

								components.Add(facet);
							}
						}
					}
				}

				if (savedFacets.TimeFacets != null)
				{
					foreach (var (key, timeFacetGroup) in savedFacets.TimeFacets)
					{
						var label = UI.Label(UI.HStack().WS().Children(
								UI.Icon(UIcons.Calendar),
								UI.TextBlock(T.t("Time")).SemiBold().PL(8.px())
						));

						var hasTimeFacet = TryGetExistingFacet(key, out _);
						if (!hasTimeFacet)
						{
							label.Class("facets-invalid-load");
						}
						components.Add(label.SemiBold().PT(8));

						foreach (var timeFacet in savedFacets.TimeFacets)
						{
							var facet = Facets.RenderTimeFacet(timeFacet.Value);

							if (!hasTimeFacet)
							{
								facet = facet.Class("facets-invalid-load");
							}

							components.Add(facet);
						}
					}
				}
				return components;

				// Looks in active facets first, then available ones, and treats a null dictionary
				// as having no match.
				bool TryGetExistingFacet(string key, out FacetGroup facet)
				{
					facet = null;

					return (existingFacets.ActiveFacets != null && existingFacets.ActiveFacets.TryGetValue(key, out facet)) ||
							(existingFacets.Facets != null && existingFacets.Facets.TryGetValue(key, out facet));
				}
			}

			/// <summary>
			/// Stricter than ApplySavedFacetsToRequest. Example: saved types [A, B] with only A
			/// offered returns false here, although applying would set [A]. Any saved key missing
			/// from both dictionaries also returns false.
			/// </summary>
			private bool CanBeLoaded(SavedFacet savedFacet, FacetsResult existingFacets)
			{
				bool TryGetExistingFacet(string key, out FacetGroup facet)
				{
					return existingFacets.ActiveFacets.TryGetValue(key, out facet) ||
							existingFacets.Facets.TryGetValue(key, out facet);
				}

				var savedFacets = JsonConvert.DeserializeObject<SavedFacets>(savedFacet.Json);
				var result = true;

				if (savedFacets.TypeFacets != null)
				{
					if (TryGetExistingFacet("Type", out var typeFacet))
					{
						result &= savedFacets.TypeFacets.All(t => typeFacet.Facets.Any(f => f.Value == t));
					}
					else
					{
						result = false;
					}
				}

				if (savedFacets.RelatedFacets != null)
				{
					foreach (var (key, relatedFacetGroup) in savedFacets.RelatedFacets)
					{
						if (!TryGetExistingFacet("Related." + key, out var relatedFacet))
						{
							result = false;
						}
					}
				}

				if (savedFacets.ValueFacets != null)
				{
					foreach (var (key, valueFacetGroup) in savedFacets.ValueFacets)
					{
						if (!TryGetExistingFacet(key, out var valueFacet))
						{
							result = false;
						}
					}
				}

				if (savedFacets.TimeFacets != null)
				{
					foreach (var (key, timeFacetGroup) in savedFacets.TimeFacets)
					{
						if (!TryGetExistingFacet(key, out var valueFacet))
						{
							result = false;
						}
					}
				}

				return result;
			}

			/// <summary>
			/// Case-insensitive substring match on the name, so an empty term matches every row
			/// that has not been deleted.
			/// </summary>
			public bool IsMatch(string searchTerm)
			{
				return !isHidden && _savedFacet.Name.ToLower().Contains(searchTerm.ToLower());
			}

			public IComponent Render() => _container;
		}
	}
}
