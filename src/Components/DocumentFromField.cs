/*
 * Renders a node's field as plain text, a fast document or a full document, chosen by Mode. In
 * Text and FastDocument modes the simple view sits in a Raw beside a button. SwitchViews swaps the
 * Raw between that view and a deferred second view: the full document when showFullDocumentOnClick
 * is set, otherwise the fast one. The deferred full view loads when it is first shown and keeps
 * its content so SetHighlighter can reach it. A highlighter set before that load is applied once
 * the content arrives. Document mode shows only the full document, with no button.
 */
using Mosaik.Schema;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components
{
    /// <summary>
    /// Here we take the field, and convert it to a document lazily.
    /// We first only show the text, and added a maximize button to show the full document.
    /// </summary>
    public sealed class DocumentFromField : IComponent
    {

        private readonly Raw _raw;
        private readonly IDefer _asFullDoc;
        private readonly IComponent _simpleDoc;
        private readonly Stack _stack;
        /// <summary>
        /// Null until the deferred full-document load has finished, and it is only ever set by that
        /// load.
        /// </summary>
        private IComponent _asFullDocContent;
        /// <summary>
        /// True while the simple view is showing. SwitchViews flips it, and SetHighlighter reads it
        /// to pick the view to highlight.
        /// </summary>
        private bool _showingText;
        private H5.Core.es5.RegExp _highlighter;
        public DocumentFromField(Node node, string field, Mode initialMode = Mode.Text, TextSize textSize = TextSize.Small, bool showFullDocumentOnClick = true, System.Action<Helpers.EntityClickEvent> onClick = null, System.Func<string, bool> isEntityHidden = null)
        {
            _showingText = true;

            switch (initialMode)
            {
                case Mode.Text:
                    // A missing field value becomes an empty string, so the TextBlock never
                    // receives null.
                    _simpleDoc = TextBlock(node.GetString(field) ?? "", small: false, preserveLineBreaks: true, textSize).BreakSpaces();
                    break;
                case Mode.FastDocument:
                    _simpleDoc = Defer(async () =>
                    {
                        return Raw(await Helpers.DocumentHelper.ForFieldSimpleAsync(node.UID, field, onClick, isEntityHidden));
                    });
                    break;
                case Mode.Document:
                    _simpleDoc = Defer(async () =>
                    {
                        return Raw(await Helpers.DocumentHelper.ForFieldFullAsync(node.UID, field, onClick, isEntityHidden));
                    });
                    break;
            }
            // document type is rendered fully once, not swapped out for a text or "fast" document
            if (initialMode != Mode.Document)
            {
                // _raw and the toggle button exist only in this branch. In Document mode _raw
                // stays null and SwitchViews is never wired up.
                _raw = Raw(_simpleDoc.Render());

                if (showFullDocumentOnClick)
                {
                    _asFullDoc = Defer(async () =>
                    {
                        _asFullDocContent = Raw(await Helpers.DocumentHelper.ForFieldFullAsync(node.UID, field, onClick, isEntityHidden));
                        // Covers a highlighter that SetHighlighter stored while this content was
                        // still loading, because at that time _asFullDocContent was null and
                        // nothing could be highlighted.
                        if (_highlighter != null)
                        {
                            Helpers.SearchRenderer.HighlightComponent(_asFullDocContent, _highlighter);
                        }
                        return _asFullDocContent;
                    });
                }
                else
                {
                    // Without full-document-on-click, the toggle swaps in the fast document
                    // instead, loaded only when first shown.
                    _asFullDoc = Defer(async () =>
                    {
                        return Raw(await Helpers.DocumentHelper.ForFieldSimpleAsync(node.UID, field, onClick, isEntityHidden));
                    });
                }

                var button = Button().P(0).Margin(0.px()).SetIcon(UIcons.Maximize);
                button.OnClick(() => SwitchViews(button));
                _stack = HStack().Children(_raw.Grow(1).AlignStart(), button.AlignStart());
            }
            else
            {
                _stack = HStack().Children(_simpleDoc);
            }
        }

        private void SwitchViews(Button button)
        {
            if (_showingText)
            {
                button.SetIcon(UIcons.Minimize);
                _raw.Content(_asFullDoc);
                _showingText = false;
            }
            else
            {
                button.SetIcon(UIcons.Maximize);
                _raw.Content(_simpleDoc);
                _showingText = true;
            }
        }

        public H5.Core.dom.HTMLElement Render() => _stack.Render();

        public void SetHighlighter(H5.Core.es5.RegExp highlighter)
        {
            _highlighter = highlighter;

            // In Document mode _showingText is never changed from true, so the highlight goes to
            // _simpleDoc, which is the only view there.
            if (_showingText)
            {
                Helpers.SearchRenderer.HighlightComponent(_simpleDoc, highlighter);
            }
            else
            {
                // Before the full view has loaded there is nothing to highlight yet. The stored
                // _highlighter is applied by the loader when it finishes.
                if (_asFullDocContent != null)
                {
                    Helpers.SearchRenderer.HighlightComponent(_asFullDocContent, highlighter);
                }
            }
        }

        public enum Mode
        {
            Text,
            FastDocument,
            Document
        }
    }
}
