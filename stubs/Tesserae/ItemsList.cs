// Stand-in for the Tesserae UI library: a list (or grid, given column widths) of components.
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class ItemsList : ComponentBase<ItemsList, HTMLElement>
    {
        public ItemsList(IComponent[] items, params UnitSize[] columns)
        {
            InnerElement = TssDom.Div("tss-itemslist");
            if (columns != null && columns.Length > 0)
            {
                InnerElement.style.display = "grid";
                TssDom.Css(InnerElement, "grid-template-columns", string.Join(" ", columns.Select(c => c.ToString())));
            }
            foreach (var i in items ?? new IComponent[0]) if (i != null) InnerElement.appendChild(i.Render());
        }
    }
}
