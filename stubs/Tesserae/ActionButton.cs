// Stand-in for the Tesserae UI library: a button made of a display part and a small action part (e.g. a remove icon), each with its own click.
using static H5.Core.dom;
using System;

namespace Tesserae
{
    public class ActionButton : ComponentBase<ActionButton, HTMLElement>
    {
        private readonly Button _display;
        private readonly Button _action;

        public ActionButton(IComponent display, string actionIcon, string actionColor = null)
        {
            InnerElement = TssDom.Div("tss-action-button");
            _display = new Button("").ReplaceContent(display).NoBorder().Class("tss-action-button-display");
            _action = new Button("").SetIcon(actionIcon, actionColor ?? "").NoBorder().Class("tss-action-button-action");
            InnerElement.appendChild(_display.Render());
            InnerElement.appendChild(_action.Render());
        }

        public ActionButton(string text, string actionIcon, string actionColor = null) : this(new TextBlock(text), actionIcon, actionColor) { }

        public ActionButton ModifyDisplayButton(Func<Button, Button> modify) { modify(_display); return this; }
        public ActionButton ModifyActionButton(Func<Button, Button> modify) { modify(_action); return this; }
        public ActionButton OnClickDisplay(ComponentEventHandler<Button, MouseEvent> handler) { _display.OnClick(handler); return this; }
        public ActionButton OnClickAction(ComponentEventHandler<Button, MouseEvent> handler) { _action.OnClick(handler); return this; }
        public ActionButton Primary() { _display.Primary(); _action.Primary(); return this; }
    }
}
