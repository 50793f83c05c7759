/*
 * Hosts a Squire rich-text editor inside a sandboxed iframe built from an inline srcdoc page and
 * wraps it, with a formatting toolbar, as a Tesserae component. The constructor builds the iframe,
 * the toolbar stack and the outer container; when the iframe loads, it takes the editor object
 * from the iframe window, builds the toolbar in InitializeEditor, pushes any buffered content and
 * hooks focus, link and selection handlers. Until that load _squire is null, so HTML and Focus
 * buffer their requests in _initialContent and _focusOnCreate. Toolbar buttons call thin wrappers
 * that run JavaScript against the editor through H5.Script.Write, and the editor's pathChange and
 * input events update button highlighting and raise a debounced Changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.FrontEnd.Desktop;
using Tesserae;
using static H5.Core.dom;
using static H5.Core.dom.HTMLInputElement;
using static TNT.T;

namespace Mosaik.FrontEnd
{
    public class SquireEditor : IComponent
    {
        readonly HTMLIFrameElement _iframe;
        /// <summary>
        /// The JavaScript editor object, null until the iframe's load handler reads it; HTML and
        /// Focus branch on this to decide between buffering and calling the editor.
        /// </summary>
        object _squire;
        readonly Raw _iframeContainer;
        readonly Stack _toolbar;
        readonly IComponent _container;
        /// <summary>
        /// The toolbar buttons are created in InitializeEditor, so they stay null until the iframe
        /// has loaded; OnPathChanged only runs after they exist because its listener is registered
        /// after they are built.
        /// </summary>
        Button _boldButton;
        Button _italicButton;
        Button _underlineButton;
        Button _fontButton;
        Button _fontSizeButton;
        Button _headerButton;
        Button _fontColorButton;
        Button _linkButton;
        Button _orderedListButton;
        Button _unorderedListButton;
        Button _photoButton;
        Button _codeButton;
        Button _quoteButton;
        Button _alignLeftButton;
        Button _alignCenterButton;
        Button _alignRightButton;
        Button _alignJustifyButton;
        Button _undoButton;
        Button _redoButton;
        Button _removeFormattingButton;
        /// <summary>
        /// HTML of an earlier message held back from the editor until the user asks for it;
        /// SetPreviousEmail fills it with a leading line break and the show button's click handler
        /// clears it after inserting.
        /// </summary>
        string _previousEmail = null;
        Button _showPreviousEmailButton;
        /// <summary>
        /// Content set through HTML before the editor exists; pushed into the editor on load, so an
        /// editor whose HTML was never set starts from an empty string.
        /// </summary>
        string _initialContent = "";
        /// <summary>
        /// Records a Focus call made before load so the load handler can repeat it once the editor
        /// is ready.
        /// </summary>
        bool _focusOnCreate = false;
        /// <summary>
        /// Handle of the pending debounce timer used by the input listener; cleared and replaced on
        /// every input event.
        /// </summary>
        double _changeTimeout;

        /// <summary>
        /// noteStyle switches to the note look: a borderless iframe, the note-editor class, an
        /// extra stylesheet appended on load, and a flag passed to the selection hook.
        /// </summary>
        public SquireEditor(bool noteStyle = false)
        {
            _iframe = UI.IFrame(UI._("squire-editor"));
            // allow-same-origin lets the host page reach contentWindow and contentDocument, which
            // the load handler needs; allow-scripts lets the purify.js and squire.js scripts in
            // the srcdoc page run.
            _iframe.setAttribute("sandbox", "allow-same-origin allow-scripts");
            // The two colour tokens are placeholders replaced with the values Color.EvalVar gives
            // for the theme variables, because the iframe page cannot read the host page's CSS
            // variables; Replace swaps every match, so #2b2b2b changes both the text colour and
            // the caret colour.
            _iframe.srcdoc =
@"<!DOCTYPE html><html lang='en' data-squireinit='true'><head><meta charset='UTF-8'><title></title><style type='text/css'>
html{height: 100%;}
body{box-sizing: border-box; height: 98%; padding: 0px; background: transparent; color: #2b2b2b; caret-color: #2b2b2b; font: 13px/1.35 Helvetica, arial, sans-serif; cursor: text;}
a{text-decoration: underline; color:#linkcolor }
body div:last-child{padding-bottom:80px;}
h1{font-size: 138.5%;}
h2{font-size: 123.1%;}
h3{font-size: 108%;}
h1,h2,h3,p{margin: 1em 0;}
h4,h5,h6{margin: 0;}
ul, ol{margin: 0 1em; padding: 0 1em;}
blockquote{border-left: 2px solid blue; margin: 0; padding: 0 10px;}
</style></head><body><script type='text/javascript' src='./assets/js/purify.js'></script><script type='text/javascript' src='./assets/js/squire.js'></script></body></html>"
                .Replace("#2b2b2b", Color.EvalVar("var(--tss-default-foreground-color)"))
                .Replace("#linkcolor", Color.EvalVar("var(--tss-primary-background-color)"));

            if (noteStyle)
            {
                _iframe.style.border = "none";
                _iframe.style.boxShadow = "none";
            }
            else
            {
                _iframe.style.border = "1px solid var(--tss-default-border-color)";
            }
            // Order matters here: the editor object must be read before InitializeEditor registers
            // listeners on it and before buffered content is written, and the cursor is moved only
            // after that content is in place.
            _iframe.onload = (e) =>
            {
                // Reads the editor object that the iframe's scripts expose as window.editor; from
                // here on, every wrapper method works against this reference.
                _squire = H5.Script.Write<object>("{0}.contentWindow.editor", _iframe);

                if (noteStyle)
                    AppendNoteStyle(_iframe.contentDocument.head);


                InitializeEditor();
                // Writes whatever the HTML setter buffered before load, or the empty string if it
                // was never set.
                H5.Script.Write("{0}.setHTML({1})", _squire, _initialContent);
                // Puts the caret at the start of the loaded content rather than wherever setHTML
                // left it.
                MoveCursorToStart();


                _iframe.contentWindow.onload = e2 =>
                {
                    _iframe.style.opacity = "0.99";
                };

                _iframe.contentWindow.onfocus = e2 =>
                {
                    _iframe.style.opacity = "0.99";
                };

                // Tags the editable body so host styles or scripts can target it.
                _iframe.contentWindow.document.body.classList.add("squire-editor-body");
                
                // Link clicks and text selection inside the iframe happen in its own document, so
                // both hooks are attached to that document rather than the host page.
                ElectronBridge.CaptureLinkClicks(_iframe.contentWindow.document);
                Mosaik.Components.ChatAIView.HookSelectionHandler(_iframe.contentWindow.document, noteStyle, _iframe);

                // Honours a Focus call that arrived before the editor existed.
                if (_focusOnCreate)
                    Focus();


                // Focus or blur aimed at the iframe element is forwarded to the editor, so
                // keyboard or tab focus reaches the editable area.
                _iframe.onfocus += a => Focus();
                _iframe.onblur += a => Blur();
            };

            // The iframe is wrapped as a Raw component so it can take part in the Tesserae layout
            // and grow to fill its stack.
            _iframeContainer = UI.Raw(_iframe)
                .Class(noteStyle ? "note-editor" : "email-editor")
                .WS()
                .H(10)
                .Grow();

            // Starts collapsed and is revealed only by SetPreviousEmail when there is an earlier
            // message to show.
            _showPreviousEmailButton = UI.Button("")
                .SetIcon(UIcons.MenuDots)
                .NoMinSize()
                .LessPadding()
                .Tooltip(t("Show original message"), placement: TooltipPlacement.Left)
                .Collapse()
                .Class("email-show-previous");

            // Appends the stored message through the HTML property, so the content is read and
            // rewritten in full, going to the editor after load or to the buffer before it.
            // Clearing the field and collapsing the button means a second click does nothing.
            _showPreviousEmailButton.OnClick(() =>
            {
                if (!String.IsNullOrEmpty(_previousEmail))
                {
                    HTML += _previousEmail;
                    _previousEmail = null;
                    _showPreviousEmailButton.Collapse();
                }
            });

            // Wrap lets the toolbar buttons flow onto extra rows when the editor is narrow.
            _toolbar = UI.HStack()
                .AlignItemsCenter()
                .WS()
                .Wrap();

            // The iframe container and the toolbar share one relatively positioned stack, which
            // gives the squire-toolbar class a positioning context for its placement.
            _container = UI.VStack()
                .S()
                .Children(
                    UI.VStack()
                        .WS()
                        .H(100)
                        .Grow(1)
                        .Relative()
                        .Children(
                            _iframeContainer,
                            _toolbar.Class("squire-toolbar")
                        )
                );

            // Images picked through AskForImage arrive here asynchronously as HTML and are
            // inserted at the editor's current selection, while the editor is on the page.
            Action<string> onImage = (imgAsHtml) => H5.Script.Write("{0}.insertHTML({1})", _squire, imgAsHtml);
            ElectronBridge.OnImageWasReceived(onImage);
            // The handler is removed with the same delegate instance, so images stop being
            // inserted into this editor once its container leaves the page.
            _container.WhenRemoved(() => ElectronBridge.OffImageWasReceived(onImage));
        }
        /// <summary>
        /// The stylesheet is appended after the srcdoc page's own style block, so its heading and
        /// paragraph rules win the cascade over the defaults of equal specificity.
        /// </summary>
        void AppendNoteStyle(HTMLHeadElement head)
        {
            var style = document.createElement("style").As<HTMLStyleElement>();
            style.type = "text/css";
            style.appendChild(document.createTextNode(
                @"
body{
margin:6px;
}
h1{
    font-weight: 600;
    font-size: 1.875em;
    line-height: 1.3;
    padding: 3px 2px;
    max-width: 100%;
    width: 100%;
    white-space: pre-wrap;
    word-break: break-word;
}
h2 {
    max-width: 100%;
    width: 100%;
    white-space: pre-wrap;
    word-break: break-word;
    padding: 3px 2px;
    font-family: ui-sans-serif, -apple-system, BlinkMacSystemFont, 'Segoe UI', Helvetica, 'Apple Color Emoji', Arial, sans-serif, 'Segoe UI Emoji', 'Segoe UI Symbol';
    font-weight: 600;
    font-size: 1.5em;
    line-height: 1.3;
}
h3 {
    max-width: 100%;
    width: 100%;
    white-space: pre-wrap;
    word-break: break-word;
    padding: 3px 2px;
    font-family: ui-sans-serif, -apple-system, BlinkMacSystemFont, 'Segoe UI', Helvetica, 'Apple Color Emoji', Arial, sans-serif, 'Segoe UI Emoji', 'Segoe UI Symbol';
    font-weight: 600;
    font-size: 1.25em;
    line-height: 1.3;
}
p,div{
    max-width: 100%;
    width: 100%;
    white-space: pre-wrap;
    word-break: break-word;
    padding: 3px 2px;
}"
            ));
            head.appendChild(style);
        }

        /// <summary>
        /// Sets the tab order of the iframe itself and returns the editor for chaining.
        /// </summary>
        public SquireEditor TabIndex(int index)
        {
            _iframe.tabIndex = index;
            return this;
        }

        /// <summary>
        /// Runs from the iframe's load handler once _squire is set. It builds every toolbar button
        /// and its popup, adds them to the toolbar, then registers listeners on the editor.
        /// </summary>
        void InitializeEditor()
        {
            // Sizes are pixel values; SetFontSize turns the chosen number into a CSS length, for
            // example 14 into "14px".
            var fontSizes = new[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            var fontColors = new[] {
            "#51A7F9", "#6FC040", "#F5D427", "#F3901D", "#ED5C57", "#B36AE2",
            "#0C64C0", "#0C882A", "#DCBE22", "#DE6A19", "#C82613", "#763E9B",
            "#174E86", "#0F5C1A", "#C3971D", "#BE5B17", "#861106", "#5E327C",
            "#002451", "#06400C", "#A37519", "#934511", "#570606", "#3B204D",
            "#FFFFFF", "#CCCCCC", "#999999", "#666666", "#333333", "#000000"
        };
            var fonts = new[] { "Arial", "Courier New", "Georgia", "Lucida Sans Unicode", "Tahoma", "Times New Roman", "Trebuchet MS", "Verdana" };
            // Used as both width and height of every toolbar button and popup entry, in pixels.
            var headerSize = 32;

            // Shared factory so every toolbar button gets the same square size before its icon and
            // action are set.
            Func<Button> toolbarButton = () =>
                UI.Button("")
                    .NoMinSize()
                    .W(headerSize)
                    .H(headerSize);

            // The toggle buttons ask the editor at click time whether the selection already has
            // the format and pick the remove or apply wrapper; for example, with the caret inside
            // a B element, a click runs RemoveBold.
            _boldButton = toolbarButton()
                .SetIcon(UIcons.Bold)
                .Tooltip(t("Bold"))
                .OnClick(() => If(HasFormat(Format.Bold), RemoveBold, Bold));

            _italicButton = toolbarButton()
                .SetIcon(UIcons.Italic)
                .Tooltip(t("Italic"))
                .OnClick(() => If(HasFormat(Format.Italic), RemoveItalic, Italic));

            _underlineButton = toolbarButton()
                .SetIcon(UIcons.Underline)
                .Tooltip(t("Underline"))
                .OnClick(() => If(HasFormat(Format.Underline), RemoveUnderline, Underline));

            // The palette is an interactive tooltip holding 30 swatches; picking one sets the text
            // colour and then closes every open tooltip, which also dismisses this popup.
            _fontColorButton = toolbarButton()
                .SetIcon(UIcons.Color)
                .Tooltip(UI.ScrollY(
                        UI.HStack()
                            .Wrap()
                            .AlignItemsCenter()
                            .H(200)
                            .W(240)
                        ).Children(
                            fontColors.Select(color =>
                                UI.Button("")
                                .SetIcon(UIcons.SquareRounded, color, weight: UIconsWeight.Solid)
                                .Background(color)
                                .NoMinSize()
                                .W(headerSize)
                                .H(headerSize)
                                .MinHeight(headerSize.px())
                                .OnClick(() =>
                                {
                                    SetTextColor(color);
                                    Tippy.HideAll();
                                })
                            )
                        )
                    , showDelay: 200,
                    interactive: true,
                    touch: false,
                    arrow: false,
                    maxWidth: 260
                );

            // Each entry shows its pixel size as the label and applies that size to the selection.
            _fontSizeButton = toolbarButton()
                   .SetIcon(UIcons.TextSizeLarge)
                   .Tooltip(
                        UI.ScrollY(
                             UI.VStack()
                             .H(200)
                             .W(71)
                             .AlignItemsCenter()
                           ).Children(
                                fontSizes.Select(px =>
                                     UI.Button(px.ToString())
                                    .NoMinSize()
                                    .WS()
                                    .TextCenter()
                                    .MinHeight(headerSize.px())
                                    .OnClick(() =>
                                    {
                                        SetFontSize(px);
                                        Tippy.HideAll();
                                    })
                                )
                           )
                    , showDelay: 200,
                    interactive: true,
                    touch: false,
                    arrow: false,
                    maxWidth: 80
                   );

            // Heading 1 to 3 convert the selected blocks to h1 to h3; Normal maps to BlockType.P,
            // which ModifyBlock replaces with the editor's configured default block tag.
            _headerButton = toolbarButton()
                .SetIcon("fal fa-h", "", false)
                .Tooltip(
                    UI.ScrollY(
                        UI.VStack()
                            .H(200)
                            .W(160)
                            .AlignItemsCenter()
                        ).Children(
                            UI.Button(t("Heading 1"))
                                .NoMinSize()
                                .LessPadding()
                                .WS()
                                .Large()
                                .TextCenter()
                                .MinHeight(headerSize.px())
                                .OnClick(() =>
                                {
                                    ModifyBlock(BlockType.H1);
                                    Tippy.HideAll();
                                }),
                            UI.Button(t("Heading 2"))
                                .NoMinSize()
                                .LessPadding()
                                .WS()
                                .MediumPlus()
                                .TextCenter()
                                .MinHeight(headerSize.px())
                                .OnClick(() =>
                                {
                                    ModifyBlock(BlockType.H2);
                                    Tippy.HideAll();
                                }),
                            UI.Button(t("Heading 3"))
                                .NoMinSize()
                                .LessPadding()
                                .WS()
                                .Medium()
                                .TextCenter()
                                .MinHeight(headerSize.px())
                                .OnClick(() =>
                                {
                                    ModifyBlock(BlockType.H3);
                                    Tippy.HideAll();
                                }),
                            UI.Button(t("Normal"))
                                .NoMinSize()
                                .LessPadding()
                                .WS()
                                .TextCenter()
                                .MinHeight(headerSize.px())
                                .OnClick(() =>
                                {
                                    ModifyBlock(BlockType.P);
                                    Tippy.HideAll();
                                })
                        ),
                    showDelay: 200,
                    interactive: true,
                    touch: false,
                    arrow: false,
                    maxWidth: 220
                 );

            // Each font name is shown in its own face through WithFontFamily, so the list previews
            // the fonts.
            _fontButton = toolbarButton()
                .SetIcon(UIcons.TextFont)
                .Tooltip(
                    UI.ScrollY(
                        UI.VStack()
                            .H(200)
                            .W(221)
                            .AlignItemsCenter()
                        ).Children(
                            fonts.Select(font =>
                                 WithFontFamily(UI.Button(font), font)
                                    .NoMinSize()
                                    .WS()
                                    .NoWrap()
                                    .TextLeft()
                                    .MinHeight(headerSize.px())
                                    .OnClick(() =>
                                    {
                                        SetFontFace(font);
                                        Tippy.HideAll();
                                    })
                                )
                       )
                        , showDelay: 200,
                        interactive: true,
                        touch: false,
                        arrow: false,
                        maxWidth: 230
                   );

            // Inside an existing link a click removes it; anywhere else it opens the URL dialog.
            _linkButton = toolbarButton()
                .SetIcon(UIcons.Link)
                .Tooltip(t("Insert Link"))
                .OnClick(() => If(HasFormat(Format.Link), RemoveLink, AskForLinkAndAdd));

            // Both list buttons remove through the same RemoveList wrapper when the selection is
            // already in a list of that kind.
            _orderedListButton = toolbarButton()
                .SetIcon(UIcons.ListOl)
                .Tooltip(t("Numbered List"))
                .OnClick(() => If(HasFormat(Format.OrderedList), RemoveList, MakeOrderedList));

            _unorderedListButton = toolbarButton()
                .SetIcon(UIcons.ListUl)
                .Tooltip(t("Bullet List"))
                .OnClick(() => If(HasFormat(Format.UnorderedList), RemoveList, MakeUnorderedList));

            // OnClickSpinWhile keeps the button busy only while the file selector call runs; the
            // picked image is inserted later by the image handler registered in the constructor.
            _photoButton = toolbarButton()
                .SetIcon(UIcons.Picture)
                .Tooltip(t("Insert image"))
                .OnClickSpinWhile(() => AskForImage());

            // HasFormat treats the selection as code when it is inside either a code or a pre
            // element.
            _codeButton = toolbarButton()
                .SetIcon(UIcons.CodeSimple)
                .Tooltip(t("Code"))
                .OnClick(() => If(HasFormat(Format.Code), RemoveCode, ConvertToCode));

            // Inside a quote a click steps out one quote level, so repeated clicks never nest
            // quotes deeper.
            _quoteButton = toolbarButton()
                .SetIcon(UIcons.Quote)
                .Tooltip(t("Quote"))
                .OnClick(() => If(HasFormat(Format.Quote), DecreaseQuoteLevel, IncreaseQuoteLevel));

            _alignLeftButton = toolbarButton()
                .SetIcon(UIcons.AlignLeft)
                .Tooltip(t("Align Left"))
                .OnClick(() => SetTextLeft());

            _alignCenterButton = toolbarButton()
                .SetIcon(UIcons.AlignCenter)
                .Tooltip(t("Align Center"))
                .OnClick(() => SetTextCenter());

            _alignRightButton = toolbarButton()
                .SetIcon(UIcons.AlignRight)
                .Tooltip(t("Align Right"))
                .OnClick(() => SetTextRight());

            _alignJustifyButton = toolbarButton()
                .SetIcon(UIcons.AlignJustify)
                .Tooltip(t("Justify"))
                .OnClick(() => SetTextJustify());

            _undoButton = toolbarButton()
                .SetIcon(UIcons.Undo)
                .Tooltip(t("Undo"))
                .OnClick(() => Undo());

            _redoButton = toolbarButton()
                .SetIcon(UIcons.Redo)
                .Tooltip(t("Redo"))
                .OnClick(() => Redo());

            _removeFormattingButton = toolbarButton()
                .SetIcon(UIcons.Eraser)
                .Tooltip(t("Remove Formatting"))
                .OnClick(() => RemoveAllFormatting());

            // The show-previous-message button is placed first so it sits at the start of the
            // toolbar.
            _toolbar.Children(
                _showPreviousEmailButton,
                _boldButton,
                _italicButton,
                _underlineButton,
                _fontButton,
                _fontSizeButton,
                _fontColorButton,
                _headerButton,
                _linkButton,
                _unorderedListButton,
                _orderedListButton,
                _photoButton,
                _quoteButton,
                _codeButton,
                _alignLeftButton,
                _alignCenterButton,
                _alignRightButton,
                _alignJustifyButton,
                _undoButton,
                _redoButton,
                _removeFormattingButton
            );

            // Debounces edits: each input clears the pending timer and starts a new 1000 ms one,
            // so Changed fires once after a second without input. With inputs at 0, 400 and 900
            // ms, Changed fires at about 1900 ms.
            var updateChanged = new Action<Event>(p =>
            {
                window.clearTimeout(_changeTimeout);
                _changeTimeout = window.setTimeout(_ => Changed?.Invoke(this), 1000);
            });

            // The handlers are held as delegates so they can be passed to the editor as JavaScript
            // callbacks.
            var updatePath = new Action<PathChanged>(p => OnPathChanged(p));
            var keypress = new Action<KeyboardEvent>(p => OnKeyPress?.Invoke(p));
            var keyup = new Action<KeyboardEvent>(p => OnKeyUp?.Invoke(p));
            var keydown = new Action<KeyboardEvent>(p => OnKeyDown?.Invoke(p));

            // Listeners go on the editor object through its own event API, which is how the
            // pathChange event used for button highlighting is received.
            H5.Script.Write("{0}.addEventListener({1}, {2})", _squire, "input", updateChanged);
            H5.Script.Write("{0}.addEventListener({1}, {2})", _squire, "pathChange", updatePath);
            H5.Script.Write("{0}.addEventListener({1}, {2})", _squire, "keydown", keydown);
            H5.Script.Write("{0}.addEventListener({1}, {2})", _squire, "keyup", keyup);
            H5.Script.Write("{0}.addEventListener({1}, {2})", _squire, "keypress", keypress);

        }

        /// <summary>
        /// Chooses between two actions at click time; either action may be null, in which case
        /// nothing runs.
        /// </summary>
        void If(bool condition, Action onTrue, Action onFalse)
        {
            if (condition) onTrue?.Invoke();
            else onFalse?.Invoke();
        }

        /// <summary>
        /// Only opens the desktop file selector; the chosen image comes back through ElectronBridge
        /// and is inserted by the constructor's image handler.
        /// </summary>
        async Task AskForImage()
        {
            await Mosaik.API.Desktop.OpenFileSelector(Schema.FileSelectorType.Image);
        }

        /// <summary>
        /// Asks for a URL in a dialog and links the current selection to it. Cancel, or OK with
        /// blank text, changes nothing; other text is trimmed before MakeLink.
        /// </summary>
        void AskForLinkAndAdd()
        {
            var input = UI.TextBox("")
                .SetPlaceholder("Enter your link...")
                .W(400)
                .PT(16);

            // Focus is moved only once the text box is mounted, since it has no element to focus
            // before that.
            input.WhenMounted(() => input.Focus());

            var title = UI.TextBlock(t($"Insert Link")).Medium();

            UI.Dialog(input, title)
                .OkCancel(
                    onOk: () =>
                    {
                        if (!String.IsNullOrWhiteSpace(input.Text))
                        {
                            MakeLink(input.Text.Trim());
                        }
                    },
                    onOkChain: b => b.SetText(t($"Ok")).Primary()
                );
        }

        /// <summary>
        /// Before load this only records the request for the load handler. After load it focuses
        /// the iframe element first and then the editor inside it.
        /// </summary>
        public void Focus()
        {
            if (_squire != null)
            {
                _iframe.focus();
                H5.Script.Write("{0}.focus()", _squire);
            }
            else
            {
                _focusOnCreate = true;
            }
        }

        public void Blur()
        {
            H5.Script.Write("{0}.blur()", _squire);
            _iframe.blur();
        }

        string GetSelectedText()
        {
            return H5.Script.Write<string>("{0}.getSelectedText()", _squire);
        }

        /// <summary>
        /// Before load, reads and writes go to the buffer that the load handler pushes into the
        /// editor. After load they pass straight to the editor's getHTML and setHTML, and setting
        /// replaces the whole content.
        /// </summary>
        public string HTML
        {
            get => _squire == null ? _initialContent : H5.Script.Write<string>("{0}.getHTML()", _squire);
            set
            {
                if (_squire == null)
                    _initialContent = value;
                else
                    H5.Script.Write("{0}.setHTML({1})", _squire, value);
            }
        }

        /// <summary>
        /// Raised through the debounce in InitializeEditor, not on every keystroke.
        /// </summary>
        public event Action<SquireEditor> Changed;
        public event Action<KeyboardEvent> OnKeyPress;
        public event Action<KeyboardEvent> OnKeyUp;
        public event Action<KeyboardEvent> OnKeyDown;

        /// <summary>
        /// Squire reports the element path at the caret as a "&gt;"-separated string of tag names,
        /// and each button is highlighted when its tag appears as a segment. For example,
        /// "BODY&gt;DIV&gt;STRONG" marks the bold button, since bold accepts either B or STRONG.
        /// </summary>
        void OnPathChanged(PathChanged changed)
        {
            _boldButton.IsPrimary = changed.path.Contains(">B") || changed.path.Contains(">STRONG");
            _italicButton.IsPrimary = changed.path.Contains(">I");
            _underlineButton.IsPrimary = changed.path.Contains(">U");
            _orderedListButton.IsPrimary = changed.path.Contains(">OL");
            _unorderedListButton.IsPrimary = changed.path.Contains(">UL");
            _quoteButton.IsPrimary = changed.path.Contains(">blockquote");
            _linkButton.IsPrimary = changed.path.Contains(">A");
        }

        /// <summary>
        /// Each wrapper runs one editor command, passing its arguments through the {0}/{1}
        /// placeholders of H5.Script.Write.
        /// </summary>
        void Bold() => H5.Script.Write("{0}.bold()", _squire);
        void Italic() => H5.Script.Write("{0}.italic()", _squire);
        void Underline() => H5.Script.Write("{0}.underline()", _squire);
        void RemoveBold() => H5.Script.Write("{0}.removeBold()", _squire);
        void RemoveItalic() => H5.Script.Write("{0}.removeItalic()", _squire);
        void RemoveUnderline() => H5.Script.Write("{0}.removeUnderline()", _squire);

        void MakeLink(string url) => H5.Script.Write("{0}.makeLink({1})", _squire, url);
        void RemoveLink() => H5.Script.Write("{0}.removeLink()", _squire);

        void SetFontFace(string font) => H5.Script.Write("{0}.setFontFace({1})", _squire, font);
        void SetFontSize(int fontSize) => H5.Script.Write("{0}.setFontSize({1})", _squire, $"{fontSize}px");
        void SetTextColor(string hexColor) => H5.Script.Write("{0}.setTextColour({1})", _squire, hexColor);
        void SetHighlightColour(string hexColor) => H5.Script.Write("{0}.setHighlightColour({1})", _squire, hexColor);
        void SetTextLeft() => H5.Script.Write("{0}.setTextAlignment({1})", _squire, "left");
        void SetTextRight() => H5.Script.Write("{0}.setTextAlignment({1})", _squire, "right");
        void SetTextCenter() => H5.Script.Write("{0}.setTextAlignment({1})", _squire, "center");
        void SetTextJustify() => H5.Script.Write("{0}.setTextAlignment({1})", _squire, "justify");

        void MoveCursorToStart() => H5.Script.Write("{0}.moveCursorToStart()", _squire);
        void MoveCursorToEnd() => H5.Script.Write("{0}.moveCursorToEnd()", _squire);

        void IncreaseQuoteLevel() => H5.Script.Write("{0}.increaseQuoteLevel()", _squire);
        void DecreaseQuoteLevel() => H5.Script.Write("{0}.decreaseQuoteLevel()", _squire);

        void MakeUnorderedList() => H5.Script.Write("{0}.makeUnorderedList()", _squire);
        void MakeOrderedList() => H5.Script.Write("{0}.makeOrderedList()", _squire);
        void RemoveList() => H5.Script.Write("{0}.removeList()", _squire);
        void IncreaseListLevel() => H5.Script.Write("{0}.increaseListLevel()", _squire);
        void DecreaseListLevel() => H5.Script.Write("{0}.decreaseListLevel()", _squire);

        void ConvertToCode() => H5.Script.Write("{0}.code()", _squire);
        void RemoveCode() => H5.Script.Write("{0}.removeCode()", _squire);
        void ToggleCode() => H5.Script.Write("{0}.toggleCode()", _squire);

        void RemoveAllFormatting() => H5.Script.Write("{0}.removeAllFormatting()", _squire);

        void Undo() => H5.Script.Write("{0}.undo()", _squire);
        void Redo() => H5.Script.Write("{0}.redo()", _squire);

        /// <summary>
        /// The member name lower-cased becomes the tag for headings, so H2 gives "h2"; P is
        /// replaced by the editor's configured block tag.
        /// </summary>
        enum BlockType
        {
            P,
            H1,
            H2,
            H3
        }

        /// <summary>
        /// Rewrites the selected blocks: modifyBlocks hands the callback a fragment with those
        /// blocks, the walker visits each block, and each is replaced by a new element built with
        /// blockTag, blockAttributes and what the editor's static empty returns for that block. For
        /// P both tag and attributes come from the editor's config, so Normal restores the default
        /// block; headings pass null attributes.
        /// </summary>
        void ModifyBlock(BlockType blockType = BlockType.P)
        {
            object blockAttributes = null;
            var blockTag = blockType.ToString().ToLower();
            if (blockType == BlockType.P)
            {
                blockTag = H5.Script.Write<string>("{0}._config.blockTag", _squire);
                blockAttributes = H5.Script.Write<object>("{0}._config.blockAttributes", _squire);
            }
            H5.Script.Write(
            @"{0}.modifyBlocks(
(frag) => {
    var walker = {0}.constructor.getBlockWalker(frag, {0}._root);
    var output = {0}.getDocument().createDocumentFragment();
    var node;
    while (node = walker.nextNode()) {
        output.appendChild({0}.createElement({1}, {2}, [ {0}.constructor.empty(node) ]));
    }
    return output;
}
)", _squire, blockTag, blockAttributes);
        }

        enum Format
        {
            Bold,
            Italic,
            Underline,
            OrderedList,
            UnorderedList,
            Link,
            Quote,
            Code
        }

        /// <summary>
        /// Maps each format to the tag name the editor's hasFormat checks. All eight members have a
        /// case, and Code returns early because it accepts either a code or a pre element; the
        /// default throws only for a value without a case.
        /// </summary>
        bool HasFormat(Format format)
        {
            String tagName;
            switch (format)
            {
                case Format.Bold:
                    tagName = "B";
                    break;
                case Format.Italic:
                    tagName = "I";
                    break;
                case Format.Underline:
                    tagName = "U";
                    break;
                case Format.OrderedList:
                    tagName = "OL";
                    break;
                case Format.UnorderedList:
                    tagName = "UL";
                    break;
                case Format.Link:
                    tagName = "A";
                    break;
                case Format.Quote:
                    tagName = "blockquote";
                    break;
                case Format.Code:
                    return H5.Script.Write<bool>("{0}.hasFormat({1})", _squire, "code") || H5.Script.Write<bool>("{0}.hasFormat({1})", _squire, "pre");
                default:
                    throw new Exception("Missing format: " + format);
            }
            return H5.Script.Write<bool>("{0}.hasFormat({1})", _squire, tagName);
        }

        /// <summary>
        /// The outer stack built in the constructor is what gets rendered; the iframe and toolbar
        /// live inside it.
        /// </summary>
        public HTMLElement Render()
            => _container.Render();

        /// <summary>
        /// The leading line break makes the inserted message start on a new line after the existing
        /// content. The show button is revealed only for text that is not blank.
        /// </summary>
        internal void SetPreviousEmail(string previousEmail)
        {
            _previousEmail = "<br>" + previousEmail;
            if (!String.IsNullOrWhiteSpace(previousEmail))
            {
                _showPreviousEmailButton.Show();
            }
        }

        /// <summary>
        /// Runs the show button's click handler directly, so the stored message is appended and
        /// cleared the same way as a user click.
        /// </summary>
        internal void TriggerInsertPreviousEmail()
        {
            _showPreviousEmailButton.RaiseOnClick(new MouseEvent(null));
        }

        /// <summary>
        /// Rendering the button gives access to its element so its font can be set; the same button
        /// is returned for further chaining.
        /// </summary>
        internal static Button WithFontFamily(Button button, string font)
        {
            var element = button.Render();
            element.style.fontFamily = font;
            return button;
        }

        /// <summary>
        /// ObjectLiteral maps the plain JavaScript event object from pathChange onto these
        /// properties without a constructor call.
        /// </summary>
        [H5.ObjectLiteral]
        class PathChanged
        {
            public string path { get; set; }
            public string type { get; set; }
        }
    }
}
