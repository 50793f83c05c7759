using System;
using H5.Core;
using Mosaik.Schema;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>
        /// One entry of the search box list: the rendered row, the node it stands for (null for
        /// "Search for" and notices), its group, and what Enter and Tab do on it.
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

            public AutocompleteItem(SearchBoxComponent owner, string groupKey, IComponent content, Node node, float score, bool pinned, bool hasOnEnter, bool hasOnTab, Action onEnter, Action onTab, IComponent shortcutLabel = null)
            {
                _owner = owner;
                GroupKey = groupKey;
                _content = content;
                Node = node;
                OnEnter = onEnter;
                OnTab = onTab;

                // Mousedown must not take the focus from the text box (its blur closes the list).
                var element = content.Render();
                element.onmousedown += e => e.preventDefault();
                element.onmouseenter += e => _owner.SelectOnly(this);
                element.onclick += e =>
                {
                    e.stopPropagation();
                    _owner.InterpretCommand(this);
                };

                if (node != null && !UID.UID128.IsNull(node.UID))
                {
                    GlobalRenderedAutocompleteItems[node.UID] = new WeakRef<AutocompleteItem>(this);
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
        }
    }
}
