/*
 * Lets the user build a list of contacts from a text box: typed or pasted email addresses become
 * chips, and typing also runs a debounced contact search whose results appear in a dropdown. Each
 * key-up goes to TriggerAutocomplete, then DoAutocompleteSearchFor, then RenderNode and
 * RenderResult, which add AutocompleteItem rows to _autocompleteEntries. That list's observer
 * regroups the rows, positions them and mounts them into the document body. Choosing a row adds a
 * SelectedContact to _selectedContacts, whose observer rebuilds the chip row and raises Changed.
 * Two static fields, shared by every instance, let a chip be dragged from one picker and dropped
 * into another.
 */
using Tesserae;
using System.Collections.Generic;
using static Tesserae.UI;
using System;
using System.Linq;
using H5;
using System.Text.RegularExpressions;
using static TNT.T;
using Mosaik.Schema;
using Mosaik.Helpers;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Components;
using System.Threading.Tasks;
using Dom = H5.Core.dom;
using Es = H5.Core.es5;

namespace Mosaik.FrontEnd.Desktop
{
	public class ContactPicker : IComponent
	{
		/// <summary>
		/// Static so that a chip dragged out of one picker can be dropped on any picker instance;
		/// it is set on dragstart and cleared on drop or dragend.
		/// </summary>
		static SelectedContact _dragging;
		/// <summary>
		/// Removes the dragged chip from the picker that held it at dragstart; the drop handler
		/// calls it before adding the chip to its own list.
		/// </summary>
		static Action _wasDragged;

		public class SelectedContact : IComponent
		{
			readonly IComponent _content;

			public Node Node { get; }
			public string Email { get; }
			public string DisplayName { get; }
			/// <summary>
			/// Picker that currently holds the chip. Removal by context menu or by drag goes
			/// through Owner, so after a drop moves the chip, removal acts on the new picker's
			/// list.
			/// </summary>
			internal ContactPicker Owner;

			public SelectedContact(IComponent content, Node node, string email, string displayName)
			{
				_content = content;
				Node = node;
				Email = email;
				DisplayName = displayName;
			}

			public Dom.HTMLElement Render() => _content.Render();
		}

		class AutocompleteItem : IComponent
		{
			readonly IComponent _content;
			readonly IComponent _selectKeys;
			/// <summary>
			/// Static timer handle shared by all items: each click clears it before scheduling, so
			/// several clicks within 25ms, even on different rows, run only the last OnSelect.
			/// </summary>
			static double _triggerOnce;

            public Action OnSelect { get; private set; }
            public Node Node { get; }
            public string GroupKey { get; }

			public bool IsSelected
			{
				// Selection is kept only as a CSS class on the rendered row, so rendering and
				// selection state cannot disagree.
				get => _content.Render().classList.contains("rendered-search-result-active");
				set
				{
					var element = _content.Render();
					if (value)
					{
						_selectKeys?.Show();
                        element.classList.add("rendered-search-result-active");
                        // scrollIntoViewIfNeeded is not available in every browser; when the call
                        // throws, plain scrollIntoView is used instead.
                        try
                        {
                            element.scrollIntoViewIfNeeded();
                        } catch
                        {
                            element.scrollIntoView();
                        }
						
					}
					else
					{
                        _selectKeys?.Collapse();
						element.classList.remove("rendered-search-result-active");
					}
				}
			}

			public AutocompleteItem(string groupKey, IComponent content, Node node, IComponent selectKeys, Action onSelect)
			{
				_content = content;
				_selectKeys = selectKeys;
				OnSelect = onSelect;
                Node = node;
                GroupKey = groupKey;
				if (_selectKeys != null)
				{
					var sd = _selectKeys.Render();
					// Stopping mousedown keeps the default focus change from happening, so
					// clicking a row or key hint does not blur the text box and trigger its blur
					// handler.
					sd.onmousedown += e => e.StopEvent();
					sd.onclick += e =>
					{
						if (OnSelect != null)
						{
							e.StopEvent();
							Dom.window.clearTimeout(_triggerOnce);
							_triggerOnce = Dom.window.setTimeout((_) =>
							{
								OnSelect();
							}, 25);
						}
					};
				}
                var co = _content.Render();
				co.onmousedown += e => e.StopEvent();
                co.onclick += e =>
				{
					if (OnSelect != null)
					{
						e.StopEvent();
						Dom.window.clearTimeout(_triggerOnce);
						_triggerOnce = Dom.window.setTimeout((_) =>
						{
							OnSelect();
						}, 25);
					}
				};
			}

			public Dom.HTMLElement Render() => _content.Render();
		}

        readonly Stack _searchBoxContainer;

        readonly Stack _container;

        readonly string _token;

		readonly Stack _resultsContainer;

		/// <summary>
		/// Identity of the newest search; a response is applied only while its marker is still this
		/// object, so late answers to older queries are dropped.
		/// </summary>
		object _autocompleteMarker;
		double _autocompleteTimeout;
		bool _autocompleteIsVisible = false;

		/// <summary>
		/// Cancelled and replaced each time a debounced search starts, so the previous request's
		/// token is cancelled.
		/// </summary>
		System.Threading.CancellationTokenSource _autocompleteCTS = null;
		private ObservableList<AutocompleteItem> _autocompleteEntries;
		/// <summary>
		/// Rows in the order GroupItems emitted them; arrow-key navigation walks this list because
		/// grouping can reorder rows relative to _autocompleteEntries.
		/// </summary>
		List<AutocompleteItem> _orderedAutocompleteEntries = new List<AutocompleteItem>();
		/// <summary>
		/// Text of the last search whose results were applied; TriggerAutocomplete does nothing
		/// when asked for the same text again.
		/// </summary>
		private string _lastAutocomplete = "";
		/// <summary>
		/// One timer for both showing and hiding the results panel; each new request clears the
		/// pending one, so only the most recent show or hide runs.
		/// </summary>
		double _timeoutShowHideAutocomplete;
		ObservableList<SelectedContact> _selectedContacts;

		public event Action<IReadOnlyList<SelectedContact>> Changed;

		readonly TextBox _textBox;

		public Dom.HTMLElement Render() => _container.Render();

		public ContactPicker() {
			_textBox = Tesserae.UI.Id(Tesserae.UI.TextBox(""), "contacts-picker").Grow(1).H(36).UnlockHeight().NoBorder().PR(8).Medium().NoSpellCheck();
			_searchBoxContainer = Tesserae.UI.Id(Tesserae.UI.HStack().MinHeight(41.px()).WS().Wrap().AlignItemsCenter().P(2),
				"contact-picker-container").Children(_textBox);
			_searchBoxContainer.Class("embedded-contact-picker");
			// The results panel is not a child of the picker: it is appended to the document body
			// when needed and placed with top/left/width taken from the search box.
			_resultsContainer = Tesserae.UI.Id(Tesserae.UI.VStack().WS().Margin(10.px()).P(2).MaxHeight(300.px()).Collapse(), "contact-picker-results-container").ScrollY();
			_autocompleteEntries = new ObservableList<AutocompleteItem>();
			// Fires on every change, including each single Add while results stream in, so the
			// panel is regrouped and repositioned once per result.
			_autocompleteEntries.ObserveFutureChanges(items =>
			{
                var renderedByAutocomplete = _resultsContainer.Render();

				_resultsContainer.Children(GroupItems(items));

                if (items.Count > 0)
				{
					// Example: a search box at top 100, height 41, left 50, width 400 gives a
					// panel at top 141px, left 40px, width 400px.
					var rect = _searchBoxContainer.Render().getBoundingClientRect().As<Dom.DOMRect>();
					renderedByAutocomplete.style.top = (rect.top + rect.height) + "px";
					renderedByAutocomplete.style.left = (rect.left - 10) + "px";
					renderedByAutocomplete.style.width = (rect.width) + "px";

					Dom.window.clearTimeout(_timeoutShowHideAutocomplete);
					// Mounting waits 50ms. A search clears the list and then adds rows, so the
					// hide from the clear is cancelled here when results follow quickly.
					_timeoutShowHideAutocomplete = Dom.window.setTimeout((_) =>
					{
						if (!renderedByAutocomplete.IsMounted())
						{
							ElectronBridge.Body.appendChild(_resultsContainer.Render());
							_resultsContainer.Show();
						}
						renderedByAutocomplete.style.zIndex = Layers.AboveCurrent();
						_textBox.Focus();
					}, 50);
					_autocompleteIsVisible = true;
                    foreach (var entry in items)
					{
						// Pointer position at mouseenter; a row is selected by hovering only after
						// the pointer moves more than 5px from it. A move of (3,4) gives 25 and
						// does not select, while (4,4) gives 32 and does.
						double x = 0, y = 0;
						var rendered = entry.Render();
						rendered.onmouseenter += e =>
						{
							var me = e.As<Dom.MouseEvent>();
							x = me.x;
							y = me.y;
						};
						rendered.onmousemove += e =>
						{
							if (!entry.IsSelected) // only if movement exceeds 5px to prevent selecting unintentionally
							{
								var me = e.As<Dom.MouseEvent>();
								var diffX = x - me.x;
								var diffY = y - me.y;
								if (diffY * diffY + diffX * diffX > 25)
								{
									foreach (var e3 in _autocompleteEntries.Value)
									{
										e3.IsSelected = (e3 == entry);
									}
								}
							}
						};
						rendered.onmouseleave += e =>
						{
							entry.IsSelected = false;
						};
					}
				}
				else
				{
					Dom.window.clearTimeout(_timeoutShowHideAutocomplete);
					_timeoutShowHideAutocomplete = Dom.window.setTimeout((_) =>
					{
						if (renderedByAutocomplete.IsMounted())
						{
							renderedByAutocomplete.remove();
						}
					}, 50);
					_autocompleteIsVisible = false;
				}		
			});

			_selectedContacts = new ObservableList<SelectedContact>();
            // Chips are shown before the text box. Changed receives the full current list after
            // every add, remove or drop.
            _selectedContacts.ObserveFutureChanges(items =>
			{
                if (items.Count > 0)
				{
					_searchBoxContainer.Children(items, _textBox);
				}
				else
				{
					_searchBoxContainer.Children(_textBox);
				}

				Changed?.Invoke(items);
            });
			_container = Tesserae.UI.VStack().Children(_searchBoxContainer);

			MakeDropTarget(_searchBoxContainer);

			// Because the results panel lives in the body, it has to be removed explicitly when
			// the picker leaves the DOM, or it would stay on screen.
			DomObserver.WhenRemoved(_container.Render(), () =>
			{
				var el = _resultsContainer.Render();
				if (el.IsMounted())
				{
					el.remove();
				}
			});
			_textBox
				.OnBlur((tb, _) =>
				{
					// Blur turns typed addresses into chips without refocusing. The panel is
					// removed after 100ms on the shared show/hide timer, so a later show request
					// cancels the removal.
					TryCaptureEmails(true);
					Dom.window.clearTimeout(_timeoutShowHideAutocomplete);
					_timeoutShowHideAutocomplete = Dom.window.setTimeout((___) =>
					{

						var el = _resultsContainer.Render();
						if (el.IsMounted())
						{
							el.remove();
						}
					}, 100);
				})
				.OnKeyDown((tb, e) =>
				{
					if (e.key == "Enter" || e.key == "Tab")
					{
						// Enter and Tab pick the highlighted row on keydown. With no highlighted
						// row the key passes through, and the keyup handler then tries to capture
						// email addresses.
						if (_autocompleteIsVisible && _autocompleteEntries.Value.FirstOrDefault(i => i.IsSelected) is AutocompleteItem selectedItem && selectedItem.OnSelect != null)
						{
							selectedItem.OnSelect();
							e.StopEvent();
						}
					}
					else if (e.key == "Backspace")
					{
						// Backspace removes the last chip only when the caret is at position 0
						// with no selection. The list is then cleared and the search rerun,
						// because the exclusion list of selected contacts has changed.
						if (_selectedContacts.Count > 0)
						{
							// The real input element is the first child of the TextBox's rendered
							// element.
							var htmlInput = (_textBox.Render().As<Dom.HTMLElement>().firstElementChild).As<Dom.HTMLInputElement>();
							if (htmlInput.selectionStart == 0 && htmlInput.selectionEnd == 0)
							{
								e.StopEvent();
								_selectedContacts.RemoveAt(_selectedContacts.Count - 1);
								_autocompleteEntries.Clear();
								if (!string.IsNullOrWhiteSpace(tb.Text))
								{
									TriggerAutocomplete(tb.Text);
								}
								
								_textBox.Focus();
							}
						}
					}
					else if (e.key == "Escape")
					{
						if (_autocompleteEntries.Any())
						{
							e.StopEvent();
							CloseAutocomplete();
						}
					}
					else if (e.key == "ArrowUp")
					{
						if (_autocompleteIsVisible)
						{
							// ArrowUp wraps: with no highlighted row it picks index 0; otherwise
							// it moves up one. With 3 rows and row 0 highlighted, the index
							// becomes -1 and the last row is highlighted.
							var arr = _orderedAutocompleteEntries;
							var idx = arr.FindIndex(a => a.IsSelected);
							if (idx == -1)
							{
								idx = 0;
							}
							else
							{
								idx--;
							}
							arr.ForEach(ae => ae.IsSelected = false);
							if (idx < 0)
							{
								arr.Last().IsSelected = true;
							}
							else
							{
								arr[idx].IsSelected = true;
							}
							e.StopEvent();
						}
					}
					else if (e.key == "ArrowDown")
					{
						if (_autocompleteIsVisible)
						{
							// ArrowDown wraps: with 3 rows and row 2 highlighted, the index
							// becomes 3, which is past the end, so row 0 is highlighted.
							var arr = _orderedAutocompleteEntries;
							var idx = arr.FindIndex(a => a.IsSelected);
							if (idx == -1)
							{
								idx = 0;
							}
							else
							{
								idx++;
							}
							arr.ForEach(ae => ae.IsSelected = false);
							if (idx >= _orderedAutocompleteEntries.Count)
							{
								arr.First().IsSelected = true;
							}
							else
							{
								arr[idx].IsSelected = true;
							}
							e.StopEvent();
						}
					}
				});

			var autocompleteSearchResultRendered = _textBox.Render();
			// When the paste event fires, the pasted text is not yet in the input, so capture
			// waits 50ms.
			autocompleteSearchResultRendered.onpaste += (e) =>
			{
				Dom.window.setTimeout(_ => TryCaptureEmails(false), 50);
			};

			// Enter, Space and Tab turn typed addresses into chips. Escape and the arrows are
			// handled on keydown and are excluded here, so they do not start a new search; every
			// other key schedules a search.
			_textBox.OnKeyUp((tb, e) =>
			{
				if (e.key == "Enter" || e.key == " " || e.key == "Tab")
				{
					if (TryCaptureEmails(false))
						e.StopEvent();
				}
				else if (e.key == "Escape")
				{
					return;
				}
				else if (e.key == "ArrowUp")
				{
					if (_autocompleteIsVisible)
					{
						e.StopEvent();
					}
				}
				else if (e.key == "ArrowDown")
				{
					if (_autocompleteIsVisible)
					{
						e.StopEvent();
					}
				}
				else
				{
					TriggerAutocomplete(tb.Text);
				}
			});
		}

		public ContactPicker Focus()
		{
			DomObserver.WhenMounted(_container.Render(), () => DoFocus());
			return this;
		}

		/// <summary>
		/// Skips refocusing when the text box already has focus. Focus() defers this until the
		/// container is mounted, since an unmounted element cannot take focus.
		/// </summary>
		void DoFocus()
		{
			if (Dom.document.hasFocus() && Dom.document.activeElement == _textBox.Render())
				return;
			_container.Show();
			_textBox.Focus();
		}

		bool TryCaptureEmails(bool fromOnBlur)
		{
			var text = _textBox.Text;
			if (text.Contains("@"))
			{
				MatchCollection tokens = Regex.Matches(text, @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
				var triggered = false;
				foreach (Match contact in tokens)
				{
					AddUnknownContact(contact.Value.ToLower());
					triggered = true;
				}
				if (triggered)
				{
					_textBox.Text = "";
					if (!fromOnBlur)
					{
						_textBox.Focus();
					}
					return true;
				}
			}
			return false;
		}

		public SelectedContact[] GetEmails()
			=> _selectedContacts.Value.ToArray();

		/// <summary>
		/// Yields rows without a group key first, in their original order, then each keyed group
		/// sorted by key under a small header. It refills _orderedAutocompleteEntries as a side
		/// effect of enumeration. Because GetGroupKey returns an empty key, every row takes the
		/// first loop.
		/// </summary>
		IEnumerable<IComponent> GroupItems(IReadOnlyList<AutocompleteItem> items)
		{
			_orderedAutocompleteEntries.Clear();
			foreach (var i in items)
			{
				if (string.IsNullOrEmpty(i.GroupKey))
				{
					_orderedAutocompleteEntries.Add(i);
					yield return i;
				}
			}
			foreach (var c in items.GroupBy(g=>g.GroupKey).OrderBy(g=>g.Key))
			{
				if (string.IsNullOrEmpty(c.Key))
					continue;
				yield return Tesserae.UI.TextBlock(c.Key).Tiny().Secondary().PL(10).PT(16);
				foreach(var item in c)
				{
					_orderedAutocompleteEntries.Add(item);
					yield return item;
				}				
			}
		}

		public ContactPicker TabIndex(int tabIndex)
		{
			_textBox.TabIndex(tabIndex);
			return this;
		}

		public ContactPicker Placeholder(string placeholderText)
		{
			_textBox.Placeholder = placeholderText;
			return this;
		}

		/// <summary>
		/// Resets the text, the dropdown and _lastAutocomplete to an empty string, then loads the
		/// given nodes in the background and adds them straight to the chips.
		/// </summary>
		public ContactPicker SetInitialSelected(UID.UID128[] uids)
		{
			_textBox.Text = "";
			_autocompleteEntries.Clear();
			_lastAutocomplete = _textBox.Text;
			if (uids != null && uids.Any())
			{
				ApplyContacts(uids).FireAndForget();
			}
			return this;
		}

        public ContactPicker AppendToSearchBox(IComponent component)
        {
            _searchBoxContainer.Add(component);
			return this;
		}

		#region Autocomplete
		void CloseAutocomplete()
		{
            _autocompleteEntries.Clear(); 
        }
		/// <summary>
		/// Debounces by 50ms: each keystroke restarts the timer. When it fires, the previous
		/// request is cancelled, a new marker is issued and the old rows are cleared before the new
		/// search starts.
		/// </summary>
		void TriggerAutocomplete(string text)
		{
			if (_lastAutocomplete == text)
				return;
			Dom.window.clearTimeout(_autocompleteTimeout);
			_autocompleteTimeout = Dom.window.setTimeout((_) =>
			{
				if (_autocompleteCTS != null)
				{
					_autocompleteCTS.Cancel();
				}
				_autocompleteCTS = new System.Threading.CancellationTokenSource();
				var id = new object();
				_autocompleteMarker = id;

				_autocompleteEntries.Clear();
				DoAutocompleteSearchFor(text, id).FireAndForget();
			}, 50);
		}

		/// <summary>
		/// Searches only _Contact nodes, excludes contacts already chosen, sorts by boost and takes
		/// the first 25 results. A highlight pattern from the server, if present, becomes a global,
		/// multi-line, case-insensitive RegExp.
		/// </summary>
		async Task DoAutocompleteSearchFor(string text, object marker)
		{
			var request = new SearchRequest("")
			   .WithQuery(text, true)
			   .SetBeforeTypesFacet(new string[] { "_Contact" })
			   .WithExcludeUIDs(_selectedContacts.Value.Where(c=>c.Node != null).Select(c=>c.Node.UID).ToArray())
			   .WithSortMode(SortModeEnum.Boosted);
			var itemsCount = 25;
			var results = await Mosaik.API.Search.SearchAsync(request, 0, itemsCount, _autocompleteCTS.Token);

			if (_autocompleteMarker == marker)
			{
				_lastAutocomplete = text;
				if (results.Results.Length > 0)
				{
					Es.RegExp highlightPattern = null;
					if (!string.IsNullOrWhiteSpace(results.Highlight))
					{
						highlightPattern = new Es.RegExp(results.Highlight, "gmi");
					}
					foreach (var result in results.Results)
					{
						RenderNode(result.Node, highlightPattern);
                    }
				}
			}
		}

		private TextBlock GetTitle(string text, Es.RegExp highlightPattern)
		{
			var title = Tesserae.UI.TextBlock(text).SemiBold();
			SearchRenderer.HighlightComponent(title, highlightPattern);
			return title;
		}

		/// <summary>
		/// Only _Contact nodes are handled; any other type throws. With addToActiveDirectly the
		/// contact becomes a chip at once; otherwise a result row is built whose selection adds the
		/// chip and clears the text and the dropdown. Two title blocks are made because the row and
		/// the chip each need their own element.
		/// </summary>
		void RenderNode(Node node, Es.RegExp highlightPattern, bool addToActiveDirectly = false)
		{
			var imageUrl = new SettableObservable<string>("");
			string icon = null;
			string color = null;
			IComponent body = null;
			TextBlock titleForFilter = null;

			switch (node.Type)
			{
				case "_Contact":
					imageUrl.Value = _UserRenderer.GetUserPhotoUrl(node.UID);
					var label = Labels.Get(node, _ContactRenderer.LabelFieldStatic);
					var subtitleValue = node.GetString("Email");
					if (label.Contains("@") && label.Contains(".")) // hide the email subtitle when the label already is an email
					{
						subtitleValue = "";
					}
					var title = Tesserae.UI.TextBlock(label).Ellipsis().SemiBold();						
						titleForFilter = Tesserae.UI.TextBlock(label).Ellipsis().SemiBold().PL(8);
					var sub = Tesserae.UI.TextBlock(subtitleValue).Ellipsis().PL(8);
						SearchRenderer.HighlightComponent(title, highlightPattern);
					if (addToActiveDirectly)
					{
						AddContact(titleForFilter, imageUrl, icon, node);
					}
					else
					{
						var onSelect = new Action(() =>
						{
							AddContact(titleForFilter, imageUrl, icon, node);
							_textBox.Text = "";
							_autocompleteEntries.Clear();
						});
                        RenderResult(title, node, imageUrl, onSelect, icon, color, body, sub);
                    }
					break;
				default:
					throw new Exception("Wrong data type: " + node.Type);
			}
		}

		/// <summary>
		/// Skips nodes that are already chosen. countInBox is the row's position, so the first row
		/// (0) starts highlighted.
		/// </summary>
		void RenderResult(IComponent title, Node node, SettableObservable<string> image, Action onSelect, string icon = null, string color = null, IComponent body = null, IComponent subTitle = null)
		{
			if (_selectedContacts.Count > 0)
			{
				if(_selectedContacts.Any(f=>f.Node != null && f.Node.UID == node.UID))
				{
					return;
				}
			}
			var countInBox = _autocompleteEntries.Count;
			var keys = Tesserae.UI.HStack().AlignItemsCenter().Children(
				  Tesserae.UI.TextBlock(t("select")).Tiny().PR(8).Class("rendered-search-result-tip"),
					UI.Keys(Mosaik.FrontEnd.Components.Keys.Code.Enter).Hover().Class("rendered-search-result-key"),
					UI.Keys(Mosaik.FrontEnd.Components.Keys.Code.Tab).Hover().Class("rendered-search-result-key")
				);

			IComponent content;
			if (icon == null)
			{
				var imageArr = Schema.ImageRenderHelpers.ParseImgUrl(image.Value);
				var imgUrl = imageArr.Item1;
				var backgroundColor = imageArr.Item2;
				var imageC = Tesserae.UI.Class(Tesserae.UI.Image(imgUrl, null).W(32).H(32).ML(12).MR(12).Contain(), "rendered-search-result-image");
				if (!string.IsNullOrWhiteSpace(backgroundColor))
				{
					imageC.Background(backgroundColor);
				}
				image.ObserveFutureChanges(src =>
				{
					var parsed = Schema.ImageRenderHelpers.ParseImgUrl(src);
					imgUrl = parsed.Item1;
					backgroundColor = parsed.Item2;
					if (!string.IsNullOrWhiteSpace(backgroundColor))
					{
						imageC.Background(backgroundColor);
					}
					imageC.Source = imgUrl;
				});
				content = imageC;
				// Image URLs under /users/ get the "face" class.
				if (image.Value.Contains("/users/"))
				{
					imageC.Class("face");
				}
			}
			else
			{
				content = Tesserae.UI.Class(Tesserae.UI.Icon(Mosaik.Helpers.JS.FontAwesome.AppendStyle(icon)).Foreground(color).W(32).H(32).ML(12).MR(12), "rendered-search-result-icon");
			}
			if (node != null)
			{
				// When the node has a source with an image, that image is layered next to the
				// row's picture.
				if(node.TryGetSource(out var src) )
				{
					var source = Mosaik.Components.Sources.GetSourceDisplay(src, true);
					if (!string.IsNullOrEmpty(source.Image))
					{
						content = Tesserae.UI.Raw(Tesserae.UI.Div(Tesserae.UI._("rendered-search-result-image-with-source"), content.Render(), Tesserae.UI.Image(Tesserae.UI._("result-source-image", null, source.Image))));
					}
				}
			}
            var b = Tesserae.UI.Class(Tesserae.UI.HStack().AlignItemsCenter(),
                   "rendered-search-result-inner")
                .Children(
                        content,
                       subTitle == null ? title.W(10).Grow(1).Class("rendered-search-result-title") : Tesserae.UI.HStack().AlignItemsCenter().Children(
                            title.W(Tesserae.UnitSize.Auto()).NoShrink().Class("rendered-search-result-title"),
                            subTitle.W(1).Grow(1).Class("rendered-search-result-subtitle")
                        ).W(10).Grow(1)
                    );
            if (keys != null)
                b.Add(keys);
            IComponent from = body == null ? (IComponent)b : Tesserae.UI.Class(Tesserae.UI.VStack().WS().Children(
                    b,
                    body
                ), "rendered-search-result-from-card");
            var lastRender = Tesserae.UI.Class(UI.Wrap(from), "rendered-search-result");
            if (body != null)
            {
                lastRender.Class("rendered-search-result-with-body");
            }

            // On selection, the search boost rises for the chosen node and falls for the rows
            // ranked above it. Example: choosing the third row (countInBox 2) lowers the first two
            // rows present at that moment. The original action runs afterwards.
            if (onSelect != null)
			{
				var previous = onSelect;
				onSelect = () =>
				{
					if (node != null)
					{
						var moreRelevant = _autocompleteEntries.Take(countInBox).Where(a=>a.Node != null).Select(a => a.Node.UID).ToArray();
						Mosaik.API.Desktop.ChangeBoost(new ChangeBoost
						{
							IncreaseFor = node.UID,
							DecreaseFor = moreRelevant,
						}).FireAndForget();
					}
					previous();
				};
			}
			var item = new AutocompleteItem(GetGroupKey(node), lastRender, node, keys, onSelect);
			item.IsSelected = countInBox == 0;
            	
			_autocompleteEntries.Add(item);
		}
		string GetGroupKey(Node node)
		{
			return "";
		}

		/// <summary>
		/// Maps 1 to 9 to the matching digit key and every other value to X.
		/// </summary>
		Keys.Code MapIntToKey(int countInBox)
		{
			switch (countInBox)
			{
				case 1:
					return Keys.Code.One;
				case 2:
					return Keys.Code.Two;
				case 3:
					return Keys.Code.Three;
				case 4:
					return Keys.Code.Four;
				case 5:
					return Keys.Code.Five;
				case 6:
					return Keys.Code.Six;
				case 7:
					return Keys.Code.Seven;
				case 8:
					return Keys.Code.Eight;
				case 9:
					return Keys.Code.Nine;
				default:
					return Keys.Code.X;
			}
		}
		#endregion

		/// <summary>
		/// Fetches the nodes for the given UIDs and adds each as a chip, in the order the query
		/// returns them.
		/// </summary>
		async Task ApplyContacts(UID.UID128[] contacts)
		{
			var queryResult = await Mosaik.API.Query
				.StartAt(contacts)
				.TakeAll()
				.GetAsync();
			foreach (var c in queryResult.Nodes)
			{
				RenderNode(c, null, true);
			}
		}

		void AddContact(IComponent nameOrEmpty, SettableObservable<string> iconUrl, string icon, Node node, bool triggerAutocompleteSearch = false)
		{
			// A contact already picked is not added twice (the composer may set the same initial
			// recipients more than once).
			if (_selectedContacts.Any(f => f.Node != null && f.Node.UID == node.UID))
			{
				return;
			}

			// The chip shows a font icon when one is given; otherwise it shows an image that
			// follows later changes to iconUrl.
			IComponent addIcon;
			if (!string.IsNullOrWhiteSpace(icon))
			{
				addIcon = Tesserae.UI.Icon(Mosaik.Helpers.JS.FontAwesome.AppendStyle(icon)).Class("rendered-search-result-icon");
            }
			else
			{
				var icon2 = Tesserae.UI.Image(iconUrl.Value);
				iconUrl.ObserveFutureChanges(src => icon2.Source = src);
				addIcon = icon2;
			}			

			var email = node.GetString("Email");
			var displayName = Labels.Get(node, _ContactRenderer.LabelFieldStatic);
			SelectedContact sc = null;

			// The context-menu handler reads sc only when clicked, by which time it has been
			// assigned. Going through Owner makes removal act on whichever picker holds the chip
			// after a drag.
			var c = Tesserae.UI.Button("").Class("contacts-picker-contact").ReplaceContent(Tesserae.UI.HStack().Children(@addIcon.W(24).H(24), nameOrEmpty))
				.OnClick(() => Mosaik.Components.NodePreview.For(node))
				.OnContextMenu(() => sc.Owner._selectedContacts.RemoveAll(f=>f.Node != null && f.Node.UID == node.UID));
			c.SkipTab();
			c.Tooltip(Tesserae.UI.VStack().Children(
				Tesserae.UI.TextBlock(email),
				Tesserae.UI.TextBlock(t("Click to open, Right Click to remove."))
				));
			sc = new SelectedContact(c, node, email, displayName) { Owner = this };
			MakeDraggable(sc);
			_selectedContacts.Add(sc);
			// Starts an empty-text search at once, without the 50ms debounce, using a fresh marker
			// so any pending results are dropped.
			if (triggerAutocompleteSearch)
			{
				_textBox.Text = "";
				_autocompleteEntries.Clear();
				_autocompleteMarker = new object();
				DoAutocompleteSearchFor("", _autocompleteMarker).FireAndForget();
			}
		}

        /// <summary>
        /// Adds a chip that has no node for an address not found in search. The duplicate check
        /// ignores case, while right-click removal compares the email exactly.
        /// </summary>
        void AddUnknownContact(string email)
		{
			if(_selectedContacts.Any(s => string.Equals(s.Email, email, StringComparison.OrdinalIgnoreCase)))
			{
				return;
			}

			IComponent addIcon;
			addIcon = Tesserae.UI.Icon("fal fa-user");
			SelectedContact sc = null;

			var c = Tesserae.UI.Button("").Class("contacts-picker-contact").ReplaceContent(Tesserae.UI.HStack().Children(@addIcon.W(24).H(24), Tesserae.UI.TextBlock(email).Ellipsis().SemiBold().PL(8)))
				.OnContextMenu(() => sc.Owner._selectedContacts.RemoveAll(f => f.Email == email));
			c.SkipTab();
			c.Tooltip(Tesserae.UI.VStack().Children(
				Tesserae.UI.TextBlock(email),
				Tesserae.UI.TextBlock(t("Right Click to remove."))
				));
			sc = new SelectedContact(c, null, email, "") { Owner = this };
			MakeDraggable(sc);
			_selectedContacts.Add(sc);
		}

		/// <summary>
		/// On dragstart the chip and a removal closure tied to its current Owner are recorded in
		/// the shared statics. dragend clears _dragging whether or not a drop happened, so a drag
		/// that ends elsewhere changes nothing.
		/// </summary>
		void MakeDraggable(SelectedContact newItem)
		{
			var element = newItem.Render();
			element.draggable = true;
			element.style.userSelect = "none";
			element.ondragstart += _ =>
			{
				Dom.document.body.classList.add("contact-user-is-dragging");
				_dragging = newItem;
				_wasDragged = () => newItem.Owner._selectedContacts.Remove(newItem);
				_.As<Dom.DragEvent>().dataTransfer.effectAllowed = "move";				
				_.As<Dom.DragEvent>().dataTransfer.setDragImage(element, -10, -10);
				element.classList.add("search-hit-dragging");
			};
			element.ondragend += _ =>
			{
				_dragging = null;
				element.classList.remove("search-hit-dragging");
				Dom.document.body.classList.remove("contact-user-is-dragging");
			};
		}

		/// <summary>
		/// Reacts only while a chip drag is in progress; other drags are ignored. On drop, the chip
		/// is removed from its source picker first and then added here. Dropping a chip on its own
		/// picker therefore moves it to the end of the list.
		/// </summary>
		void MakeDropTarget(IComponent component)
		{
			var element = component.Render();
			element.classList.add("contact-drop-target");
			element.ondragover += e =>
			{
				if (_dragging != null)
				{
					e.StopEvent();
					element.classList.add("drag-is-over-contact");
					e.As<Dom.DragEvent>().dataTransfer.dropEffect = "move";
				}
			};
			element.ondragenter += e =>
			{	
				if (_dragging != null)
				{
					e.StopEvent();
				}
			};
			element.ondragleave += e =>
			{
				if (_dragging != null)
				{
					element.classList.remove("drag-is-over-contact");
				}
			};
			element.ondrop += e =>
			{
				if (_dragging != null)
				{
					_wasDragged();
					_dragging.Owner = this;
					_selectedContacts.Add(_dragging);
					_dragging = null;
					_wasDragged = null;
					element.classList.remove("drag-is-over-contact");
				}
			};
		}

	}
}
