using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using H5.Core;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;
using Code = Mosaik.FrontEnd.Components.Keys.Code;

namespace Mosaik.FrontEnd.Desktop;

using UI = Tesserae.UI;

public partial class SearchBoxComponent
{
	/// <summary>The rows the boxes currently list, by node, so a change elsewhere (archive, read) can update them.</summary>
	internal static readonly Dictionary<UID128, WeakRef<AutocompleteItem>> GlobalRenderedAutocompleteItems = new();

	// The filters the box knows by itself, offered by name while typing.
	private static readonly UID128 _onlyCommandsFilter = new UID128("SBoxFilterCommands0000");
	private static readonly UID128 _onlyOpenApps = new UID128("SBoxFilterOpenApps0000");
	private static readonly UID128 _onlyImages = new UID128("SBoxFilterImages000000");
	private static readonly UID128 _onlyClipboard = new UID128("SBoxFilterClipboard000");
	private static readonly UID128 AddSpaceUID = new UID128("SBoxAddSpace0000000000");

	private static readonly Dictionary<UID128, (string Name, string[] Types)> _knownFilters = new()
	{
		[_onlyCommandsFilter] = ("Commands", new[] { "_Command" }),
		[_onlyOpenApps] = ("Open Apps", new[] { "_AppWindow" }),
		[_onlyImages] = ("Images", new[] { "_FileEntry" }),
		[_onlyClipboard] = ("Clipboard", new[] { "_ClipboardEntry" }),
	};

	private static readonly string[] _imageContentTypes = { "image/png", "image/jpeg", "image/gif", "image/webp", "image/svg+xml", "image/bmp", "image/tiff" };

	private static readonly Dictionary<UID128, Code> _knownFiltersShortcutKeys = new()
	{
		[_onlyCommandsFilter] = Code.C,
		[_onlyOpenApps] = Code.O,
		[_onlyImages] = Code.I,
		[_onlyClipboard] = Code.V,
	};

	// Filters after which an empty "Search for" entry makes no sense.
	private static readonly HashSet<UID128> _hideEmptySearchFor = new() { _onlyCommandsFilter, _onlyOpenApps };

	// Only digits, operators, brackets and spaces can be calculated.
	private static readonly Regex _regValidExpressChar = new Regex(@"^[\d\s\.,\+\-\*/\^%\(\)\[\]]+$");
	private static readonly Regex _regBrackets = new Regex(@"[\(\)\[\]]");

	private static SearchBoxComponent _lastUsed;

	private bool _searchAsYouTypeEnabled;
	private bool _commandsEnabled;
	private bool _knownFiltersEnabled;
	private bool _savingDisabled;
	private double _timeoutSearchAsYouType;
	private string _lastSearchedText;
	private SearchRequest _baseRequest;
	private string _lastRenderedGroupKey;

	/// <summary>The search box of a transparent app window (the command bar).</summary>
	public SearchBoxComponent(Parameters state) : this(state, true, null, state != null && state.ContainsKey("query") ? SearchRequest.FromParameters(state) : null)
	{
	}

	#region Configuration

	public SearchBoxComponent Placeholder(string placeholder)
	{
		_textBox.SetPlaceholder(placeholder);
		return this;
	}

	/// <summary>Searches while typing, after a short pause.</summary>
	public SearchBoxComponent SearchAsYouType()
	{
		_searchAsYouTypeEnabled = true;
		return this;
	}

	/// <summary>No list of suggestions under the box.</summary>
	public SearchBoxComponent NoSuggestions()
	{
		_showSuggestions = false;
		return this;
	}

	public SearchBoxComponent ShowCommands()
	{
		_commandsEnabled = true;
		_showCommands = true;
		return this;
	}

	public SearchBoxComponent ShowKnownFilters()
	{
		_knownFiltersEnabled = true;
		_showKnownFilters = true;
		return this;
	}

	public SearchBoxComponent DisableSavingSearch()
	{
		_savingDisabled = true;
		_saveBtn?.Collapse();
		return this;
	}

	public SearchBoxComponent Focus()
	{
		HookOnTextBox();
		return this;
	}

	public SearchBoxComponent OnSearch(Action<SearchRequest> onSearch)
	{
		_onSearch = onSearch;
		return this;
	}

	public void SetParentRenderer(SearchRenderer renderer) => _parentSearchRenderer = renderer;

	public void SetParentRenderer(SearchArea area) => _parentSearchRenderer = area?.GetRenderer();

	public SearchBoxComponent AppendToSearchBox(IComponent component)
	{
		_searchBoxContainer.Add(component);
		return this;
	}

	public SearchBoxComponent AppendBeforeSearchButton(IComponent component)
	{
		_searchBoxContainer.InsertBefore(component, _searchBtn);
		return this;
	}

	/// <summary>
	/// Sets the sort mode for the next searches. The similarity indexes are accepted for the
	/// cosine ranking; the request itself carries what to compare with. With triggerSearch, the
	/// facets of the current request are kept and the search runs again.
	/// </summary>
	public SearchBoxComponent SetSortMode(SortModeEnum sortMode, UID128[] similarityIndexes = null, bool triggerSearch = false, SearchRequest currentRequest = null)
	{
		_sortMode = sortMode;
		_initialSortMode = sortMode;
		if (triggerSearch)
		{
			TriggerSearch(sr =>
			{
				if (currentRequest != null)
				{
					sr.MergeFromSaved(currentRequest);
				}
				sr.SortMode = sortMode;
			});
		}
		return this;
	}

	public void SetResultsCount(int count, string message)
	{
		_resultsCountTxt.Text = _formater != null ? _formater(count) : $"{count:N0} {(count == 1 ? T.t("result") : T.t("results"))}{(string.IsNullOrEmpty(message) ? "" : " *")}";
		if (!string.IsNullOrEmpty(message))
		{
			_resultsCountTxt.Tooltip(message);
		}
		_resultsCountIsVisible = true;
		if (!_autocompleteIsVisible)
		{
			_resultsCountTxt.Show();
		}
	}

	#endregion

	#region Requests

	/// <summary>Shows a request in the box (text and filters); its facets and scope are kept for the next searches.</summary>
	public void SetRequest(SearchRequest request, bool triggerSearch = false)
	{
		if (request == null) return;
		_lastUsed = this;
		_baseRequest = request.Clone();
		_textBox.Text = request.Query?.Value ?? "";
		_activeFilters.Clear();
		AddSpaceAndFilter(request.Filters);
		_latestSearchRequest = request;
		_lastAutocomplete = _textBox.Text;
		UpdateButtons();
		if (triggerSearch)
		{
			TriggerSearch();
		}
	}

	public void SetSavedSearchRequest(SearchRequest request, bool triggerSearch = false)
	{
		_savedSearchRequest = request?.Clone();
		SetRequest(request, triggerSearch);
	}

	/// <summary>Builds the request from the box (text, filters, sort mode) and hands it to the search.</summary>
	public void TriggerSearch(Action<SearchRequest> modifyRequest = null)
	{
		_lastUsed = this;
		window.clearTimeout(_timeoutSearchAsYouType);
		StopAutocomplete();
		var sr = BuildRequest(_textBox.Text, false);
		modifyRequest?.Invoke(sr);
		_latestSearchRequest = sr;
		CloseAutocomplete();
		UpdateButtons();
		RunSearch(sr);
		UpdateSaveButton(sr, false);
	}

	private void RunSearch(SearchRequest sr)
	{
		_lastSearchedText = sr.Query?.Value ?? "";
		if (_onSearch != null)
		{
			_onSearch(sr);
		}
		else if (_parentSearchRenderer != null)
		{
			_parentSearchRenderer.WithRequest(sr).BeginSearch();
		}
		else if (_isAppCommandBar && ElectronBridge.IsRunningOnElectron())
		{
			Mosaik.API.Desktop.OpenDashboard(DefaultRoutes.SearchFor(sr)).FireAndForget();
		}
		else
		{
			_onWillClose?.Invoke();
			Router.Navigate(DefaultRoutes.SearchFor(sr));
		}
	}

	private SearchRequest BuildRequest(string text, bool typing)
	{
		var sr = _baseRequest != null ? _baseRequest.Clone() : new SearchRequest("");
		sr.WithQuery(text ?? "", typing);
		sr.Filters = new Dictionary<UID128, Node>();

		foreach (var filter in _activeFilters)
		{
			var node = filter.Node;
			sr.Filters[node.UID] = node;

			if (_knownFilters.TryGetValue(node.UID, out var known))
			{
				sr.SetBeforeTypesFacet(sr.BeforeTypesFacet.Concat(known.Types));
				if (node.UID == _onlyImages)
				{
					sr.SetValueFacet("_FileEntry.ContentType", false, false, true, _imageContentTypes);
				}
			}
			else if (node.Type == "_Filter")
			{
				var name = node.GetString("Name");
				if (!UID128.IsNull(filter.RelatedUID) && filter.RelatedUID != node.UID && !string.IsNullOrEmpty(name))
				{
					sr.SetRelatedFacet("_" + name, filter.RelatedUID);
				}
			}
			else
			{
				sr.SetRelatedFacet(node.Type, node.UID);
			}
		}

		switch (_sortMode)
		{
			case SortModeEnum.PROBABILITY:
			case SortModeEnum.FAVORITES:
				if (typing) sr.SortMode = SortModeEnum.Boosted;
				break;
			case SortModeEnum.RECENT_BASIC:
				sr.SortMode = SortModeEnum.Recent;
				break;
			default:
				sr.SortMode = _sortMode;
				break;
		}

		return sr;
	}

	/// <summary>The request changed (a search ran, or a facet changed): the save button follows it.</summary>
	public void UpdateSaveButton(SearchRequest sr, bool fromFacets)
	{
		if (sr != null)
		{
			_latestSearchRequest = sr;
		}

		if (_saveBtn == null) return;

		if (_customSaveButtonUpdate != null)
		{
			_customSaveButtonUpdate(_saveBtn, sr);
			return;
		}

		var worthSaving = !_savingDisabled && sr != null && (
			!string.IsNullOrWhiteSpace(sr.Query?.Value) ||
			sr.Filters?.Count > 0 ||
			sr.TypesFacet?.Count > 0 ||
			sr.TimeFacets?.Values.Any(f => !f.ApplyBefore) == true ||
			sr.RelatedFacets?.Values.Any(fs => fs.Any(f => !f.ApplyBefore)) == true ||
			sr.ValueFacets?.Values.Any(fs => fs.Any(f => !f.ApplyBefore)) == true);

		if (worthSaving) _saveBtn.Show();
		else _saveBtn.Collapse();
	}

	private Task SaveSearchAsSpace(SearchRequest sr)
	{
		SavedSearchModal.ShowAddSavedSearchModal(JsonConvert.SerializeObject(sr ?? BuildRequest(_textBox.Text, false)));
		return Task.CompletedTask;
	}

	/// <summary>Resets the box last used (text, filters, sort mode) and searches for everything.</summary>
	public static void SearchForEverythingAndReset()
	{
		_lastUsed?.ResetAndSearchEverything();
	}

	private void ResetAndSearchEverything()
	{
		StopAutocomplete();
		_lastAutocomplete = "";
		_textBox.Text = "";
		_activeFilters.Clear();
		_activeSearchTemplate.Value = null;
		_sortMode = _initialSortMode ?? SortModeEnum.PROBABILITY;
		_baseRequest = _savedSearchRequest?.Clone();
		// The request shown last stays, so its filters can be put back by the caller.
		_latestSearchRequest ??= new SearchRequest("");
		CloseAutocomplete();
		UpdateButtons();
		RunSearch(BuildRequest("", false));
	}

	/// <summary>Runs the current box state again: the list, and with triggerSearch the search too.</summary>
	private void RetakeCurrentSim(bool triggerSearch = false, bool keepListClosed = false)
	{
		if (!keepListClosed)
		{
			RenderAutocomplete().FireAndForget();
		}
		if (triggerSearch)
		{
			TriggerSearch();
		}
	}

	/// <summary>Puts the filters of a request back into the box as chips.</summary>
	private void AddSpaceAndFilter(Dictionary<UID128, Node> filters)
	{
		if (filters == null) return;
		foreach (var kv in filters.ToArray())
		{
			var node = kv.Value;
			if (node == null || _activeFilters.Any(f => f.Node.UID == node.UID)) continue;
			AddNodeAsFilter(node, UID128.IsNull(kv.Key) ? node.UID : kv.Key, false);
		}
	}

	private void AddNodeAsFilter(Node node, UID128 relatedUID, bool triggerAutocompleteSearch)
	{
		var name = UI.TextBlock(FilterName(node)).SemiBold().Ellipsis().PL(8);
		string icon = null;
		var image = new SettableObservable<string>("");
		if (node.Type == "_Filter")
		{
			image.Value = "./assets/img/icons/filter.svg";
		}
		else if (node.Type == "_Contact" || node.Type == "_User")
		{
			image.Value = _UserRenderer.GetUserPhotoUrl(node.UID);
		}
		else
		{
			icon = NodeRenderer.GetFor(node.Type).Icon;
		}
		AddFilterToSearchBox(name, image, icon, node, relatedUID, triggerAutocompleteSearch);
	}

	private static string FilterName(Node node)
	{
		if (node.Type == "_Filter") return T.t(node.GetString("Name") ?? "");
		return node.GetString("Name") ?? node.GetString("DisplayName") ?? node.GetString("Email") ?? Labels.Get(node, null);
	}

	private static Node KnownFilterNode(UID128 uid) => new Node(uid, "_Filter", _knownFilters[uid].Name, "");

	private void RemoveAllFiltersAndSetPlaceholder(string placeholder)
	{
		_activeFilters.Clear();
		_activeSearchTemplate.Value = null;
		_textBox.SetPlaceholder(placeholder);
	}

	/// <summary>Shows the active filter chips in front of the text.</summary>
	private void RenderActiveFilters()
	{
		_filtersContainer.Clear();
		foreach (var filter in _activeFilters)
		{
			_filtersContainer.Add(filter);
		}
		UpdateButtons();
	}

	/// <summary>The magnifier with an empty box searches the whole workspace.</summary>
	private void OnlyGetWorkspace(bool triggerSearch)
	{
		_baseRequest = null;
		if (triggerSearch)
		{
			TriggerSearch();
		}
	}

	private void UpdateButtons()
	{
		var hasText = !string.IsNullOrEmpty(_textBox.Text);
		var hasFilters = _activeFilters != null && _activeFilters.Count > 0;
		if (hasText) _searchBtn.Show();
		if (_clearBtn != null)
		{
			if (hasText || hasFilters) _clearBtn.Show();
			else _clearBtn.Collapse();
			_customClearButtonUpdate?.Invoke(_clearBtn, _textBox.Text);
		}
	}

	#endregion

	#region List

	/// <summary>
	/// Lists what fits the box: known filters, then the nodes found for the text (or for the
	/// filters alone), or "Search for" when nothing matched. With fromTab, Tab acts on the selected
	/// entry instead.
	/// </summary>
	private Task RenderAutocomplete(bool fromTab = false)
	{
		_lastUsed = this;
		if (!CommandManager.IsActiveSearchBox(this))
		{
			// The box in use is the one keys like "/" go to.
			CommandManager.SetActiveSearchBox(this);
		}

		if (fromTab && TabOnSelected())
		{
			return Task.CompletedTask;
		}

		UpdateButtons();
		var text = _textBox.Text ?? "";

		if (_searchAsYouTypeEnabled && _searchAsYouType && text != (_lastSearchedText ?? ""))
		{
			window.clearTimeout(_timeoutSearchAsYouType);
			_timeoutSearchAsYouType = window.setTimeout(_ =>
			{
				var sr = BuildRequest(_textBox.Text, false);
				_latestSearchRequest = sr;
				RunSearch(sr);
				UpdateSaveButton(sr, false);
			}, 300);
		}

		if (!_showSuggestions)
		{
			return Task.CompletedTask;
		}

		return DoAutocompleteAsync(text);
	}

	/// <summary>Drops the list search in flight, so a late answer does not open the list again.</summary>
	private void StopAutocomplete()
	{
		window.clearTimeout(_timeoutAutocomplete);
		_autocompleteCTS?.Cancel();
		_autocompleteMarker = new object();
	}

	private bool TextBoxHasFocus()
	{
		var active = document.activeElement;
		return active != null && _textBox.Render().contains(active);
	}

	private void TriggerAutocomplete(string text)
	{
		window.clearTimeout(_timeoutAutocomplete);
		_timeoutAutocomplete = window.setTimeout(_ => DoAutocompleteAsync(text).FireAndForget(), 50);
	}

	private async Task DoAutocompleteAsync(string text)
	{
		_autocompleteCTS?.Cancel();
		var cts = new CancellationTokenSource();
		_autocompleteCTS = cts;
		var marker = new object();
		_autocompleteMarker = marker;

		var hasFilters = _activeFilters.Count > 0;
		var showFilters = _showKnownFilters || _knownFiltersEnabled;

		if (string.IsNullOrWhiteSpace(text) && !hasFilters && !showFilters)
		{
			_lastAutocomplete = text;
			_resultsContainer.Render().style.minHeight = "";
			CloseAutocomplete();
			return;
		}

		SearchResult results = null;
		if (!string.IsNullOrWhiteSpace(text) || hasFilters)
		{
			try
			{
				results = await Mosaik.API.Search.SearchAsync(BuildRequest(text, true), 0, maxResultsOnBox, cts.Token);
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch (Exception e)
			{
				if (_autocompleteMarker != marker) return;
				console.error(e.ToString());
			}
		}

		if (_autocompleteMarker != marker) return;
		// The box lost the focus meanwhile (its blur closed the list): the answer is not shown,
		// unless a button of the box took it, which gives it back to the text.
		if (!_isAppCommandBar && !_isAppCommandBarOnModal && !TextBoxHasFocus())
		{
			var active = document.activeElement;
			if (active == null || !_searchBoxContainer.Render().contains(active)) return;
			_textBox.Focus();
			if (_autocompleteMarker != marker) return;
		}

		window.clearTimeout(_timeoutClearResultsContainer);
		_resultsContainer.Show();
		_lastAutocomplete = text;
		_orderedAutocompleteEntries.Clear();
		_autocompleteEntries.Clear();

		if (showFilters)
		{
			RenderKnownFilters(text);
		}

		if (results != null && results.Results != null)
		{
			es5.RegExp highlight = string.IsNullOrWhiteSpace(results.Highlight) ? null : new es5.RegExp(results.Highlight, "gmi");
			foreach (var hit in results.Results)
			{
				if (hit?.Node == null) continue;
				try
				{
					RenderNode(hit, highlight);
				}
				catch (Exception e)
				{
					console.error(e.ToString());
				}
			}

			if (results.StillIndexing)
			{
				RenderStillIndexing();
			}
		}

		if (_autocompleteEntries.Count == 0 && (!string.IsNullOrWhiteSpace(text) || hasFilters))
		{
			RenderOnlySearchFor();
		}

		_hasAutocompleteItems = _autocompleteEntries.Count > 0;
		_resultsContainer.Render().style.minHeight = "";
	}

	private void RenderKnownFilters(string text)
	{
		var typed = (text ?? "").Trim();
		foreach (var kv in _knownFilters)
		{
			var uid = kv.Key;
			if ((uid == _onlyCommandsFilter || uid == _onlyOpenApps) && !_commandsEnabled) continue;
			if (_activeFilters.Any(f => f.Node.UID == uid)) continue;
			var name = T.t(kv.Value.Name);
			if (typed.Length > 0 && name.IndexOf(typed, StringComparison.OrdinalIgnoreCase) < 0 && kv.Value.Name.IndexOf(typed, StringComparison.OrdinalIgnoreCase) < 0) continue;

			var node = KnownFilterNode(uid);
			Action add = () => AddNodeAsFilter(node, uid, true);
			RenderResult(GetTitle(name), node, -1, false, new SettableObservable<string>("./assets/img/icons/filter.svg"), add, add,
				T.t("Enter to filter"), groupKey: T.t("Filters"));
		}
	}

	/// <summary>Takes one entry of the list in list order (for the keyboard), with a caption before it when the group changes.</summary>
	private void RegisterAutocompleteRow(AutocompleteItem item)
	{
		if (_resultsContainer.Render().firstElementChild == null)
		{
			_lastRenderedGroupKey = null;
		}

		var group = item.GroupKey;
		if (group != _lastRenderedGroupKey && group != SEARCH_FOR_KEY && group != STILL_INDEXING_KEY && !string.IsNullOrEmpty(group))
		{
			_resultsContainer.Add(UI.TextBlock(group).Tiny().Secondary().PL(10).PT(8).Class("search-box-group-caption"));
		}
		_lastRenderedGroupKey = group;

		if (!_orderedAutocompleteEntries.Contains(item))
		{
			_orderedAutocompleteEntries.Add(item);
		}
	}

	/// <summary>The mouse over an entry selects it, and only it.</summary>
	private void SelectOnly(AutocompleteItem item)
	{
		foreach (var entry in _orderedAutocompleteEntries)
		{
			if (entry != item && entry.IsSelected) entry.IsSelected = false;
		}
		if (!item.IsSelected) item.IsSelected = true;
	}

	/// <summary>Acts on an entry: what Enter does on it, or else what Tab does.</summary>
	private void InterpretCommand(AutocompleteItem item)
	{
		if (item == null) return;
		_lastUsed = this;
		if (item.OnEnter != null)
		{
			item.OnEnter();
		}
		else
		{
			item.OnTab?.Invoke();
		}
	}

	/// <summary>Tab on the selected entry: its Tab action, or the commands of its node. False when nothing was selected.</summary>
	private bool TabOnSelected()
	{
		var item = _orderedAutocompleteEntries.FirstOrDefault(a => a.IsSelected);
		if (item == null || item.Node == null || item.CustomEntry != null) return false;

		if (item.Node.Type == "_Filter")
		{
			InterpretCommand(item);
			return true;
		}

		var node = item.Node;
		item.SetActive(true);
		var commands = RenderedSearchResult.GetCommands(new SearchHit { Node = node, Highlights = Array.Empty<TextAndUID>() }, () => RenderEditNode(node, null, null), item).ToArray();
		CommandManager.ShowCommandsSearch(commands);
		item.OnTab?.Invoke();
		return true;
	}

	/// <summary>Enter in the box: Shift+Enter searches; otherwise the selected entry of the list drawn for the box's text acts, or the box searches.</summary>
	private void HandleEnter(KeyboardEvent e)
	{
		e.preventDefault();
		if (e.shiftKey)
		{
			TriggerSearch();
			return;
		}

		var selected = _orderedAutocompleteEntries.FirstOrDefault(a => a.IsSelected);
		if (selected != null && _autocompleteIsVisible && _lastAutocomplete == (_textBox.Text ?? "") && (selected.OnEnter != null || selected.OnTab != null))
		{
			InterpretCommand(selected);
		}
		else
		{
			TriggerSearch();
		}
	}

	/// <summary>Escape closes the list first, then clears the box, then closes the box.</summary>
	private void HandleEscape(KeyboardEvent e)
	{
		e.preventDefault();
		if (_autocompleteIsVisible)
		{
			CloseAutocomplete();
			return;
		}

		if (!string.IsNullOrEmpty(_textBox.Text) || _activeFilters.Count > 0 || _activeSearchTemplate.Value != null)
		{
			_textBox.Text = "";
			if (_clearBtnFunc != null) _clearBtnFunc("");
			else ResetAndSearchEverything();
			return;
		}

		_onWillClose?.Invoke();
		_textBox.Render().blur();
	}

	/// <summary>Opens a node from the list: copies a clipboard entry, joins a meeting, or opens the node.</summary>
	private void RenderEditNode(Node node, Action onDone, Action<Action<string>> withEnterText)
	{
		string enterText = null;
		withEnterText?.Invoke(text => enterText = text);

		if (enterText != null && enterText == T.t("Enter to copy"))
		{
			ElectronBridge.CopyToClipboard(node.GetString("TextContent") ?? "");
		}
		else if (enterText != null && enterText == T.t("Enter to join") && !string.IsNullOrEmpty(node.GetString("ConferenceUrl")))
		{
			ElectronBridge.OpenNewWindow(node.GetString("ConferenceUrl"), true);
		}
		else
		{
			StopAutocomplete();
			CloseAutocomplete();
			_onWillClose?.Invoke();
			OpenNodeOnRightPlace(node);
		}

		onDone?.Invoke();
	}

	/// <summary>Opens a node where it belongs: in the main window when called from the command bar, else in a preview.</summary>
	public static void OpenNodeOnRightPlace(Node node)
	{
		if (node == null) return;
		if (IsAppCommandBar && ElectronBridge.IsRunningOnElectron())
		{
			Mosaik.API.Desktop.OpenDashboard(DefaultRoutes.Node(node.UID)).FireAndForget();
			return;
		}
		NodePreview.For(node);
	}

	/// <summary>Nodes the server suggests for the text being typed (command bar), added to the list.</summary>
	private Task HandleSearchSuggestionQueryResult(string data)
	{
		if (string.IsNullOrWhiteSpace(data)) return Task.CompletedTask;

		SearchResult result;
		try
		{
			result = JsonConvert.DeserializeObject<SearchResult>(data);
		}
		catch (JsonException)
		{
			return Task.CompletedTask;
		}

		if (result?.Results == null || result.Results.Length == 0) return Task.CompletedTask;
		var askedFor = result.Request?.Query?.Value;
		if (askedFor != null && askedFor != (_textBox.Text ?? "")) return Task.CompletedTask;

		es5.RegExp highlight = string.IsNullOrWhiteSpace(result.Highlight) ? null : new es5.RegExp(result.Highlight, "gmi");
		foreach (var hit in result.Results)
		{
			if (hit?.Node == null || _autocompleteEntries.Any(a => a.Node != null && a.Node.UID == hit.Node.UID)) continue;
			RenderNode(hit, highlight, T.t("Suggestions"));
		}
		return Task.CompletedTask;
	}

	/// <summary>Gives the keyboard to this box.</summary>
	private void HookOnTextBox()
	{
		_lastUsed = this;
		if (!CommandManager.IsActiveSearchBox(this)) CommandManager.SetActiveSearchBox(this);
		_textBox.Focus();
	}

	/// <summary>Keeps the list at its height while it is filled again, so it does not jump.</summary>
	private void LockPopupContainer()
	{
		if (!_autocompleteIsVisible) return;
		var el = _resultsContainer.Render();
		el.style.minHeight = el.clientHeight + "px";
	}

	private AutocompleteItem ActiveComponentPart() => _orderedAutocompleteEntries.FirstOrDefault(a => a.IsSelected);

	private IComponent GetTitle(string text) => UI.TextBlock(text).SemiBold().Ellipsis();

	/// <summary>An embedded player for a video preview (YouTube links become embed links).</summary>
	private static HTMLElement RenderYoutubePreview(string url)
	{
		var src = url ?? "";
		var m = Regex.Match(src, @"(?:youtube\.com/watch\?v=|youtu\.be/|youtube\.com/embed/)([A-Za-z0-9_\-]+)");
		if (m.Success)
		{
			src = "https://www.youtube.com/embed/" + m.Groups[1].Value;
		}
		var frame = document.createElement("iframe");
		frame.setAttribute("src", src);
		frame.setAttribute("frameborder", "0");
		frame.setAttribute("allowfullscreen", "true");
		frame.style.width = "100%";
		frame.style.height = "100%";
		return frame;
	}

	#endregion

	#region Helpers

	/// <summary>The key of a keyboard event, by its name (keyCode values are not Code values).</summary>
	private static Code KeyOf(KeyboardEvent e)
	{
		var key = e.key ?? "";
		return key.Length > 1 && Enum.TryParse<Code>(key, out var code) ? code : (Code)0;
	}

	private static bool IsMounted(HTMLElement element) => element != null && element.IsMounted();

	/// <summary>Runs the action; a failure is written to the console instead of stopping the caller.</summary>
	private static void Try(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			console.error(e.ToString());
		}
	}

	private static string Translate(string text) => T.t(text ?? "");

	private Task RunOnMainThreadAsync(Action action)
	{
		// The browser runs .NET on its one thread, so this is already the main thread.
		action();
		return Task.CompletedTask;
	}

	#endregion
}
