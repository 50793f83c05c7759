// Mosaik.UI's part that hands on to the UI library: the Tesserae.UI members that code in
// namespace Mosaik calls as UI.X, where Mosaik.UI hides Tesserae.UI.
namespace Mosaik
{
    public static partial class UI
    {
        public class Theme : global::Tesserae.UI.Theme
        {
            protected Theme() { }
        }

        public static global::Tesserae.Attributes _(global::System.String @className = null, global::System.String @id = null, global::System.String @src = null, global::System.String @href = null, global::System.String @rel = null, global::System.String @target = null, global::System.String @text = null, global::System.String @type = null, global::System.String @role = null, global::System.String @alt = null, global::System.String @name = null, global::System.String @value = null, global::System.String @title = null, global::System.Action<global::H5.Core.dom.CSSStyleDeclaration> @styles = null, global::System.String @ariaLabel = null, global::System.Boolean? @disabled = null, global::System.Int32? @tabIndex = null, global::System.String @download = null) => global::Tesserae.UI._(@className, @id, @src, @href, @rel, @target, @text, @type, @role, @alt, @name, @value, @title, @styles, @ariaLabel, @disabled, @tabIndex, @download);
        public static global::H5.Core.dom.HTMLAnchorElement A(global::Tesserae.Attributes @a, params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.A(@a, @children);
        public static global::Tesserae.ActionButton ActionButton(global::Tesserae.IComponent @display, global::System.String @actionIcon, global::System.String @actionColor = null) => global::Tesserae.UI.ActionButton(@display, @actionIcon, @actionColor);
        public static global::Tesserae.ActionButton ActionButton(global::System.String @text, global::System.String @actionIcon, global::System.String @actionColor = null) => global::Tesserae.UI.ActionButton(@text, @actionIcon, @actionColor);
        public static global::Tesserae.BackgroundArea BackgroundArea(global::Tesserae.IComponent @content = null) => global::Tesserae.UI.BackgroundArea(@content);
        public static global::Tesserae.Button Button(global::System.String @text = @"") => global::Tesserae.UI.Button(@text);
        public static global::H5.Core.dom.HTMLButtonElement Button(global::Tesserae.Attributes @a, params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.Button(@a, @children);
        public static global::Tesserae.Card Card(global::Tesserae.IComponent @content) => global::Tesserae.UI.Card(@content);
        public static global::Tesserae.CheckBox CheckBox(global::System.String @text = @"") => global::Tesserae.UI.CheckBox(@text);
        public static global::Tesserae.ChoiceGroup.Choice Choice(global::System.String @text) => global::Tesserae.UI.Choice(@text);
        public static global::Tesserae.ChoiceGroup ChoiceGroup(global::System.String @label = @"") => global::Tesserae.UI.ChoiceGroup(@label);
        public static T Class<T>(T @c, global::System.String @className) where T : global::Tesserae.IComponent => global::Tesserae.UI.Class<T>(@c, @className);
        public static T Class<T>(T @c, global::System.String @className, global::System.Boolean @_ = false) where T : global::Tesserae.IComponent => global::Tesserae.UI.Class<T>(@c, @className, @_);
        public static void ClearChildren(global::H5.Core.dom.HTMLElement @element) => global::Tesserae.UI.ClearChildren(@element);
        public static global::Tesserae.ContextMenu ContextMenu() => global::Tesserae.UI.ContextMenu();
        public static global::Tesserae.ContextMenu.Item ContextMenuItem(global::System.String @text = @"") => global::Tesserae.UI.ContextMenuItem(@text);
        public static global::Tesserae.ContextMenu.Item ContextMenuItem(global::Tesserae.IComponent @content) => global::Tesserae.UI.ContextMenuItem(@content);
        public static global::Tesserae.DatePicker DatePicker(global::System.DateTime? @date = null) => global::Tesserae.UI.DatePicker(@date);
        public static global::Tesserae.DateTimePicker DateTimePicker(global::System.DateTime? @dateTime = null) => global::Tesserae.UI.DateTimePicker(@dateTime);
        public static global::Tesserae.IDefer Defer(global::System.Func<global::System.Threading.Tasks.Task<global::Tesserae.IComponent>> @generator, global::Tesserae.IComponent @loadMessage = null) => global::Tesserae.UI.Defer(@generator, @loadMessage);
        public static global::Tesserae.IDefer Defer<T>(global::Tesserae.IObservable<T> @observable, global::System.Func<T, global::System.Threading.Tasks.Task<global::Tesserae.IComponent>> @generator, global::Tesserae.IComponent @loadMessage = null) => global::Tesserae.UI.Defer<T>(@observable, @generator, @loadMessage);
        public static global::Tesserae.IDefer Defer<T1, T2>(global::Tesserae.IObservable<T1> @o1, global::Tesserae.IObservable<T2> @o2, global::System.Func<T1, T2, global::System.Threading.Tasks.Task<global::Tesserae.IComponent>> @generator, global::Tesserae.IComponent @loadMessage = null) => global::Tesserae.UI.Defer<T1, T2>(@o1, @o2, @generator, @loadMessage);
        public static global::Tesserae.IDefer Defer(global::Tesserae.IObservable<global::Tesserae.IComponent> @observable) => global::Tesserae.UI.Defer(@observable);
        public static global::Tesserae.IDefer DeferSync(global::System.Func<global::Tesserae.IComponent> @generator) => global::Tesserae.UI.DeferSync(@generator);
        public static global::Tesserae.IDefer DeferSync<T>(global::Tesserae.IObservable<T> @observable, global::System.Func<T, global::Tesserae.IComponent> @generator) => global::Tesserae.UI.DeferSync<T>(@observable, @generator);
        public static global::Tesserae.IDefer DeferSync<T1, T2>(global::Tesserae.IObservable<T1> @o1, global::Tesserae.IObservable<T2> @o2, global::System.Func<T1, T2, global::Tesserae.IComponent> @generator) => global::Tesserae.UI.DeferSync<T1, T2>(@o1, @o2, @generator);
        public static global::Tesserae.Dialog Dialog(global::Tesserae.IComponent @content = null, global::Tesserae.IComponent @title = null, global::System.Boolean @canBeClosed = false, global::System.Boolean @destructive = false) => global::Tesserae.UI.Dialog(@content, @title, @canBeClosed, @destructive);
        public static global::Tesserae.Dialog Dialog(global::System.String @title, global::System.Boolean @destructive = false) => global::Tesserae.UI.Dialog(@title, @destructive);
        public static global::H5.Core.dom.HTMLDivElement Div(global::Tesserae.Attributes @a, params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.Div(@a, @children);
        public static global::H5.Core.dom.HTMLDivElement DIV(params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.DIV(@children);
        public static global::Tesserae.Dropdown Dropdown() => global::Tesserae.UI.Dropdown();
        public static global::Tesserae.Dropdown.Item DropdownItem(global::System.String @text = @"", global::System.String @selectedText = null) => global::Tesserae.UI.DropdownItem(@text, @selectedText);
        public static global::Tesserae.Dropdown.Item DropdownItem(global::Tesserae.IComponent @content, global::System.String @selectedText = null) => global::Tesserae.UI.DropdownItem(@content, @selectedText);
        public static global::Tesserae.Raw Empty() => global::Tesserae.UI.Empty();
        public static global::Tesserae.FileDropArea FileDropArea() => global::Tesserae.UI.FileDropArea();
        public static global::Tesserae.FileSelector FileSelector() => global::Tesserae.UI.FileSelector();
        public static global::Tesserae.Float Float(global::Tesserae.IComponent @content, global::Tesserae.Float.Position @position) => global::Tesserae.UI.Float(@content, @position);
        public static global::Tesserae.Grid Grid(params global::Tesserae.UnitSize[] @columns) => global::Tesserae.UI.Grid(@columns);
        public static global::Tesserae.GridPicker GridPicker(global::System.String[] @columnNames, global::System.String[] @rowNames, global::System.Int32 @slots, global::System.Int32[][] @initialState, global::System.Action<global::Tesserae.Button, global::System.Int32, global::System.Int32> @formatState, global::Tesserae.UnitSize[] @columns = null, global::Tesserae.UnitSize @rowHeight = null) => global::Tesserae.UI.GridPicker(@columnNames, @rowNames, @slots, @initialState, @formatState, @columns, @rowHeight);
        public static global::Tesserae.HorizontalSeparator HorizontalSeparator(global::Tesserae.IComponent @content = null) => global::Tesserae.UI.HorizontalSeparator(@content);
        public static global::Tesserae.HorizontalSeparator HorizontalSeparator(global::System.String @text) => global::Tesserae.UI.HorizontalSeparator(@text);
        public static global::Tesserae.Stack HStack() => global::Tesserae.UI.HStack();
        public static global::H5.Core.dom.HTMLElement I(global::Tesserae.Attributes @a, params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.I(@a, @children);
        public static global::Tesserae.Icon Icon(global::System.String @icon, global::System.String @color = null) => global::Tesserae.UI.Icon(@icon, @color);
        public static global::Tesserae.Icon Icon(global::System.String @icon, global::Tesserae.TextSize @size, global::System.String @color = null) => global::Tesserae.UI.Icon(@icon, @size, @color);
        public static global::Tesserae.Icon Icon(global::Tesserae.UIcons @icon, global::Tesserae.UIconsWeight @weight = (global::Tesserae.UIconsWeight)0, global::Tesserae.TextSize @size = (global::Tesserae.TextSize)4, global::System.String @color = null) => global::Tesserae.UI.Icon(@icon, @weight, @size, @color);
        public static global::Tesserae.Icon Icon(global::Tesserae.UIcons @icon, global::System.String @foregroundColor, global::Tesserae.UIconsWeight @weight = (global::Tesserae.UIconsWeight)0, global::Tesserae.TextSize @size = (global::Tesserae.TextSize)4) => global::Tesserae.UI.Icon(@icon, @foregroundColor, @weight, @size);
        public static global::Tesserae.Icon Icon(global::Tesserae.Emoji @emoji, global::Tesserae.TextSize @size = (global::Tesserae.TextSize)4) => global::Tesserae.UI.Icon(@emoji, @size);
        public static T Id<T>(T @c, global::System.String @id) where T : global::Tesserae.IComponent => global::Tesserae.UI.Id<T>(@c, @id);
        public static T Id<T>(T @c, global::System.String @id, global::System.Boolean @_ = false) where T : global::Tesserae.IComponent => global::Tesserae.UI.Id<T>(@c, @id, @_);
        public static global::Tesserae.IComponent If(global::System.Boolean @condition, global::Tesserae.IComponent @component) => global::Tesserae.UI.If(@condition, @component);
        public static global::Tesserae.IComponent If(global::System.Boolean @condition, global::Tesserae.IComponent @ifTrue, global::Tesserae.IComponent @ifFalse) => global::Tesserae.UI.If(@condition, @ifTrue, @ifFalse);
        public static global::Tesserae.IComponent If(global::System.Boolean @condition, global::System.Func<global::Tesserae.IComponent> @component) => global::Tesserae.UI.If(@condition, @component);
        public static global::Tesserae.IComponent If(global::System.Boolean @condition, global::System.Func<global::Tesserae.IComponent> @ifTrue, global::System.Func<global::Tesserae.IComponent> @ifFalse) => global::Tesserae.UI.If(@condition, @ifTrue, @ifFalse);
        public static global::H5.Core.dom.HTMLIFrameElement IFrame(global::Tesserae.Attributes @a = null) => global::Tesserae.UI.IFrame(@a);
        public static global::Tesserae.Image Image(global::System.String @source, global::System.String @fallback = null) => global::Tesserae.UI.Image(@source, @fallback);
        public static global::H5.Core.dom.HTMLImageElement Image(global::Tesserae.Attributes @a) => global::Tesserae.UI.Image(@a);
        public static global::System.Boolean IsMounted(global::Tesserae.IComponent @c) => global::Tesserae.UI.IsMounted(@c);
        public static global::System.Boolean IsMounted(global::H5.Core.dom.HTMLElement @el) => global::Tesserae.UI.IsMounted(@el);
        public static global::Tesserae.ItemsList ItemsList(global::Tesserae.IComponent[] @items, params global::Tesserae.UnitSize[] @columns) => global::Tesserae.UI.ItemsList(@items, @columns);
        public static global::Tesserae.Label Label(global::System.String @text = @"") => global::Tesserae.UI.Label(@text);
        public static global::Tesserae.Label Label(global::Tesserae.IComponent @label) => global::Tesserae.UI.Label(@label);
        public static global::Tesserae.Link Link(global::System.String @url, global::Tesserae.IComponent @content, global::System.Boolean @noUnderline = false) => global::Tesserae.UI.Link(@url, @content, @noUnderline);
        public static global::Tesserae.Link Link(global::System.String @url, global::System.String @text, global::System.Boolean @noUnderline = false) => global::Tesserae.UI.Link(@url, @text, @noUnderline);
        public static global::Tesserae.Modal Modal(global::System.String @title, global::System.Boolean @showCloseButton = true) => global::Tesserae.UI.Modal(@title, @showCloseButton);
        public static global::Tesserae.Modal Modal(global::Tesserae.IComponent @header = null) => global::Tesserae.UI.Modal(@header);
        public static global::Tesserae.Nav Nav() => global::Tesserae.UI.Nav();
        public static global::Tesserae.Nav.NavLink NavLink(global::System.String @text) => global::Tesserae.UI.NavLink(@text);
        public static global::Tesserae.Nav.NavLink NavLink(global::Tesserae.IComponent @content) => global::Tesserae.UI.NavLink(@content);
        public static global::Tesserae.Pivot Pivot() => global::Tesserae.UI.Pivot();
        public static global::Tesserae.ProgressIndicator ProgressIndicator() => global::Tesserae.UI.ProgressIndicator();
        public static global::Tesserae.ProgressModal ProgressModal() => global::Tesserae.UI.ProgressModal();
        public static global::Tesserae.Raw Raw(global::H5.Core.dom.HTMLElement @element = null) => global::Tesserae.UI.Raw(@element);
        public static global::Tesserae.Raw Raw(global::Tesserae.IComponent @component) => global::Tesserae.UI.Raw(@component);
        public static global::Tesserae.Raw Raw(global::System.String @html, global::System.Boolean @treatAsHtml) => global::Tesserae.UI.Raw(@html, @treatAsHtml);
        public static void RemoveChildElements(global::H5.Core.dom.HTMLElement @element) => global::Tesserae.UI.RemoveChildElements(@element);
        public static T RemoveClass<T>(T @c, global::System.String @className) where T : global::Tesserae.IComponent => global::Tesserae.UI.RemoveClass<T>(@c, @className);
        public static T ScrollY<T>(T @c) where T : global::Tesserae.IComponent => global::Tesserae.UI.ScrollY<T>(@c);
        public static global::Tesserae.SearchableGroupedList<T> SearchableGroupedList<T>(global::System.Collections.Generic.IEnumerable<T> @items, global::System.Func<global::System.String, global::Tesserae.IComponent> @groupHeader) where T : global::Tesserae.ISearchableGroupedItem => global::Tesserae.UI.SearchableGroupedList<T>(@items, @groupHeader);
        public static global::Tesserae.SearchableList<T> SearchableList<T>(global::System.Collections.Generic.IEnumerable<T> @items, params global::Tesserae.UnitSize[] @columns) where T : global::Tesserae.ISearchableItem => global::Tesserae.UI.SearchableList<T>(@items, @columns);
        public static global::Tesserae.SearchableList<T> SearchableList<T>(params T[] @items) where T : global::Tesserae.ISearchableItem => global::Tesserae.UI.SearchableList<T>(@items);
        public static global::Tesserae.SearchBox SearchBox(global::System.String @placeholder = @"") => global::Tesserae.UI.SearchBox(@placeholder);
        public static global::Tesserae.SectionStack SectionStack() => global::Tesserae.UI.SectionStack();
        public static void SetStyle(global::H5.Core.dom.HTMLElement @element, global::System.Action<global::H5.Core.dom.CSSStyleDeclaration> @style) => global::Tesserae.UI.SetStyle(@element, @style);
        public static T SetStyle<T>(T @c, global::System.Action<global::H5.Core.dom.CSSStyleDeclaration> @style) where T : global::Tesserae.IComponent => global::Tesserae.UI.SetStyle<T>(@c, @style);
        public static global::Tesserae.Sidebar Sidebar(global::System.Boolean @sortable = false) => global::Tesserae.UI.Sidebar(@sortable);
        public static global::Tesserae.Slider Slider(global::System.Int32 @val = 0, global::System.Int32 @min = 0, global::System.Int32 @max = 100, global::System.Int32 @step = 10) => global::Tesserae.UI.Slider(@val, @min, @max, @step);
        public static global::H5.Core.dom.HTMLSpanElement Span(global::Tesserae.Attributes @a, params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.Span(@a, @children);
        public static global::H5.Core.dom.HTMLSpanElement SPAN(params global::H5.Core.dom.HTMLElement[] @children) => global::Tesserae.UI.SPAN(@children);
        public static global::Tesserae.Spinner Spinner(global::System.String @text = @"") => global::Tesserae.UI.Spinner(@text);
        public static global::Tesserae.SplitView SplitView(global::Tesserae.UnitSize @splitterSize = null) => global::Tesserae.UI.SplitView(@splitterSize);
        public static global::Tesserae.Stack Stack(global::Tesserae.Stack.Orientation @orientation = (global::Tesserae.Stack.Orientation)0) => global::Tesserae.UI.Stack(@orientation);
        public static void StopEvent(global::H5.Core.dom.Event @e) => global::Tesserae.UI.StopEvent(@e);
        public static global::Tesserae.TextArea TextArea(global::System.String @text = @"") => global::Tesserae.UI.TextArea(@text);
        public static global::Tesserae.TextBlock TextBlock(global::System.String @text = @"", global::System.Boolean @treatAsHTML = false, global::System.Boolean @selectable = false, global::Tesserae.TextSize @textSize = (global::Tesserae.TextSize)4, global::Tesserae.TextWeight @textWeight = (global::Tesserae.TextWeight)0, global::System.String @title = null) => global::Tesserae.UI.TextBlock(@text, @treatAsHTML, @selectable, @textSize, @textWeight, @title);
        public static global::Tesserae.TextBox TextBox(global::System.String @text = @"") => global::Tesserae.UI.TextBox(@text);
        public static global::Tesserae.Toast Toast() => global::Tesserae.UI.Toast();
        public static global::Tesserae.Toggle Toggle(global::System.String @onText = null, global::System.String @offText = null) => global::Tesserae.UI.Toggle(@onText, @offText);
        public static global::Tesserae.Toggle Toggle(global::Tesserae.IComponent @onContent, global::Tesserae.IComponent @offContent = null) => global::Tesserae.UI.Toggle(@onContent, @offContent);
        public static global::Tesserae.TutorialModal TutorialModal(global::System.String @title = @"", global::System.String @helpText = @"") => global::Tesserae.UI.TutorialModal(@title, @helpText);
        public static global::Tesserae.Validator Validator() => global::Tesserae.UI.Validator();
        public static T Var<T>(T @c, out T @variable, global::System.Boolean @_ = false) where T : global::Tesserae.IComponent => global::Tesserae.UI.Var<T>(@c, out @variable, @_);
        public static T Var<T>(T @c, out T @variable) where T : global::Tesserae.IComponent => global::Tesserae.UI.Var<T>(@c, out @variable);
        public static global::Tesserae.Stack VStack() => global::Tesserae.UI.VStack();
        public static T Wrap<T>(T @c) where T : global::Tesserae.IComponent => global::Tesserae.UI.Wrap<T>(@c);
    }
}
