// Stand-in for the Tesserae UI library: a CSS grid with the given column widths.
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class Grid : ComponentBase<Grid, HTMLElement>
    {
        public Grid(params UnitSize[] columns)
        {
            InnerElement = TssDom.Div("tss-grid");
            Columns(columns);
        }

        public Grid Columns(params UnitSize[] columns)
        {
            TssDom.Css(InnerElement, "grid-template-columns", columns == null || columns.Length == 0 ? "" : string.Join(" ", columns.Select(c => c.ToString())));
            return this;
        }

        public Grid Rows(params UnitSize[] rows)
        {
            TssDom.Css(InnerElement, "grid-template-rows", string.Join(" ", rows.Select(c => c.ToString())));
            return this;
        }

        public Grid Gap(UnitSize gap) { InnerElement.style.gap = gap.ToString(); return this; }
        public Grid ColumnGap(UnitSize gap) { TssDom.Css(InnerElement, "column-gap", gap.ToString()); return this; }
        public Grid RowGap(UnitSize gap) { TssDom.Css(InnerElement, "row-gap", gap.ToString()); return this; }

        public void Add(IComponent component) { if (component != null) InnerElement.appendChild(component.Render()); }
        public void Clear() => TssDom.ClearChildren(InnerElement);
        public void Remove(IComponent component) { var el = component?.Render(); if (el?.parentElement == InnerElement) InnerElement.removeChild(el); }

        public Grid Children(params IComponent[] children) { foreach (var c in children) Add(c); return this; }
        public Grid Children(IEnumerable<IComponent> children) => Children(children.ToArray());

        public static void SetGridColumn(IComponent component, int start, int end) => TssDom.Css(component.Render(), "grid-column", start + " / " + end);
    }
}
