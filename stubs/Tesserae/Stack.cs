// Stand-in for the Tesserae UI library: a flex box laying out its children in a row or a column.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class Stack : ComponentBase<Stack, HTMLElement>
    {
        public enum Orientation { Vertical, Horizontal, VerticalReverse, HorizontalReverse }

        public Stack(Orientation orientation = Orientation.Vertical)
        {
            InnerElement = TssDom.Div("tss-stack");
            StackOrientation = orientation;
        }

        private Orientation _orientation;

        public Orientation StackOrientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                InnerElement.style.flexDirection = value switch
                {
                    Orientation.Horizontal => "row",
                    Orientation.HorizontalReverse => "row-reverse",
                    Orientation.VerticalReverse => "column-reverse",
                    _ => "column"
                };
                InnerElement.classList.toggle("tss-stack-horizontal", value == Orientation.Horizontal || value == Orientation.HorizontalReverse);
                InnerElement.classList.toggle("tss-stack-vertical", value == Orientation.Vertical || value == Orientation.VerticalReverse);
            }
        }

        public bool CanWrap
        {
            get => InnerElement.style.flexWrap == "wrap";
            set => InnerElement.style.flexWrap = value ? "wrap" : "nowrap";
        }

        public virtual Stack Add(IComponent component)
        {
            if (component != null) InnerElement.appendChild(component.Render());
            return this;
        }

        public virtual void Clear() => TssDom.ClearChildren(InnerElement);
        public void ClearAndDispose() => Clear();

        public virtual void Remove(IComponent component)
        {
            if (component == null) return;
            var el = component.Render();
            if (el.parentElement == InnerElement) InnerElement.removeChild(el);
        }

        public virtual void Prepend(IComponent component)
        {
            if (component == null) return;
            InnerElement.insertBefore(component.Render(), InnerElement.firstChild);
        }

        public void InsertInBeginning(params IComponent[] components)
        {
            for (int i = components.Length - 1; i >= 0; i--) Prepend(components[i]);
        }

        public void InsertBefore(IComponent component, IComponent before)
        {
            var b = before?.Render();
            if (b == null || b.parentElement != InnerElement) { Add(component); return; }
            InnerElement.insertBefore(component.Render(), b);
        }

        public void InsertAfter(IComponent component, IComponent after)
        {
            var a = after?.Render();
            if (a == null || a.parentElement != InnerElement) { Add(component); return; }
            InnerElement.insertBefore(component.Render(), a.nextSibling);
        }

        public void Replace(IComponent newComponent, IComponent oldComponent)
        {
            var o = oldComponent?.Render();
            if (o == null || o.parentElement != InnerElement) { Add(newComponent); return; }
            InnerElement.replaceChild(newComponent.Render(), o);
        }

        // Sets the children: what the stack held before is replaced.
        public Stack Children(params IComponent[] children)
        {
            Clear();
            foreach (var c in children) Add(c);
            return this;
        }

        public Stack Children(IEnumerable<IComponent> children) => Children(children.ToArray());
        /// <summary>Children, for callers that name the stack type: Children&lt;Stack&gt;(...).</summary>
        public T Children<T>(params IComponent[] children) where T : Stack => (T)Children(children);
        public Stack Children(IComponent first, IEnumerable<IComponent> rest) => Children(new[] { first }.Concat(rest).ToArray());

        public Stack Horizontal() { StackOrientation = Orientation.Horizontal; return this; }
        public Stack Vertical() { StackOrientation = Orientation.Vertical; return this; }
        public Stack HorizontalReverse() { StackOrientation = Orientation.HorizontalReverse; return this; }
        public Stack VerticalReverse() { StackOrientation = Orientation.VerticalReverse; return this; }
        public Stack Wrap() { CanWrap = true; return this; }
        public Stack NoWrap() { CanWrap = false; return this; }
        public Stack Gap(UnitSize gap) { InnerElement.style.gap = gap.ToString(); return this; }
        public Stack Gap(double px) { InnerElement.style.gap = TssDom.Px(px); return this; }
    }
}
