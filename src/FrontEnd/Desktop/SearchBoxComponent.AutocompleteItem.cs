using System;
using System.Linq;
using H5.Core;
using Mosaik.Schema;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>
        /// One entry of the search box list: the rendered row, the node it stands for (for "Search
        /// for" and notices an entry with IDHelper.SearchAutocompleteEmptyEntry, and a CustomEntry
        /// that shows the row itself), its group, and what Enter and Tab do on it.
        /// </summary>
        public class AutocompleteItem : IComponent
        {
            private readonly SearchBoxComponent _owner;
            private readonly IComponent _content;

            public string GroupKey { get; }
            public Node Node { get; private set; }
            public Action OnEnter { get; }
            public Action OnTab { get; }
            public AutocompleteMethod Method { get; set; } = AutocompleteMethod.JustText;
            /// <summary>Text of the undo button shown above the list after a command changed the filters.</summary>
            public string UndoText { get; set; }
            /// <summary>The row of an entry that stands for no node: the list shows it as it is.</summary>
            public CustomAutocompleteEntry CustomEntry { get; }
            /// <summary>A mark of the entry (e.g. "autocomplete-search-for", SearchTags.MOCK_QUERY_TEXT).</summary>
            public string Tag { get; set; }
            /// <summary>The kind of node the entry is, as a short label (null for entries of no node).</summary>
            public string TagText => CustomEntry != null || string.IsNullOrEmpty(Node?.Type) ? null : T.t(Node.Type.TrimStart('_'));
            /// <summary>The entry's name as shown, in the user's language.</summary>
            public string NamingNodeInUsersLanguage => (_content.Render().querySelector(".rendered-search-result-title")?.textContent ?? Text).Trim();
            /// <summary>The row shows a preview under its name.</summary>
            public bool IsSmallPreview => _content.Render().classList.contains("rendered-search-result-with-body");
            /// <summary>The row has no icon or image.</summary>
            public bool WithoutIcon => _content.Render().querySelector(".rendered-search-result-icon, .rendered-search-result-image, .space-card-emoji") == null;
            /// <summary>Called when the row is on the page: a selected row is scrolled into view.</summary>
            public Action Loaded => () => { if (IsSelected) ShowWithoutAnimations(); };
            /// <summary>The options shown for the row (Tab), while they are open: a click on the row then does nothing.</summary>
            public object Tooltip { get; private set; }

            public AutocompleteItem(SearchBoxComponent owner, string groupKey, IComponent content, Node node, float score, bool pinned, bool hasOnEnter, bool hasOnTab, Action onEnter, Action onTab, IComponent shortcutLabel = null)
            {
                _owner = owner;
                GroupKey = groupKey;
                _content = content;
                Node = node;
                OnEnter = onEnter;
                OnTab = onTab;

                if (node != null && !UID.UID128.IsNull(node.UID))
                {
                    GlobalRenderedAutocompleteItems[node.UID] = new WeakRef<AutocompleteItem>(this);
                    App.Graph.Put(node, content);
                }
                else
                {
                    Node = new Node(IDHelper.SearchAutocompleteEmptyEntry, "", "", "");
                    CustomEntry = new CustomAutocompleteEntry(owner, this, content);
                }
            }

            /// <summary>The plain text of the row, as shown.</summary>
            public string Text => (_content.Render().textContent ?? "").Trim();

            public bool IsRendered => _content.Render().IsMounted();

            public bool Selected => IsSelected;

            public bool IsSelected
            {
                get => _content.Render().classList.contains("rendered-search-result-active");
                set
                {
                    var element = _content.Render();
                    if (value)
                    {
                        element.classList.add("rendered-search-result-active");
                        if (element.IsMounted())
                        {
                            try { element.scrollIntoViewIfNeeded(false); }
                            catch { element.scrollIntoView(false); }
                        }
                    }
                    else
                    {
                        element.classList.remove("rendered-search-result-active");
                    }
                }
            }

            /// <summary>Closes the options of this row, if they were open.</summary>
            public void ResetDropdown() => SetActive(false);

            /// <summary>Marks the row while its options are shown.</summary>
            public void SetActive(bool active)
            {
                var element = _content.Render();
                if (active) element.classList.add("rendered-search-result-options-open");
                else element.classList.remove("rendered-search-result-options-open");
                Tooltip = active ? element : null;
            }

            public void ShowWithoutAnimations()
            {
                var element = _content.Render();
                element.style.transition = "none";
                element.style.opacity = "";
                _content.Show();
                if (IsSelected && element.IsMounted()) element.scrollIntoViewIfNeeded(false);
            }

            /// <summary>Takes a changed node (e.g. an email marked read) and lists the box again so the row shows it.</summary>
            public void RedrawFrom(Node changedNode)
            {
                if (changedNode == null) return;
                Node = changedNode;
                if (IsRendered) _owner.RenderAutocomplete().FireAndForget();
            }

            public HTMLElement Render() => _content.Render();

            /// <summary>The node's tags that do not repeat its kind, joined for showing (null: none).</summary>
            public string FormatNonConflictingTags()
            {
                var tags = Node?["Tags"] as object[];
                if (tags == null) return null;
                var kind = TagText;
                var names = tags.Select(t => t?.ToString()).Where(t => !string.IsNullOrWhiteSpace(t) && !string.Equals(t, kind, StringComparison.OrdinalIgnoreCase)).Distinct().ToArray();
                return names.Length == 0 ? null : string.Join(" · ", names);
            }
        }

        /// <summary>The row of a list entry that stands for no node; the mouse over it selects it, a click acts on it.</summary>
        public sealed class CustomAutocompleteEntry
        {
            public IComponent R { get; }

            public CustomAutocompleteEntry(SearchBoxComponent owner, AutocompleteItem item, IComponent row)
            {
                R = row;
                // Mousedown must not take the focus from the text box (its blur closes the list).
                var element = row.Render();
                element.onmousedown += e => e.preventDefault();
                element.onmouseenter += e => owner.SelectOnly(item);
                element.onclick += e =>
                {
                    e.stopPropagation();
                    owner.InterpretCommand(item);
                };
            }

            /// <summary>The row takes the whole width of the list.</summary>
            public void FillLine() => R.WS();
        }
    }
}
