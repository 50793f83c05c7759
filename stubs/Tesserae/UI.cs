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
        public static T Var<T>(T component, out T variable) { variable = component; return component; }
        public static IComponent If(bool condition, IComponent component) => condition ? component : Empty();
        public static IComponent If(bool condition, IComponent ifTrue, IComponent ifFalse) => condition ? ifTrue : ifFalse;

        public static HTMLDivElement DIV(params HTMLElement[] children) => Div(_(), children);
        public static HTMLSpanElement SPAN(params HTMLElement[] children) => Span(_(), children);
        public static void SetStyle(HTMLElement element, Action<CSSStyleDeclaration> style) => style(element.style);

        public static Raw Empty() => new Raw();
        public static Raw Raw(HTMLElement element = null) => new Raw(element);
        public static Raw Raw(IComponent component) => new Raw(component?.Render());

        public static TextBlock TextBlock(string text = "", bool treatAsHTML = false, bool selectable = false, TextSize textSize = TextSize.Small, TextWeight textWeight = TextWeight.Regular)
            => new TextBlock(text, treatAsHTML, selectable, textSize, textWeight);

        public static Button Button(string text = "") => new Button(text);

        public static Stack Stack(Stack.Orientation orientation = Tesserae.Stack.Orientation.Vertical) => new Stack(orientation);
        public static Stack HStack() => new Stack(Tesserae.Stack.Orientation.Horizontal);
        public static Stack VStack() => new Stack(Tesserae.Stack.Orientation.Vertical);

        public static Image Image(string source) => new Image(source);
        public static Icon Icon(string icon, string color = null) => new Icon(icon, color);
        public static Icon Icon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular, TextSize size = TextSize.Small, string color = null) => new Icon(icon, weight, size, color);
    }
}
