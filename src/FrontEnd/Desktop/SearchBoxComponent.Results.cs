/*
 * Builds the rows of the search box's autocomplete list and handles keyboard paging through those
 * rows. RenderResult turns a node or other result into an AutocompleteItem and adds it to
 * _autocompleteEntries. When the list is still empty, it first lets MaybeRenderSearchFor add the
 * "Search for" row so that row comes first. Enter and Tab handlers are wrapped so that choosing a
 * node sends a boost change ranked against _orderedAutocompleteEntries. The file also adds
 * removable filter chips to _activeFilters, checks whether a query looks like a calculator
 * expression, and exposes fluent Configure methods that store button callbacks.
 */
using H5.Core;
using static H5.Core.dom;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TNT;
using Tesserae;
using dom = H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent : IComponent
    {
        /// <summary>
        /// Returns null, and adds nothing, when node is already the related item of an active
        /// filter. The icon slot is chosen in a fixed order: image (only when icon, emojiAsUnicode
        /// and emoji are all null), then icon, then emojiAsUnicode, then emoji, else an empty
        /// component. Its key is groupKey, or GetGroupKey(node) if that is null. The item is
        /// appended to _autocompleteEntries and also returned.
        /// </summary>
        private AutocompleteItem RenderResult(IComponent title, Node node, float score, bool pinned, SettableObservable<string> image, Action onEnter, Action onTab,  string enterText = null, string icon = null, string color = null, string emojiAsUnicode = null, IComponent body = null, IComponent subTitle = null, string groupKey = null, string tabText = null, bool unlockHeight = false, Emoji? emoji = null)
        {
            // Without this check, a node already used as a filter would appear again as a result.
            if (node != null && _activeFilters.Count > 0 && _activeFilters.Any(f => f.RelatedUID == node.UID))
                return null;
            
            // Add the "Search for..." entry to the top of the autocomplete list
            var firstItem = _autocompleteEntries.Count == 0;

            // These record whether the caller supplied handlers, before the wrappers below replace
            // onEnter and onTab.
            var hasOnEnter = onEnter != null;
            var hasOnTab = onTab != null;
            
            // We need to override the shortcut label for some known items
            // We also can't attach these to the actions, because we don't want to trigger
            // them on the *first* <Enter> key, as that would prevent the user from actually
            // just searching something
            IComponent shortcutLabel = null;
            // The label goes only into the AutocompleteItem, not into the Enter or Tab actions.
            if (node != null && _knownFiltersShortcutKeys.TryGetValue(node.UID, out var shortcutKey))
            {
                shortcutLabel = UI.Class(UI.Keys(shortcutKey).Hover(), "rendered-search-result-key");
            }
            

            IComponent iconOrImage;
            if (icon == null && emojiAsUnicode == null && emoji == null && image != null)
            {
                // ParseImgUrl splits the observable's value into a URL and an optional background
                // colour; the background is set only when the colour is not blank.
                var (imgUrl, backgroundColor) = ImageRenderHelpers.ParseImgUrl(image.Value);
                var imageComponent = UI.Class(UI.Image(imgUrl, "./assets/img/empty.gif"), "rendered-search-result-image")
                    .W(32)
                    .H(32)
                    .ML(12)
                    .MR(12)
                    .Contain();

                if (!string.IsNullOrWhiteSpace(backgroundColor))
                {
                    imageComponent.Background(backgroundColor);
                }

                // Later changes to the observable re-parse the value and update the existing image
                // in place, so the row itself is never rebuilt.
                image.ObserveFutureChanges((src) =>
                {
                    (imgUrl, backgroundColor) = ImageRenderHelpers.ParseImgUrl(src);

                    if (!string.IsNullOrWhiteSpace(backgroundColor))
                    {
                        imageComponent.Background(backgroundColor);
                    }

                    imageComponent.Source = imgUrl;
                });

                iconOrImage = imageComponent;

                // This test uses only the initial value, so a URL that changes later does not add
                // or remove the "face" class.
                if (image.Value.Contains("/users/"))
                {
                    imageComponent.Class("face");
                }
            }
            else if (icon != null)
            {
                iconOrImage = UI.Class(UI.Icon(FontAwesome.AppendStyle(icon)).Foreground(color), "rendered-search-result-icon")
                    .W(32)
                    .H(32)
                    .ML(12)
                    .MR(12);
                // Icons whose name contains "gradient-icon" get an extra 32-pixel gradient class
                // to match the 32x32 box.
                if (icon.Contains("gradient-icon"))
                {
                    iconOrImage.Class("gradient-icon-32");
                }
            }
            else if (emojiAsUnicode != null)
            {
                iconOrImage = UI.TextBlock(emojiAsUnicode)
                    .Large()
                    .Class("space-card-emoji");
            }
            else if (emoji != null)
            {
                iconOrImage = UI.Icon(emoji.Value)
                    .Large()
                    .Class("space-card-emoji");    
            }
            else
            {
                iconOrImage = UI.Empty();
            }

            // Ordinary nodes that have a source get a small source badge over their icon when the
            // source display gives an image URL. Filters get a fixed filter badge instead, and
            // commands and app windows keep the plain icon.
            if (node != null && node.Type != "_Command" && node.Type != "_AppWindow" && node.Type != "_Filter" && node.TryGetSource(out var nodeSource))
            {
                var sourceDisplayData = Mosaik.Components.Sources.GetSourceDisplay(nodeSource, true, true);
                var sourceImgUrl = sourceDisplayData.Image;

                if (!string.IsNullOrEmpty(sourceImgUrl))
                {
                    // The existing icon is rendered to DOM and wrapped with the badge in one div,
                    // so iconOrImage becomes a raw component from here on.
                    iconOrImage = UI.Raw(
                    UI.Div(UI._("rendered-search-result-image-with-source"),
                        iconOrImage.Render(),
                        UI.Image(
                            UI._("result-source-image", null, sourceImgUrl)
                        )
                    )
                );
                }
            }
            else if (node != null)
            {
                if (node.Type == "_Filter")
                {
                    var overrideImageForSourceType = "./assets/img/icons/filter.svg";
                    iconOrImage = UI.Raw(
                    UI.Div(UI._("rendered-search-result-image-with-source"),
                        iconOrImage.Render(),
                        UI.Image(
                            UI._("result-source-image", null, overrideImageForSourceType)
                        )
                    )
                );
                }
            }
            // Without a subtitle, the title has width 10 and grows to fill the row. With one, the
            // title keeps its natural width and does not shrink, while the subtitle (width 1, grow
            // 1) takes the rest and is clipped by the hidden overflow.
            var title_Stack = UI.Class(UI.HStack().AlignItemsCenter(), "rendered-search-result-inner");
            title_Stack.Children(iconOrImage,
                                subTitle == null ?
                                UI.Class(title, "rendered-search-result-title").W(10).Grow(1).OverflowHidden() :
                                UI.HStack().AlignItemsCenter().OverflowHidden().Children(
                                        UI.Class(title.NoShrink(), "rendered-search-result-title").W(UnitSize.Auto()),
                                        UI.Class(subTitle, "rendered-search-result-subtitle").W(1).Grow(1)
                                    ).W(10).Grow(1));
            if(shortcutLabel != null) title_Stack.Add(shortcutLabel);          
            // A NodeFlags holder is always appended last, after any shortcut label.
            title_Stack.Add(NodeFlags.Holder());
            // A body turns the row into a vertical card with the title row on top.
            IComponent itemCard = body == null ? 
                                title_Stack : 
                                UI.Class(UI.VStack().WS().Children(title_Stack, body), "rendered-search-result-from-card");

            IComponent item = UI.Class(UI.Wrap(itemCard), "rendered-search-result");
            if (unlockHeight)
            {
                // The unlock-height class is applied to both the inner row and the outer wrapper.
                UI.Class(title_Stack, "rendered-search-result-unlock-height");
                UI.Class(item, "rendered-search-result-unlock-height");
            }

            if(body != null)
            {
                UI.Class(item, "rendered-search-result-with-body");
            }

            // The wrappers below capture this variable, and it is only assigned further down. The
            // wrappers run later, on Enter or Tab, so by then they see the created item.
            AutocompleteItem itemToAdd = null;

            if (onEnter != null)
            {
                var previous = onEnter;
                // Boosting runs before the caller's action, and only for node results.
                onEnter = () =>
                {
                    if (node != null)
                    {
                        ChangeBoostingBasedOnOrder(node, itemToAdd);
                    }
                    previous();
                };
            }

            if (onTab != null)
            {
                var previous = onTab;
                onTab = () =>
                {
                    if (node != null)
                    {
                        ChangeBoostingBasedOnOrder(node, itemToAdd);
                    }
                    previous();
                };
            }

            // Because firstItem was read before anything was added, the "Search for" row (if
            // rendered) lands in _autocompleteEntries ahead of this result.
            if (firstItem)
            {
                MaybeRenderSearchFor();
                itemToAdd = new AutocompleteItem(this, groupKey ?? GetGroupKey(node), item, node, score, pinned, hasOnEnter, hasOnTab, onEnter, onTab, shortcutLabel); // Do this last, so the handlers already exist
            }
            else itemToAdd = new AutocompleteItem(this, groupKey ?? GetGroupKey(node), item, node, score, pinned, hasOnEnter, hasOnTab, onEnter, onTab, shortcutLabel); // Do this last, so the handlers already exist

            _autocompleteEntries.Add(itemToAdd);
            return itemToAdd;
        }

        /// <summary>
        /// No "Search for" row is rendered while a commands-only or open-apps filter is active. The
        /// same holds when the last active filter, or the active search template, has its UID in
        /// _hideEmptySearchFor. Even when called, RenderSearchFor can still decide not to add a
        /// row.
        /// </summary>
        private void MaybeRenderSearchFor()
        {
            var hasAnyFilters = _activeFilters.Any();
            var isCommands = hasAnyFilters && _activeFilters.Any(f => f.Node.UID == _onlyCommandsFilter);
            var isOpenApps = hasAnyFilters && _activeFilters.Any(f => f.Node.UID == _onlyOpenApps);
            // Only the most recently added filter is checked here, not every active filter.
            var isFilterHidingSearchFor = hasAnyFilters && _hideEmptySearchFor.Contains(_activeFilters.Last().Node.UID);
            var isSearchTemplateHidingSearchFor = _activeSearchTemplate.Value != null && _hideEmptySearchFor.Contains(_activeSearchTemplate.Value.Node.UID);
            var hideSearchFor = isFilterHidingSearchFor || isSearchTemplateHidingSearchFor;
            
            // If the custom templates specify that we want to hide search for, then we shouldn't render it.
            if (!isCommands && !isOpenApps && !hideSearchFor)
            {
                RenderSearchFor(null);        
            }
        }

        /// <summary>
        /// Looks up the chosen item in _orderedAutocompleteEntries and collects the node UIDs of
        /// every entry before it; entries without a node are skipped. For example, choosing the
        /// entry at index 3 raises its node's boost and lowers the boost of the nodes at indexes 0
        /// to 2. If the item is not in the ordered list, nothing is sent.
        /// </summary>
        private void ChangeBoostingBasedOnOrder(Node node, AutocompleteItem itemToAdd)
        {
            var indexOfItemToAdd = _orderedAutocompleteEntries.IndexOf(itemToAdd);
            if (indexOfItemToAdd > -1)
            {
                var itemsLowerDown = _orderedAutocompleteEntries.Take(indexOfItemToAdd).Where(a => a.Node != null).Select(a => a.Node.UID).ToArray();
                // The request is not awaited, so the selection action continues at once.
                API.Desktop.ChangeBoost(new ChangeBoost { IncreaseFor = node.UID, DecreaseFor = itemsLowerDown }).FireAndForget();
            }
        }

        /// <summary>
        /// Maps a node to the group key its row is listed under. Null nodes and unknown types use
        /// resultsKey. Filters named Contact or Organization use contactKey and orgKey, and other
        /// filters get a translated "Filter by" heading.
        /// </summary>
        private string GetGroupKey(Node node)
        {
            if (node == null)
                return resultsKey;
            switch (node.Type)
            {
                case "_Filter":
                    var filterName = node.GetString("Name");
                    if (filterName == "Contact")
                    {
                        return contactKey;
                    }
                    else if (filterName == "Organization")
                    {
                        return orgKey;
                    }
                    else
                    {
                        return T.t($"Filter by {Translate(filterName)}");
                    }
                case "_Command":
                    var connectInSearchableAs = node.GetString("SearchableAs");
                    // Commands whose SearchableAs text contains "connect" are grouped apart from
                    // other commands.
                    if (connectInSearchableAs.Contains("connect"))
                    {
                        return T.t("Connect Apps");
                    }
                    else
                    {
                        return T.t("Commands");
                    }
                case "_AppWindow":
                    return T.t("Running Apps");
                default:
                    return resultsKey;
            }
        }

        /// <summary>
        /// Adds no row when the text box is blank and there are no active filters or search
        /// template, since there would be nothing to search for. The row's Enter action calls
        /// TriggerSearch. A null enterText shows the default Shift+Enter tip.
        /// </summary>
        private void RenderSearchFor(string enterText)
        {
            if (string.IsNullOrWhiteSpace(_textBox.Text) && !_activeFilters.Any() && _activeSearchTemplate.Value == null) return;

            var action = new Action(() => TriggerSearch());

            var detailComponent = UI.HStack().AlignItemsCenter().PL(6)
                                  .Children(UI.Class(UI.TextBlock(enterText != null ? enterText : T.t("Shift+Enter to search")).PR(8), "rendered-search-result-tip"),
                                  UI.Class(UI.Keys(Keys.Code.Shift, Keys.Code.Enter).Hover(), "rendered-search-result-key"));
            var title = GetTitle(T.t($"Search for {_textBox.Text}"));

            var itemCard = UI.Class(UI.HStack().AlignItemsCenter(), "rendered-search-result-inner")
                                     .Children(UI.Class(UI.Image("./assets/img/icons/search.svg"), "rendered-search-result-image").Class("search-box-transparent-icon")
                                                         .W(32)
                                                         .H(32)
                                                         .ML(12)
                                                         .MR(12)
                                                         .Contain(),
                                                         UI.Class(title, "rendered-search-result-title").W(10).Grow(1),
                                                         detailComponent.Show());

            // Pin and score don't matter here; we always want this first.
            var item = UI.Class(UI.Wrap(itemCard), "rendered-search-result");

            // This entry is listed with hasOnEnter and hasOnTab both false even though the search
            // action is passed as its Enter handler.
            _autocompleteEntries.Add(new AutocompleteItem(this, SEARCH_FOR_KEY, item, null, -1, false, false, false, action, null));
        }

        /// <summary>
        /// Adds an informational row under STILL_INDEXING_KEY with no handlers, so it has no Enter
        /// or Tab action.
        /// </summary>
        private void RenderStillIndexing()
        {
            var title = GetTitle(T.t($"We're still indexing your data, search results might be incomplete"));

            var itemCard = UI.Class(UI.HStack().AlignItemsCenter(), "rendered-search-result-inner")
                                     .Children(UI.Class(title, "rendered-search-result-title").W(10).Grow(1).TextCenter().Secondary());

            var item = UI.Class(UI.Wrap(itemCard), "rendered-search-result").Class("rendered-search-result-still-indexing");

            _autocompleteEntries.Add(new AutocompleteItem(this, STILL_INDEXING_KEY, item, null, -1, false, false, false, null, null));
        }

        /// <summary>
        /// Maps counts 1 to 9 to the digit keys. Any other value, such as 0 or 10, gives
        /// Keys.Code.X.
        /// </summary>
        private Keys.Code MapIntToKey(int countInBox)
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

        /// <summary>
        /// A non-blank icon name takes priority over iconUrl. Otherwise the image follows later
        /// changes of iconUrl. The filter chip is appended to _activeFilters, along with the
        /// related UID that RenderResult uses to hide matching results.
        /// </summary>
        private void AddFilterToSearchBox(IComponent nameOrEmpty, SettableObservable<string> iconUrl, string icon, Node node, UID.UID128 relatedUID, bool triggerAutocompleteSearch)
        {
            IComponent imageOrIcon;
            if (!string.IsNullOrWhiteSpace(icon))
            {
                imageOrIcon = UI.Class(UI.Icon(FontAwesome.AppendStyle(icon)), "rendered-search-result-icon");
            }
            else
            {
                var img = UI.Image(iconUrl.Value, "./assets/img/empty.gif");
                iconUrl.ObserveFutureChanges((src) => img.Source = src);
                imageOrIcon = img;
            }

            var button = GetFilterItemContent(nameOrEmpty, node, imageOrIcon);

            _activeFilters.Add(new FilterItem(button, node, relatedUID));

            // The text is cleared and _lastAutocomplete is reset before autocomplete runs again
            // with an empty query under the new filter.
            if (triggerAutocompleteSearch)
            {
                _textBox.Text = "";
                _lastAutocomplete = null;
                TriggerAutocomplete("");
            }
        }

        /// <summary>
        /// Clicking the chip removes every active filter whose node has the same UID, including any
        /// duplicates of that node.
        /// </summary>
        private Button GetFilterItemContent(IComponent nameOrEmpty, Node node, IComponent imageOrIcon)
        {
            var button = UI.Class(UI.Button(""), "search-box-filter")
                                 .ReplaceContent(UI.HStack().Children(imageOrIcon.W(24).H(24), nameOrEmpty))
                                 .OnClick(() => _activeFilters.RemoveAll(f => f.Node.UID == node.UID))
                                 .Tooltip("Click to remove");
            return button;
        }

        /// <summary>
        /// Rejects queries under two characters, blank queries, and plain numbers. For example,
        /// "42" parses as a double and is rejected. The query must also match _regValidExpressChar
        /// and have balanced brackets.
        /// </summary>
        private bool CanCalculate(string query)
        {
            if (string.IsNullOrWhiteSpace(query) || query.Length < 2)
            {
                return false;
            }

            //If query is only single number then we don't need calculator.
            if (query.Trim().Length < 2 || double.TryParse(query, out _))
            {
                return false;
            }

            //Sending queries like "Developer Manager" to eval will still improve search,
            //so adding check here so "Developer Manager" will not break eval.
            if (!_regValidExpressChar.IsMatch(query))
            {
                return false;
            }

            if (!IsBracketComplete(query))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each _regBrackets match of "(" or "[" adds one, and any other match subtracts one. Only
        /// the final balance must be zero. For example, "(2+3" ends at 1 and fails, while "(2+3]"
        /// ends at 0 and passes.
        /// </summary>
        private bool IsBracketComplete(string query)
        {
            var validation = _regBrackets.Matches(query);
            var isOpen = 0;

            foreach (Match item in validation)
            {
                if (item.Value == "(" || item.Value == "[")
                {
                    ++isOpen;
                }
                else
                {
                    --isOpen;
                }
            }

            if (isOpen != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns how many entries Up or Down should move in the grid of results, using the
        /// measured widths of the container and the entries. With no selection, or at the first
        /// entry going up, or at the last going down, it moves by 1.
        /// </summary>
        private int GetPageSize(bool isGoingUp)
        {
            var selectedItemIndex = _orderedAutocompleteEntries.FindIndex(result => result.Selected == true);

            if (selectedItemIndex < 0)
            {
                return 1;
            }

            if (selectedItemIndex == 0 & isGoingUp)
            {
                return 1;
            }

            if (selectedItemIndex == _orderedAutocompleteEntries.Count - 1 && !isGoingUp)
            {
                return 1;
            }

            // Widths are scaled by 0.99 so rounding does not lose a column. For example, a
            // 1000-pixel container and a 240-pixel entry give floor(1000 / 237.6) = 4 per row.
            var searchResultsWidth = _resultsContainerParent.getBoundingClientRect().As<dom.DOMRect>().width;
            var selectedItemWidth = 0.99f * _orderedAutocompleteEntries[selectedItemIndex].Render().getBoundingClientRect().As<dom.DOMRect>().width;
            var itemsPerRow = (int)Math.Floor(searchResultsWidth / selectedItemWidth);

            // Walks back up to itemsPerRow - 1 entries and stops before index 0. On reaching an
            // entry whose own width fits fewer per row, it returns the distance to that entry.
            // Otherwise a full row of itemsPerRow is used.
            if (isGoingUp)
            {
                for (var i = selectedItemIndex - 1; i > selectedItemIndex - itemsPerRow; i--)
                {
                    if (i <= 0)
                    {
                        break;
                    }
                    var topItemWidth = 0.99f * _orderedAutocompleteEntries[i].Render().getBoundingClientRect().As<dom.DOMRect>().width;
                    var topItemsPerRow = (int)Math.Floor(searchResultsWidth / topItemWidth);

                    if (topItemsPerRow < itemsPerRow)
                        return selectedItemIndex - i;
                }
            }
            else
            {
                // This mirrors the upward walk. The last entry is never measured, and if no
                // narrower row is met a full row of itemsPerRow is returned.
                for (var i = selectedItemIndex + 1; i < selectedItemIndex + itemsPerRow; i++)
                {
                    if (i >= _orderedAutocompleteEntries.Count - 1)
                    {
                        break;
                    }
                    var bottomItemWidth = 0.99f * _orderedAutocompleteEntries[i].Render().getBoundingClientRect().As<dom.DOMRect>().width;
                    var bottomItemsPerRow = (int)Math.Floor(searchResultsWidth / bottomItemWidth);

                    if (bottomItemsPerRow < itemsPerRow)
                        return i - selectedItemIndex;
                }

                return itemsPerRow;
            }

            return itemsPerRow;
        }

        /// <summary>
        /// Stores the save callback. If a modifier is given, it is applied at once to the existing
        /// save button. The method returns this for chaining.
        /// </summary>
        public SearchBoxComponent ConfigureSaveSearchButton(Func<SearchRequest, Task> onClick, Action<Button> modSaveSearchBtnFn = null)
        {
            _saveBtnFunc = onClick;
            if (modSaveSearchBtnFn == null) { } 
            else modSaveSearchBtnFn(_saveBtn);
            return this;
        }

        /// <summary>
        /// Stores the clear callback and applies the optional modifier to the existing clear button
        /// right away, then returns this.
        /// </summary>
        public SearchBoxComponent ConfigureClearSearchButton(Action<string> onClick, Action<Button> modClearSearchBtnFn = null)
        {        
            _clearBtnFunc = onClick;
            if (modClearSearchBtnFn == null) { }
            else modClearSearchBtnFn(_clearBtn);
            return this;
        }

        /// <summary>
        /// Only stores the callback that updates the save button for a SearchRequest; it is not
        /// invoked here.
        /// </summary>
        public SearchBoxComponent ConfigureCustomSaveButtonUpdate(Action<Button, SearchRequest> customSaveButtonUpdate)
        {
            _customSaveButtonUpdate = customSaveButtonUpdate;
            return this;
        }

        /// <summary>
        /// Only stores the callback that updates the clear button for a given string; it is not
        /// invoked here.
        /// </summary>
        public SearchBoxComponent ConfigureCustomClearButtonUpdate(Action<Button, string> customClearButtonUpdate)
        {
            _customClearButtonUpdate = customClearButtonUpdate;
            return this;
        }
    }
}
