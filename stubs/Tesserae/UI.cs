// Stand-in for the Tesserae UI library: the UI factory (UI.Button, UI.TextBlock, UI.Stack ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public static partial class UI
    {
        public static IComponent If(bool condition, IComponent component) => condition ? component : Empty();
        public static IComponent If(bool condition, IComponent ifTrue, IComponent ifFalse) => condition ? ifTrue : ifFalse;
        public static IComponent If(bool condition, Func<IComponent> component) => condition ? component() : Empty();
        public static IComponent If(bool condition, Func<IComponent> ifTrue, Func<IComponent> ifFalse) => condition ? ifTrue() : ifFalse();

        public static HTMLDivElement DIV(params HTMLElement[] children) => Div(_(), children);
        public static HTMLSpanElement SPAN(params HTMLElement[] children) => Span(_(), children);
        public static HTMLElement SetStyle(this HTMLElement element, Action<CSSStyleDeclaration> style) { style(element.style); return element; }

        public static IComponent Empty() => new Raw();
        public static Raw Raw(HTMLElement element = null) => new Raw(element);
        public static Raw Raw(IComponent component) => new Raw(component?.Render());
        public static Raw Raw(string html, bool treatAsHtml)
        {
            var div = document.createElement("div");
            if (treatAsHtml) div.innerHTML = html ?? ""; else div.textContent = html ?? "";
            return new Raw(div);
        }

        // small gives small text whatever textSize says; preserveLineBreaks keeps the text's line breaks. small is
        // nullable so that a positional (text, bool, bool, size) call still means (text, treatAsHTML, selectable, size).
        public static TextBlock TextBlock(string text, bool? small, bool preserveLineBreaks, TextSize textSize)
        {
            var tb = TextBlock(text, textSize: small == true ? TextSize.Small : textSize);
            return preserveLineBreaks ? tb.BreakSpaces() : tb;
        }

        public static TextBlock TextBlock(string text = "", bool treatAsHTML = false, bool selectable = false, TextSize textSize = TextSize.Small, TextWeight textWeight = TextWeight.Regular, string title = null)
            => new TextBlock(text, treatAsHTML, selectable, textSize, textWeight).SetTitle(title);

        public static Button Button(string text = "") => new Button(text);

        public static Stack Stack(Stack.Orientation orientation = Tesserae.Stack.Orientation.Vertical) => new Stack(orientation);
        public static Stack HStack() => new Stack(Tesserae.Stack.Orientation.Horizontal);
        public static Stack VStack() => new Stack(Tesserae.Stack.Orientation.Vertical);

        public static Image Image(string source, string fallback = null) => new Image(source, fallback);
        public static Icon Icon(string icon, string color = null) => new Icon(icon, color);
        public static Icon Icon(string icon, TextSize size, string color = null) => new Icon(icon, color, size);
        public static Icon Icon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular, TextSize size = TextSize.Small, string color = null) => new Icon(icon, weight, size, color);
        public static Icon Icon(UIcons icon, string foregroundColor, UIconsWeight weight = UIconsWeight.Regular, TextSize size = TextSize.Small) => new Icon(icon, weight, size, foregroundColor);
        public static Icon Icon(Emoji emoji, TextSize size = TextSize.Small) => new Icon("ec " + emoji, null, size);
    
        public static Sidebar Sidebar(bool sortable = false) => new Sidebar(sortable);
        public static Modal Modal(string title, bool showCloseButton = true) { var m = new Modal(title); m.ShowCloseIcon = showCloseButton; return m; }
        public static Modal Modal(IComponent header = null) => new Modal(header);
        public static Dialog Dialog(IComponent content = null, IComponent title = null, bool canBeClosed = false, bool destructive = false) => new Dialog(content, title, canBeClosed, destructive);
        public static Dialog Dialog(string title, bool destructive = false) => new Dialog(title, destructive);
        public static Label Label(string text = "") => new Label(text);
        public static Label Label(IComponent label) => new Label(label);
        public static Link Link(string url, IComponent content, bool noUnderline = false) => new Link(url, content, noUnderline);
        public static Link Link(string url, string text, bool noUnderline = false) => new Link(url, new TextBlock(text), noUnderline);
        public static Card Card(IComponent content) => new Card(content);
        public static HorizontalSeparator HorizontalSeparator(IComponent content = null) => new HorizontalSeparator(content);
        public static HorizontalSeparator HorizontalSeparator(string text) => new HorizontalSeparator(new TextBlock(text));
            public static TextBox TextBox(string text = "") => new TextBox(text);
        public static TextArea TextArea(string text = "") => new TextArea(text);
            public static Dropdown Dropdown() => new Dropdown();
        public static Dropdown.Item DropdownItem(string text = "", string selectedText = null) => new Dropdown.Item(text, selectedText);
        public static Dropdown.Item DropdownItem(IComponent content, string selectedText = null) => new Dropdown.Item(content, selectedText);
            public static CheckBox CheckBox(string text = "") => new CheckBox(text);
        public static Toggle Toggle(string onText = null, string offText = null) => new Toggle(onText, offText);
        public static Toggle Toggle(IComponent onContent, IComponent offContent = null) => new Toggle(onContent, offContent);
        public static Slider Slider(int val = 0, int min = 0, int max = 100, int step = 10) => new Slider(val, min, max, step);
        public static ChoiceGroup ChoiceGroup(string label = "") => new ChoiceGroup(label);
        public static ChoiceGroup.Choice Choice(string text) => new ChoiceGroup.Choice(text);
        public static DatePicker DatePicker(DateTime? date = null) => new DatePicker(date);
        public static DateTimePicker DateTimePicker(DateTime? dateTime = null) => new DateTimePicker(dateTime);
        public static Pivot Pivot() => new Pivot();
        public static SplitView SplitView(UnitSize splitterSize = null) => new SplitView(splitterSize);
        public static HorizontalSplitView HorizontalSplitView() => new HorizontalSplitView();
        public static Grid Grid(params UnitSize[] columns) => new Grid(columns);
        public static Nav Nav() => new Nav();
        public static Nav.NavLink NavLink(string text) => new Nav.NavLink(text);
        public static Nav.NavLink NavLink(IComponent content) => new Nav.NavLink(content);
        public static ContextMenu ContextMenu() => new ContextMenu();
        public static ContextMenu.Item ContextMenuItem(string text = "") => new ContextMenu.Item(text);
        public static ContextMenu.Item ContextMenuItem(IComponent content) => new ContextMenu.Item(content);
        public static SearchBox SearchBox(string placeholder = "") => new SearchBox(placeholder);
        public static ItemsList ItemsList(IComponent[] items, params UnitSize[] columns) => new ItemsList(items, columns);
        public static SearchableList<T> SearchableList<T>(IEnumerable<T> items, params UnitSize[] columns) where T : ISearchableItem => new SearchableList<T>(items, columns);
        public static SearchableList<T> SearchableList<T>(params T[] items) where T : ISearchableItem => new SearchableList<T>(items);
        public static SearchableGroupedList<T> SearchableGroupedList<T>(IEnumerable<T> items, Func<string, IComponent> groupHeader) where T : ISearchableGroupedItem => new SearchableGroupedList<T>(items, groupHeader);
        public static FileDropArea FileDropArea() => new FileDropArea();
        public static FileSelector FileSelector() => new FileSelector();
        public static ProgressModal ProgressModal() => new ProgressModal();
        public static ProgressIndicator ProgressIndicator() => new ProgressIndicator();
        public static Spinner Spinner(string text = "") => new Spinner(text);
        public static SectionStack SectionStack() => new SectionStack();
        public static BackgroundArea BackgroundArea(IComponent content = null) => new BackgroundArea(content);
        public static TutorialModal TutorialModal(string title = "", string helpText = "") => new TutorialModal(title, helpText);
        public static Float Float(IComponent content, Float.Position position) => new Float(content, position);
            public static NumberPicker NumberPicker(int value = 0) => new NumberPicker(value);
        public static Raw Spacer() => new Raw().Grow();
        public static Raw HR() => new Raw(document.createElement("hr")).WS();
            public static ActionButton ActionButton(IComponent display, string actionIcon, string actionColor = null) => new ActionButton(display, actionIcon, actionColor);
        public static ActionButton ActionButton(string text, string actionIcon, string actionColor = null) => new ActionButton(text, actionIcon, actionColor);
            public static EditableLabel EditableLabel(string text = "") => new EditableLabel(text);
        public static Panel Panel(IComponent title = null) => new Panel(title);
        public static GridPicker GridPicker(string[] columnNames, string[] rowNames, int slots, int[][] initialState, Action<Button, int, int> formatState, UnitSize[] columns = null, UnitSize rowHeight = null) => new GridPicker(columnNames, rowNames, slots, initialState, formatState, columns, rowHeight);
    }

    // UI.Icon(icon, iconColor: ...): an extension of UI, as Icon(UIcons, string) is taken under another parameter name.
    public static class UIIconExtensions
    {
        extension(UI)
        {
            public static Icon Icon(UIcons icon, string iconColor) => UI.Icon(icon, foregroundColor: iconColor);
        }
    }
}
