/*
 * Builds a search box that runs either as a standalone app command bar window or embedded in a
 * page (optionally inside a modal), with filter chips, a text box, clear/save/search buttons and a
 * results dropdown that lives in a separate div attached to ElectronBridge.Body. Key presses,
 * focus and button clicks feed RenderAutocomplete, which fills the observable
 * _autocompleteEntries; its change observer rebuilds every result row and keeps
 * _orderedAutocompleteEntries as the keyboard-navigation order and the owner of selection.
 * UpdateCommandBarHeightAndPosition and CloseAutocomplete place, open and close the dropdown
 * through short timers that cancel each other, so a pending open cannot reattach the list after a
 * close. The _focusOnBlur flag is shared by every handler: while false, blur does not close the
 * list and key events are swallowed, which lets layout updates move focus without side effects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using static Mosaik.API.Desktop;
using Mosaik.Core;
using Mosaik.Schema;
using GraphDB.Schema;
using Tesserae;
using TNT;
using UID;
using Code = Mosaik.FrontEnd.Components.Keys.Code;
using Mosaik.Helpers;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.FrontEnd.Desktop;

using Helpers = Mosaik.Helpers; // namespace Mosaik.FrontEnd.Helpers would hide Mosaik.Helpers here

public partial class SearchBoxComponent : IComponent
{
	/// <summary>
	/// Set by every constructor call, so it reflects the most recently built instance; each
	/// instance's own mode is kept in _isAppCommandBar.
	/// </summary>
	public static bool IsAppCommandBar { get; private set; }

	private readonly Button _escapeBtn;
	private readonly Stack _searchBoxContainer;
	private readonly Stack _container;
	private readonly Stack _filtersContainer;
	private readonly Stack _resultsContainer;
	private readonly Button _searchBtn;
	private readonly Button _clearBtn;
	private Button _saveBtn;
	private Func<SearchRequest, Task> _saveBtnFunc;
	private Action<string> _clearBtnFunc;
	private readonly Stack _commandsContainer;
	private readonly HTMLDivElement _resultsContainerParent;
	/// <summary>
	/// The section keys are translated once per instance, when the component is built.
	/// </summary>
	private readonly string resultsKey = T.t("Results");
	private readonly string pastKey = T.t("Now");
	private readonly string upcomingKey = T.t("Upcoming");
	private readonly string pinnedKey = T.t("Favorites");
	private readonly string contactKey = T.t("Contacts");
	private readonly string orgKey = T.t("Organizations");
	private readonly string moreContactsKey = T.t("More Contacts");
	private readonly string moreOrgsKey = T.t("More Organizations");
	private object _autocompleteMarker;
	private bool _alreadyLoadingQuickAccessData;
	private double _timeoutAutocomplete;
	private bool _autocompleteIsVisible;
	private CancellationTokenSource _autocompleteCTS;
	private ObservableList<AutocompleteItem> _autocompleteEntries;
	private List<AutocompleteItem> _orderedAutocompleteEntries;
	/// <summary>
	/// Handle of the 50 ms open timer in UpdateCommandBarHeightAndPosition; CloseAutocomplete
	/// clears it inside its own deferred callback so a pending open cannot re-add the list after a
	/// close.
	/// </summary>
	private double _timeoutShowHideAutocomplete;
	private ObservableList<FilterItem> _activeFilters;
	private SettableObservable<SearchTemplateProvider> _activeSearchTemplate;
	private readonly TextBox _textBox;
	private readonly TextBlock _resultsCountTxt;
	private bool _resultsCountIsVisible;
	/// <summary>
	/// Also used by CheckTextBoxLength as a character count: texts of 15 to 29 characters get the
	/// 600px width.
	/// </summary>
	private const int maxResultsOnBox = 30;
	/// <summary>
	/// While false, blur leaves the list open and key down/up events are stopped; handlers set it
	/// false around layout changes and restore it after 50 ms.
	/// </summary>
	private bool _focusOnBlur = true;
	private const string SEARCH_FOR_KEY = "SEARCHFOR";
	private const string STILL_INDEXING_KEY = "STILLINDEXING";
	private const string MOST_USED_KEY = "MOSTUSED";
	private EmptyEntriesResponse _emptyBoxEntries = null;
	private List<AutocompleteItem> _cachedRenderedEmptyBoxEntries = null;
	private string _lastAutocomplete = "";
	private SearchRequest _latestSearchRequest = null;
	private readonly bool _isAppCommandBar;
	private readonly bool _isAppCommandBarOnModal;
	private readonly Modal _appCommandBarOnModal;
	private Action<SearchRequest> _onSearch;
	private bool _searchAsYouType;
	private bool _showCommands;
	private bool _showKnownFilters;
	private Action<Button, string> _customClearButtonUpdate = null;
	private Action<Button, SearchRequest> _customSaveButtonUpdate = null;
	private Action<int, string> _onMessageCompletionReceived = null;
	private readonly string _defaultPlaceholder;
	private bool _hasAutocompleteItems;
	private int _searchCounter = 0;
	private int _searchCounterKeyUp = 0;
	/// <summary>
	/// Handle of the 150 ms close timer; CloseAutocomplete clears it before arming a new one, so
	/// repeated closes run the cleanup once.
	/// </summary>
	private double _timeoutClearResultsContainer;
	private Dictionary<UID128, Node> _cachedFilters = new Dictionary<UID128, Node>();
	private SortModeEnum? _initialSortMode = SortModeEnum.PROBABILITY;
	private SortModeEnum _sortMode = SortModeEnum.PROBABILITY;
	private UID64[] _sortBySimilarityUsingIndexes = null;
	private bool _showSuggestions = true;

	private List<CalendarEventImported> _pastEvents = new ();
	private List<CalendarEventImported> _futureEvents = new ();
	private List<Node> _pinned = new ();

	private Helpers.SearchRenderer _parentSearchRenderer;
	private Func<int, string> _formater;
	private Action<KeyboardEvent> _hijackKeyDown = null;
	private Action<KeyboardEvent> _hijackKeyUp = null;
	private readonly HTMLDivElement _escapeMessage;
	/// <summary>
	/// When set and the first new entry carries UndoText, the list shows an Undo button; both clear
	/// paths call it before resetting.
	/// </summary>
	private Action _undoCommandsList = null;
	private ChatMetadata _activeChat;
	private (Emoji, string)[] _emojis;
	private SearchRequest _savedSearchRequest;
	private Action _onWillClose = null;

	public HTMLElement Render() => _container.Render();

	/// <summary>
	/// Only the app command bar changes body classes, opens a websocket and listens to Electron
	/// clear/set-command messages; a non-null appCommandBarOnModal gives the modal variant, which
	/// shares the logo button and hint line but not those hooks.
	/// </summary>
	public SearchBoxComponent(Parameters state, bool isAppCommandBar,
		Action<SearchRequest> onSearch = null,
		SearchRequest initialSearchRequest = null, Action onWillClose = null,
		Modal appCommandBarOnModal = null)
	{
		_onWillClose = onWillClose;
		_isAppCommandBarOnModal = appCommandBarOnModal != null;
		_appCommandBarOnModal = appCommandBarOnModal;
		_isAppCommandBar = isAppCommandBar;
		IsAppCommandBar = isAppCommandBar;

		// Marks the body so the command bar window can be drawn transparent, with an extra class
		// on macOS.
		if (isAppCommandBar)
		{
			if (ElectronBridge.OS == OS.MacOS)
			{
				document.body.classList.add("transparent-search-body-macos");
			}
			document.body.classList.add("transparent-search-body");
		}

		#region Create Buttons and Text Boxes

		// Both command bar variants show a logo instead of a magnifier and have no clear or save
		// button; the null buttons are swapped for Empty() when the container is built.
		if (isAppCommandBar || _isAppCommandBarOnModal)
		{
			string logoUrl = "./assets/img/curiosity-logo.svg";
			// Inside Electron but outside the desktop app, the logo is loaded from the server's
			// graph logo URL.
			if (ElectronBridge.IsRunningOnElectron() && !App.IsDesktopApp)
			{
				logoUrl = REQ.New("graph", "logo").GetURL();
			}

			var logoImg = Image(logoUrl).W(32).H(32).Contain();
			_searchBtn = Button("").ReplaceContent(logoImg)
				.W(48).H(48).NoPadding().NoBackground().NoBorder().NoHover()
				.PR(16).Class("search-box-no-drag");
			_clearBtn = null;
			_saveBtn = null;
			// This box has no clear button: clearing it empties the text and drops its filters.
			_clearBtnFunc = (tb) => { _textBox.Text = ""; RemoveAllFiltersAndSetPlaceholder(_defaultPlaceholder); CloseAutocomplete(); };

			// In the Electron command bar window the logo switches workspaces; elsewhere it
			// reopens the results list.
			if (isAppCommandBar && ElectronBridge.IsRunningOnElectron())
			{
				HookWorkspacesTooltip(_searchBtn);
			}
			else
			{
				_searchBtn.OnClick(() =>
				{
					// The click blurs the text box; disabling _focusOnBlur keeps that blur from
					// closing the list. The flag is restored as soon as RenderAutocomplete
					// returns, not when its result arrives.
					if (!_isAppCommandBarOnModal)
					{
						_focusOnBlur = false;
					}

					RenderAutocomplete();

					if (!_isAppCommandBarOnModal)
					{
						_focusOnBlur = true;
					}
				});
			}
		}
		else
		{
			_searchBtn = UI.SearchBoxButton(UIcons.Magnifier)
				.Tooltip(T.t("Search"));

			_clearBtn = UI.SearchBoxButton(UIcons.CrossSmall)
				.Tooltip(T.t("Clear search box"))
				.Collapse();

			_saveBtnFunc = SaveSearchAsSpace;

			_saveBtn = UI.SearchBoxButton(UIcons.BoxAlt)
				.Collapse()
				.Tooltip(T.t("Save search as Space"))
				.OnClick(() => _saveBtnFunc(_latestSearchRequest))
				.Collapse();

			// Full reset for the embedded box: drops filters and pending undo, turns off
			// search-as-you-type, command and known-filter modes, aborts an in-flight REQ.Request
			// (abort errors are ignored) and runs the reset search.
			_clearBtnFunc = (tb) =>
			{
				_clearBtn.Collapse();
				_saveBtn?.Collapse();
				RemoveAllFiltersAndSetPlaceholder(_defaultPlaceholder);
				if (_undoCommandsList != null)
				{
					_undoCommandsList();
				}

				_lastAutocomplete = "";

				_searchAsYouType = false;
				_showCommands = false;
				_showKnownFilters = false;
				if (REQ.Request != null)
				{
					try
					{
						REQ.Request.Abort();
					}
					catch
					{
					}
				}

				SearchForEverythingAndReset();
			};

			// Unlike _clearBtnFunc, this clears only the text: after the reset search it
			// re-applies the filters of the latest request and restores focus and caret position.
			_clearBtn.OnClick(() =>
			{
				var savedCaretPos = _textBox.CaretPosition;
				if (!string.IsNullOrEmpty(_textBox.Text))
				{
					_clearBtn.Collapse();
					_saveBtn?.Collapse();
					_textBox.Text = "";
					_textBox.SetPlaceholder(_defaultPlaceholder);
					if (_parentSearchRenderer != null)
					{
						// Removes the cached render of the search clipboard node, so it is
						// rendered again after the clear.
						_parentSearchRenderer.CachedRenders.RemoveAll(a => a.Node.UID == IDHelper.SearchClipboard);
					}

					_searchAsYouType = false;
					_showCommands = false;
					_showKnownFilters = false;
					_lastAutocomplete = "";
					if (REQ.Request != null)
					{
						try
						{
							REQ.Request.Abort();
						}
						catch
						{
						}
					}

					SearchForEverythingAndReset();

					AddSpaceAndFilter(_latestSearchRequest.Filters);
					_cachedFilters = _latestSearchRequest.Filters;
					RetakeCurrentSim(true, true);
					_textBox.Focus();
					_textBox.CaretPosition = savedCaretPos;
				}

				// The embedded box also collapses its results list on every click, even when the
				// text was already empty.
				if (!_isAppCommandBar)
				{
					if (_parentSearchRenderer != null)
					{
						_parentSearchRenderer.CachedRenders.RemoveAll(a => a.Node.UID == IDHelper.SearchClipboard);
					}

					_resultsContainer.Collapse();
					_autocompleteIsVisible = false;

					_searchBoxContainer.RemoveClass("search-box-results-container-open");
					_appCommandBarOnModal?.RemoveClass("search-box-results-container-open");
				}
			});

			// After the list renders, an empty query (text of only spaces splits into zero words)
			// with no filters loads the workspace, except in RECENT_BASIC sort mode.
			_searchBtn.OnClick(() =>
			{
				RenderAutocomplete().Then(() =>
				{
					var splitWords = _textBox.Text.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries)
						.Select(a => a.Trim())
						.Where(a => !string.IsNullOrEmpty(a));

					bool hasFilters = _activeFilters?.Count > 0;
					if (hasFilters == false && splitWords.Count() == 0 && _sortMode != SortModeEnum.RECENT_BASIC)
					{
						OnlyGetWorkspace(true);
					}
				});
			});
		}

		_showCommands = false;
		_showKnownFilters = false;
		_defaultPlaceholder = T.t("Type something to search...");

		_textBox = TextBox("")
			.Grow()
			.Class("search-box-input")
			.H(48)
			.UnlockHeight()
			.NoBorder()
			.SetPlaceholder(_defaultPlaceholder);

		_textBox.NoSpellCheck();

		// Starts hidden; CloseAutocomplete shows it again when _resultsCountIsVisible is set.
		_resultsCountTxt = TextBlock("", false, false, TextSize.Small).Secondary().NoWrap().Collapse().Tiny().PR(4);

		// We assign the Action onSearch, it can be null if we don't want it.
		_onSearch = onSearch;

		if (_isAppCommandBar)
		{
			// Same 400px limit CheckTextBoxLength applies to texts under 15 characters.
			_textBox.Render().style.maxWidth = "400px";
		}

		if (_isAppCommandBar)
		{
			// Electron can clear the command bar or put a command into it; one fixed command text
			// acts as a clear, any other text becomes a single-term request passed to SetRequest
			// with true.
			ElectronBridge.OnClearSearchBox(() => { _clearBtnFunc?.Invoke(""); });
			ElectronBridge.OnSetCommandInSearchBox((str) =>
			{
				if (str == "Set search settings to default values")
				{
					_clearBtnFunc?.Invoke("");
				}
				else
				{
					SetRequest(new SearchRequest(new[] {str}), true);
				}
			});
		}

		#endregion

		#region Filter and entries containers

		_filtersContainer = HStack()
			.Class("search-box-filters")
			.AlignItemsCenter();

		// Drops the default component margin so the button sits flush inside the 52px-high row.
		_searchBtn.Class("search-box-searchbutton").Render().classList.remove("tss-default-component-margin");
		// Shows the Esc key glyph; it stays collapsed from construction until shown.
		_escapeBtn = Button("")
				.ReplaceContent(UI.Keys(Code.Escape))
				.W(76).H(48).NoPadding().NoBackground().NoBorder().NoHover()
				.Class("search-box-filter")
				.Class("search-box-escapebtn");

		var _searchBoxContainerTmp = HStack()
			.Class("search-box-container")
			.H(52).WS().AlignItemsCenter();

		// Add the elements to the container:
		_searchBoxContainer = _searchBoxContainerTmp.Children(
			Class(_filtersContainer, "search-box-no-drag"),
			Class(_escapeBtn, "search-box-no-drag"),
			Class(_textBox.PR(8), "search-box-no-drag"),
			_resultsCountTxt,
			Class((IComponent) _clearBtn ?? Empty(), "search-box-no-drag"),
			Class((IComponent) _saveBtn ?? Empty(), "search-box-no-drag"),
			_searchBtn);

		_escapeBtn.Collapse();

		if (_isAppCommandBar)
		{
			_searchBoxContainer.Class("search-box-container-popup");
			_textBox.Medium();
			// The command bar opens its own websocket connection and hands each search-suggestion
			// result to HandleSearchSuggestionQueryResult without awaiting it.
			Websocket.Connect(App.ServerURL, 1000);
			Websocket.Subscribe(_searchBoxContainer, SocketMsgType.SearchSuggestionQueryResult,
				(data) => { HandleSearchSuggestionQueryResult(data).FireAndForget(); });
		}
		else
		{
			if (!_isAppCommandBarOnModal)
			{
				_searchBoxContainer.P(2);
			}

			_searchBoxContainer.MB(10); // Set a space with the sync button.
			_searchBoxContainer.Class("embedded-search-box");
			_textBox.SmallPlus();
		}

		// The dropdown is not a child of _container: UpdateCommandBarHeightAndPosition appends it
		// to ElectronBridge.Body and positions it, and CloseAutocomplete removes it again outside
		// the command bar.
		_resultsContainer = VStack().Class("search-box-results-container").P(2).Collapse();
		_commandsContainer = VStack().Class("search-box-commands-container").P(2).PB(24);

		_resultsContainerParent = Div(_("search-box-results-container-parent"),
			_resultsContainer.Render(),
			_commandsContainer.Render()
		);

		// Keyboard hint line for the command bar variants; CheckTextBoxLength switches the last
		// text between "to close" and "to clear".
		if (_isAppCommandBar || _isAppCommandBarOnModal)
		{
			Class(_resultsContainer, "search-box-has-info-line");
			_escapeMessage = Div(_("search-box-info-text", text: T.t("to close")));
			_resultsContainerParent.appendChild(Div(_("search-box-info-line"),
				Div(_("search-box-info-key", text: "↑")),
				Div(_("search-box-info-key", text: "↓")),
				Div(_("search-box-info-text", text: T.t("to navigate"))),
				Div(_("search-box-info-key", text: "↵")),
				Div(_("search-box-info-text", text: T.t("to open"))),
				Div(_("search-box-info-key", text: "tab")),
				Div(_("search-box-info-text", text: T.t("to select or for options"))),
				Div(_("search-box-info-key", text: "Esc")),
				_escapeMessage
			));
		}

		_autocompleteEntries = new ObservableList<AutocompleteItem>(new AutocompleteItem[] { });

		// Using a list here instead of using the _autocompleteEntries, to control which
		// element of the list is selected and keep the elements order in sync with the UI,
		// so the keyboard selects them in that order.
		_orderedAutocompleteEntries = new List<AutocompleteItem>();

		// Each change rebuilds the whole list from scratch: old rows are cleared and disposed,
		// then every row is created again.
		_autocompleteEntries.ObserveFutureChanges((newEntries) =>
		{
			_resultsContainer.ClearAndDispose();

			// Works on a copy, so filtering and edits to the first entry do not change the
			// observable list.
			var snapshot = newEntries.ToArray();

			if (newEntries.Count == 0)
			{
				_resultsContainer.Add(VStack()
					.Class("search-box-results-container-empty")
					.Children(
						HStack().Children(Icon(UIcons.Search).C("text-tertiary"), TextBlock(T.t("No results found."))
								.Medium()
								.Secondary())
							.P(8).AlignItemsCenter()));
			}
			else
			{
				// Clipboard entries are dropped only when at least one other entry exists: [clip,
				// clip, node] becomes [node], while [clip, clip] is kept as is.
				if (snapshot.Count(a => a.Node?.Type != "_ClipboardEntry") > 0)
				{
					snapshot = snapshot.Where(a => a.Node?.Type != "_ClipboardEntry").ToArray();
				}

				// If the first entry is a search row while a request is still answering, that
				// request is aborted and the row is shown as plain text.
				if (snapshot[0].Method == AutocompleteMethod.Search)
				{
					if (REQ.Request != null)
					{
						// We are still receiving a request response.
						REQ.Request.Abort();
						snapshot[0].Method = AutocompleteMethod.JustText;
					}
				}
				else if (snapshot[0].Node.UID == IDHelper.SearchAutocompleteEmptyEntry)
				{
					snapshot[0].Tag = "autocomplete-search-for";
				}

				// Sort mode is derived in order, so later checks win: text ending in "recent"
				// gives RECENT_BASIC, but an active "pinned" or "recent" filter then resets it to
				// PROBABILITY. Each switch clears the parent renderer's cache.
				if (_textBox.Text.ToLowerInvariant().EndsWith("pinned"))
				{
					_sortMode = SortModeEnum.FAVORITES;
					_parentSearchRenderer.CachedRenders.Clear();
				}

				if (_textBox.Text.ToLowerInvariant().EndsWith("recent"))
				{
					_sortMode = SortModeEnum.RECENT_BASIC;
					_parentSearchRenderer.CachedRenders.Clear();
				}

				if (_activeFilters?.FirstOrDefault(a => a.Text == "pinned") != null)
				{
					_sortMode = SortModeEnum.PROBABILITY;
					_parentSearchRenderer.CachedRenders.Clear();
				}

				if (_activeFilters?.FirstOrDefault(a => a.Text == "recent") != null)
				{
					_sortMode = SortModeEnum.PROBABILITY;
					_parentSearchRenderer.CachedRenders.Clear();
				}

				// Registers the row for keyboard navigation, then renders either the item's custom
				// entry or a ResultSmallComponent for its node.
				void AddEntry(AutocompleteItem item)
				{
					RegisterAutocompleteRow(item);
					if (item.CustomEntry != null)
					{
						item.CustomEntry.FillLine();
						_resultsContainer.Add(item.CustomEntry.R);
						return;
					}

					var result = new ResultSmallComponent(item.Node.UID, item.Node.Schema, App.Graph)
					{
						State =
						{
							Query = (!_isAppCommandBar).Opt(item.Tag)._(item.NamingNodeInUsersLanguage),
							QueryTag = (!_isAppCommandBar).Opt(item.TagText),
							Extra = item.FormatNonConflictingTags(),
							IsSelected = item.IsSelected,
							UseFilterWithIDConstraint = item.Tag == SearchTags.MOCK_QUERY_TEXT,
							ForceConstraintOnName = item.IsSmallPreview,
							Searching = false,
							AfterRenderedAfterSearching = item.Loaded,
							WithoutIcon = item.WithoutIcon,

							OnHideTooltip = () =>
							{
								// Height with items is 76 + scrollHeight; without, it is capped at
								// 75% of the body: body 800, scrollHeight 700 gives min(730, 630)
								// = 630. Blur handling is paused for 50 ms so the relayout cannot
								// close the list.
								_focusOnBlur = false;
								UpdateCommandBarHeightAndPosition(
									(int) (_hasAutocompleteItems
										? 76 + _resultsContainer.Render().scrollHeight
										: Math.Min(
											30 + _resultsContainer.Render().scrollHeight,
											30 + (document.body.clientHeight * 0.75))),
									Do.Nothing);

								window.setTimeout((_) => { _focusOnBlur = true; }, 50);
							},
						}
					};

					// Selection is exclusive: the prioritized row is selected and every other row
					// in both lists is deselected.
					result.OnPrioritized(() =>
					{
						item.IsSelected = true;

						foreach (var entry in _autocompleteEntries)
						{
							if (entry != item)
							{
								entry.IsSelected = false;
							}
						}

						foreach (var entry in _orderedAutocompleteEntries)
						{
							if (entry != item)
							{
								entry.IsSelected = false;
							}
						}

						// Not needed if we closed the popup window
						if (!_isAppCommandBar)
						{
							_focusOnBlur = false;
							UpdateCommandBarHeightAndPosition(
								(int) (_hasAutocompleteItems
									? 76 + _resultsContainer.Render().scrollHeight
									: Math.Min(
										30 + _resultsContainer.Render().scrollHeight,
										30 + (document.body.clientHeight * 0.75))),
								() => { });

							window.setTimeout((_) => { _focusOnBlur = true; }, 50);
						}
					});

					// Rows with a tooltip ignore clicks; others drop any pending undo and run
					// InterpretCommand on their item.
					result.OnClick(() =>
					{
						if (item.Tooltip != null)
						{
							return;
						}

						Try(() => { _undoCommandsList = null; });
						InterpretCommand(item);
					});

					_resultsContainer.Add(result);
				}

				AddEntry(snapshot[0]); // Focus the first one.

				foreach (var res in snapshot.Skip(1))
				{
					AddEntry(res);
				}
			}

			// After a rebuild the command bar always starts with exactly one selection, the first
			// ordered entry.
			if (_isAppCommandBar)
			{
				if (_orderedAutocompleteEntries.Count > 0)
				{
					// This helps to control what entry is the selected one when
					// receiving new entries or updating the list.
					// Unselect all elements first just in case it is null or has more than 1:
					if (_orderedAutocompleteEntries.Any(item => item.IsSelected))
					{
						foreach (var item in _orderedAutocompleteEntries)
						{
							item.IsSelected = false;
						}
					}

					_orderedAutocompleteEntries[0].IsSelected = true;
				}
			}

			if (!_isAppCommandBar)
			{
				// Embedded height is 63 + 10 (with items) or 4 + clientHeight - 5, e.g. 268 for a
				// 200px list with items. The callback runs only when the dropdown is first
				// attached and re-appends it to Body when its seventh ancestor is Body or its
				// ancestor chain ends before the sixth level.
				UpdateCommandBarHeightAndPosition(63 + (_hasAutocompleteItems ? 10 : 4) + _resultsContainer.Render().clientHeight - 5, () =>
				{
					if (_resultsContainerParent.parentElement?.parentElement?.parentElement?.parentElement
						    ?.parentElement
						    ?.parentElement?.parentElement ==
						ElectronBridge.Body ||
						_resultsContainerParent.parentElement?.parentElement?.parentElement?.parentElement
						    ?.parentElement?.parentElement == null)
					{
						ElectronBridge.Body.appendChild(_resultsContainerParent);
					}
				});
			}
			else
			{
				// The command bar's list is placed (and mounted) with its rows.
				UpdateCommandBarHeightAndPosition(76 + _resultsContainer.Render().scrollHeight, Do.Nothing);
			}

			// The Undo button remembers whether command mode was on so it can restore it after
			// undoing.
			if (_undoCommandsList != null && snapshot.Length > 0 && snapshot[0].UndoText != null)
			{
				var _wasInCommandsMode = _showCommands;
				if (_parentSearchRenderer != null)
				{
					_parentSearchRenderer.CachedRenders.RemoveAll(a => a.Node.UID == IDHelper.SearchClipboard);
				}

				var text = T.t("Undo");
				var component = Button("")
					.Clip()
					.OnClick(() =>
					{
						// Undo only undoes the set filter.
						_undoCommandsList();
						// Drops up to three of the newest cached renders but always leaves one: 5
						// cached become 2, 2 become 1.
						for (var i = 0; i < 3 && _parentSearchRenderer.CachedRenders.Count > 1; i++)
						{
							_parentSearchRenderer.CachedRenders.RemoveAt(_parentSearchRenderer.CachedRenders.Count - 1);
						}

						RetakeCurrentSim();
						_showCommands = _wasInCommandsMode;
					})
					.ReplaceContent(
						HStack()
							.Children(
								TextBlock(text, true, false, TextSize.Tiny, TextWeight.SemiBold)
										.C("text-tertiary")
										.Collapse()
									.Tiny()
									.FS(10)
									.LetterSpacing(0.5)
									.NoWrap()
									.NoSelect()
									.MinWidth(80.px())
									.TextAlign(TextAlign.Left),
								Spacer())
							.P(12, 0));

				// The Undo button is only inserted outside the command bar.
				if (!_isAppCommandBar)
				{
					component.Show();
					_resultsContainer.InsertInBeginning(
						component,
						HR());
				}
			}

			// An Options button appears when the add-space entry is in the list; clicking adds a
			// space with no filters and refreshes the list 2 seconds later.
			if (snapshot.FirstOrDefault(a => a.Node?.UID == AddSpaceUID) != null)
			{
				var component = Button("")
					.Clip()
					.OnClick(() =>
					{
						AddSpaceAndFilter(new Dictionary<UID128, Node>());
						Do.After(2000, () => RenderAutocomplete());
					})
					.ReplaceContent(
						HStack()
							.Children(
								TextBlock(T.t("Options"), true, false, TextSize.Tiny, TextWeight.SemiBold)
										.C("text-tertiary")
										.Collapse()
									.Tiny()
									.FS(10)
									.LetterSpacing(0.5)
									.NoWrap()
									.NoSelect()
									.MinWidth(80.px())
									.TextAlign(TextAlign.Left),
								Spacer())
							.P(12, 4));

				// With only that entry the button goes below it; otherwise it is placed at the top
				// with a rule.
				if (snapshot.Length == 1)
				{
					_resultsContainer.Add(component);
				}
				else
				{
					_resultsContainer.InsertInBeginning(component, HR());
				}
			}
		});

		_activeFilters = new ObservableList<FilterItem>(new FilterItem[] { });
		_activeSearchTemplate = new SettableObservable<SearchTemplateProvider>(null);

		// A change to either the filter list or the active template re-renders the chips.
		var combinedObservable = new CombinedObservable<IReadOnlyList<FilterItem>, SearchTemplateProvider>(
			_activeFilters,
			_activeSearchTemplate);

		combinedObservable.ObserveFutureChanges((snapshot) =>
		{
			RenderActiveFilters();
		});

		_container = VStack()
			.Class("search-box-parent-container")
			.Children(_searchBoxContainer);

		if (isAppCommandBar)
		{
			_container.WhenMounted(() => { });
			// The command bar starts faded (below) and shows once its window has it on the page.
			_container.WhenMounted(() => _container.Show());
		}

		// The command bar starts faded above its siblings and is shown once mounted in its window.
		if (isAppCommandBar)
		{
			_container.Fade().Render().style.zIndex = "1";
		}

		// Only the plain embedded box opens the list on focus; both command bar variants get their
		// list through HookOnTextBox on mount or window focus.
		if (!_isAppCommandBar && !_isAppCommandBarOnModal)
		{
			_textBox.OnFocus((_, _) => { RenderAutocomplete(); });
		}

		_textBox.OnBlur((sender, e) =>
		{
			if (_focusOnBlur)
			{
				CloseAutocomplete();
			}
		});

		_textBox.OnKeyDown((_, e) =>
		{
			// While layout work has _focusOnBlur off, keys are swallowed entirely; otherwise they
			// are kept from page-level handlers.
			if (_focusOnBlur == false)
			{
				e.stopImmediatePropagation();
				return;
			}

			e.stopPropagation();

			var key = KeyOf(e);
			switch (key)
			{
				case Code.ArrowUp:
					{
						if (ElectronBridge.IsRunningOnElectron()) ElectronBridge.HideCursor();
						break;
					}
				case Code.ArrowDown:
					{
						if (ElectronBridge.IsRunningOnElectron()) ElectronBridge.HideCursor();
						break;
					}
				case Code.Enter:
					{
						HandleEnter(e);
						break;
					}
				case Code.Escape:
					{
						HandleEscape(e);
						break;
					}
				case Code.Tab:
					{
						// Tab acts on the list (on key up) instead of leaving the box.
						e.preventDefault();
						break;
					}
				// Runs on key down, before the text changes, so an empty box means the key deletes
				// nothing and is used to clear everything instead.
				case Code.Backspace:
				case Code.Delete:
					{
						Console.WriteLine("Delete");
						// When pressing backspace or delete and the text box is empty, remove it all!
						if (_textBox.Text.Length == 0)
						{
							e.preventDefault();
							if (!_isAppCommandBar && _parentSearchRenderer != null)
							{
								_parentSearchRenderer.CachedRenders.Clear();
							}

							_clearBtnFunc?.Invoke(_textBox.Text);

							// The command bar resets to an empty placeholder, the embedded box to
							// the default one.
							var resetText = _isAppCommandBar ? "" : _defaultPlaceholder;
							if (_textBox.Text.Length == 0)
							{
								_textBox.SetPlaceholder(resetText);
							}

							_searchBtn.Collapse();
						}
						else if (_textBox.Text.Length == 1 && _clearBtn != null)
						{
							_clearBtn.Collapse();
							_saveBtn?.Collapse();
						}

						break;
					}
			}
		});

		_textBox.OnKeyUp((_, e) =>
		{
			if (ElectronBridge.IsRunningOnElectron()) ElectronBridge.ShowCursor();

			if (_focusOnBlur == false)
			{
				e.stopImmediatePropagation();
				return;
			}

			e.stopPropagation();

			// Each key up raises the dropdown above layers opened since it was shown.
			_resultsContainerParent.style.zIndex = Layers.AboveCurrent();

			var key = KeyOf(e);
			switch (key)
			{
				case Code.ArrowUp:
				case Code.ArrowDown:
					{
						Console.WriteLine("ArrowUp/Down");
						// The command bar moves selection one step in display order, only if the
						// current row is rendered. At either end the selection is removed and not
						// moved: with 3 rows and index 2 selected, ArrowDown leaves none selected.
						if (_isAppCommandBar)
						{
							var selectedIndex =
								_orderedAutocompleteEntries.FindIndex(a => a.IsSelected);
							if (selectedIndex != -1 &&
							    _orderedAutocompleteEntries[selectedIndex].IsRendered)
							{
								if (_orderedAutocompleteEntries[selectedIndex].IsSelected)
								{
									_orderedAutocompleteEntries[selectedIndex].IsSelected = false;
								}
								_orderedAutocompleteEntries[selectedIndex].ResetDropdown();

								if (key == Code.ArrowUp && selectedIndex > 0)
								{
									_orderedAutocompleteEntries[--selectedIndex].IsSelected = true;
								}
								else if (key == Code.ArrowDown &&
								         selectedIndex < _orderedAutocompleteEntries.Count - 1)
								{
									_orderedAutocompleteEntries[++selectedIndex].IsSelected = true;
								}
							}
						}
						else
						{
							// The embedded box moves the caret to the start or end; ArrowDown
							// selects the last entry and ArrowUp deselects it.
							if (_orderedAutocompleteEntries.Count > 0)
							{
								var selected = _orderedAutocompleteEntries.FirstOrDefault(a => a.IsSelected);
								if (selected != null)
								{
									selected.IsSelected = false;
									selected.ResetDropdown();
								}
							}

							_textBox.CaretPosition = key == Code.ArrowUp ? 0 : _textBox.Text.Length;
							if (_orderedAutocompleteEntries.Count > 0)
							{
								_orderedAutocompleteEntries.Last().IsSelected = key == Code.ArrowDown;
							}
						}

						break;
					}

				case Code.Enter:
				case Code.Escape:
					// Handled on key down.
					break;

				// Tab selects the highlighted row's options; with nothing selected the command bar
				// selects its first row, though item stays null for the branch below.
				case Code.Tab:
					{
						Console.WriteLine("Tab");
						var item = _autocompleteEntries.FirstOrDefault(a => a.IsSelected);

						void hookOnTimeOut(params object[] args)
						{
							HookOnTextBox();
							_textBox.Focus();
						}

						if (item == null)
						{
							if (_isAppCommandBar)
							{
								if (_orderedAutocompleteEntries.Count > 0)
								{
									_orderedAutocompleteEntries[0].IsSelected = true;
								}
							}
						}

						_searchAsYouType = false;
						// With no selected text, known filters are hidden and focus is re-hooked
						// after 125 ms; search-as-you-type is on during the render. With a
						// selection, commands are hidden and the render runs with it off.
						if (item == null || string.IsNullOrEmpty(item.Text))
						{
							_showKnownFilters = false;
							window.setTimeout(hookOnTimeOut, 125);
							_searchAsYouType = true;
						}
						else
						{
							_showCommands = false;
						}

						RenderAutocomplete(true);
						_searchAsYouType = true;
						break;
					}

				// Any other key is typing: the popup is locked, the box width adjusted, the list
				// shown and re-rendered, then the active component part is shown again without
				// animation.
				default:
					{
						Console.WriteLine("OK");
						LockPopupContainer();

						_searchAsYouType = false;
						CheckTextBoxLength();

						_searchCounterKeyUp++;
						_resultsContainer.Show();

						var componentPart = ActiveComponentPart();
						_searchAsYouType = true;

						RenderAutocomplete().Then(() =>
						{
							componentPart?.ShowWithoutAnimations();
						});
						break;
					}
			}
		});

		// The command bar window re-hooks its text box whenever the Electron window or the DOM
		// window regains focus.
		if (_isAppCommandBar)
		{
			ElectronBridge.OnWindowFocus += () =>
			{
				HookOnTextBox();
			};
			window.onfocus += (_) =>
			{
				HookOnTextBox();
			};
		}

		#endregion

		DomObserver.WhenMounted(_container.Render(), () => { });
		DomObserver.WhenMounted(_container.Render(), () =>
		{
			if (_isAppCommandBar || _isAppCommandBarOnModal) HookOnTextBox();
		});

		// Applied last, after all handlers and observers exist, so the initial request drives the
		// normal render path.
		if (initialSearchRequest != null)
		{
			SetRequest(initialSearchRequest);
		}
	}

	/// <summary>
	/// Closing is deferred by 150 ms, while _hasAutocompleteItems drops at once so height
	/// calculations in between use the no-items formula. Outside the command bar the dropdown is
	/// detached; the command bar keeps it attached and empty.
	/// </summary>
	private void CloseAutocomplete()
	{
		window.clearTimeout(_timeoutClearResultsContainer);
		_hasAutocompleteItems = false;

		_timeoutClearResultsContainer = window.setTimeout(_ =>
		{
			window.clearTimeout(_timeoutShowHideAutocomplete);
			_resultsContainer.Clear();

			if (!_isAppCommandBar && IsMounted(_resultsContainerParent))
			{
				_resultsContainerParent.remove();
			}

			_autocompleteIsVisible = false;
			if (!_isAppCommandBar)
			{
				if (_resultsCountIsVisible)
					_resultsCountTxt.Show();
				_searchBoxContainer.RemoveClass("search-box-results-container-open");
				_appCommandBarOnModal?.RemoveClass("search-box-results-container-open");
			}
		}, 150);
	}

	/// <summary>
	/// Grid layout applies when an images or clipboard filter is active, or the active template's
	/// provider is Giphy, Unsplash, Emoji or IconFinder.
	/// </summary>
	private bool ShowResultsInGrid()
	{
		return _activeFilters.Any(f => f.Node.UID == _onlyImages || f.Node.UID == _onlyClipboard) ||
		       (_activeSearchTemplate.Value != null && ((
			        _activeSearchTemplate.Value.KnownProvider == KnownSearchProviders.Giphy ||
			        _activeSearchTemplate.Value.KnownProvider == KnownSearchProviders.Unsplash ||
			        _activeSearchTemplate.Value.KnownProvider == KnownSearchProviders.Emoji) ||
			        _activeSearchTemplate.Value.KnownProvider == KnownSearchProviders.IconFinder));
	}

	/// <summary>
	/// The cast truncates fractional heights, e.g. 630.6 becomes 630.
	/// </summary>
	private void UpdateCommandBarHeightAndPosition(double containerSize, Action refreshHeight) => UpdateCommandBarHeightAndPosition((int) containerSize, refreshHeight);

	/// <summary>
	/// The command bar measures a rect at the origin with the body's width and the given height;
	/// the embedded box uses the search row's live rect. Example: top 100, height 52, left 20,
	/// width 600 gives top 141px, left 10px, width 600px, stretched to the viewport bottom.
	/// </summary>
	private void UpdateCommandBarHeightAndPosition(int containerSize, Action refreshHeight)
	{
		DOMRect boundingBox;
		if (_isAppCommandBar)
		{
			boundingBox = new DOMRect(0, 0, document.body.clientWidth, containerSize);
		}
		else
		{
			boundingBox = _searchBoxContainer.Render().getBoundingClientRect().As<DOMRect>();
		}

		_resultsContainerParent.style.top = (boundingBox.top + boundingBox.height + -11).ToString() + "px";
		_resultsContainerParent.style.left = (boundingBox.left - 10).ToString() + "px";
		_resultsContainerParent.style.width = boundingBox.width.ToString() + "px";
		_resultsContainerParent.style.bottom = "0px";

		window.clearTimeout(_timeoutShowHideAutocomplete);
		// After 50 ms the open class is added and, only when not yet mounted, the dropdown is
		// attached and shown; refreshHeight runs only on that first attach and only outside the
		// command bar.
		_timeoutShowHideAutocomplete = window.setTimeout((___) =>
		{
			_searchBoxContainer.Class("search-box-results-container-open");
			_appCommandBarOnModal?.Class("search-box-results-container-open");

			if (!IsMounted(_resultsContainerParent))
			{
				ElectronBridge.Body.appendChild(_resultsContainerParent);
				_resultsContainer.Show();
				if (!_isAppCommandBar)
				{
					refreshHeight();
				}
			}
			_resultsContainerParent.style.zIndex = Layers.AboveCurrent();

		}, 50);

		_autocompleteIsVisible = true;
	}

	/// <summary>
	/// Width grows with character count: under 15 gives 400px, 15 to 29 gives 600px (20 characters
	/// gives 600px), 30 or more removes the limit.
	/// </summary>
	private void CheckTextBoxLength()
	{
		var length = _textBox.Text.Length;
		if (length < 15)
		{
			_textBox.Render().style.maxWidth = "400px";
		}
		else if (length < maxResultsOnBox)
		{
			_textBox.Render().style.maxWidth = "600px";
		}
		else
		{
			_textBox.Render().style.maxWidth = "";
		}

		if (_escapeMessage != null) // only the command bars have the message
			_escapeMessage.textContent =
				string.IsNullOrEmpty(_textBox.Text) && _activeFilters.Count == 0 && _activeSearchTemplate.Value == null
					? T.t("to close")
					: T.t("to clear");
	}

	/// <summary>
	/// Tooltip and click handler for the logo button in the Electron command bar; a click resets to
	/// a search for everything.
	/// </summary>
	private static void HookWorkspacesTooltip(Button searchButton)
	{
		searchButton
			.Tooltip(T.t("Switch Workspace"));

		searchButton.OnClick(() =>
		{
			SearchForEverythingAndReset();
		});
	}

	/// <summary>
	/// Active iframes with an accessible document are followed into their own active element;
	/// otherwise the parent chain is walked looking for a contentEditable value of "true" in any
	/// letter case.
	/// </summary>
	public static bool IsContentEditable(HTMLElement activeElement)
	{
		if (activeElement == null) return false;

		if (activeElement.tagName == "IFRAME")
		{
			var iframe = activeElement.As<HTMLIFrameElement>();
			if (iframe.contentDocument != null)
			{
				return IsContentEditable(iframe.contentDocument.activeElement.As<HTMLElement>());
			}
		}

		for (; activeElement.parentElement != null; activeElement = activeElement.parentElement)
		{
			if (string.Equals(activeElement.contentEditable, "true", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// After removal the selection moves to the previous neighbour, or to the new first row when
	/// the first one was removed: from [a, b, c], removing b selects a, removing a selects b.
	/// </summary>
	private void RemoveFromOrderedList(AutocompleteItem autocompleteItem)
	{
		var index = _orderedAutocompleteEntries.IndexOf(autocompleteItem);
		if (index >= 0)
		{
			_orderedAutocompleteEntries.RemoveAt(index);
			autocompleteItem.IsSelected = false;

			// Select the first one by default if there is any element on the list:
			if (_orderedAutocompleteEntries.Count > 0)
			{
				if (index > 0)
				{
					_orderedAutocompleteEntries[index - 1].IsSelected = true;
				}
				else
				{
					_orderedAutocompleteEntries[index].IsSelected = true;
				}
			}
		}
	}
}
