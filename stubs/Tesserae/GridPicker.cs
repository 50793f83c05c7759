// Stand-in for the Tesserae UI library: a grid of cells (rows x columns x slots) whose states the user cycles by clicking or dragging.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class GridPicker : ComponentBase<GridPicker, HTMLElement>
    {
        private readonly int[][] _state;
        private readonly Button[][] _cells;
        private readonly Action<Button, int, int> _formatState;
        private readonly int _statesCount;
        private event ComponentEventHandler<GridPicker, Event> _onChange;
        private int? _dragState;

        // rowNames label the rows, columnNames the column headers; each row holds columnNames.Length x slots cells.
        public GridPicker(string[] columnNames, string[] rowNames, int slots, int[][] initialState, Action<Button, int, int> formatState, UnitSize[] columns = null, UnitSize rowHeight = null, int statesCount = 3)
        {
            _formatState = formatState;
            _statesCount = statesCount;
            InnerElement = TssDom.Div("tss-gridpicker");
            var cellsPerRow = columnNames.Length * slots;
            var colTemplate = (columns != null && columns.Length > 0 ? columns[0].ToString() : "96px") + " repeat(" + cellsPerRow + ", " + (columns != null && columns.Length > 1 ? columns[1].ToString() : "1fr") + ")";
            TssDom.Css(InnerElement, "display", "grid");
            TssDom.Css(InnerElement, "grid-template-columns", colTemplate);
            if (rowHeight != null) TssDom.Css(InnerElement, "grid-auto-rows", rowHeight.ToString());

            InnerElement.appendChild(TssDom.Div());
            foreach (var c in columnNames)
            {
                var h = TssDom.Div("tss-gridpicker-column-header");
                h.textContent = c;
                TssDom.Css(h, "grid-column", "span " + slots);
                InnerElement.appendChild(h);
            }

            _state = new int[rowNames.Length][];
            _cells = new Button[rowNames.Length][];
            for (int r = 0; r < rowNames.Length; r++)
            {
                var label = TssDom.Div("tss-gridpicker-row-header");
                label.textContent = rowNames[r];
                InnerElement.appendChild(label);
                _state[r] = new int[cellsPerRow];
                _cells[r] = new Button[cellsPerRow];
                for (int c = 0; c < cellsPerRow; c++)
                {
                    var v = initialState != null && r < initialState.Length && initialState[r] != null && c < initialState[r].Length ? initialState[r][c] : 0;
                    _state[r][c] = v;
                    var btn = new Button("").Class("tss-gridpicker-cell").NoMinSize();
                    _cells[r][c] = btn;
                    formatState?.Invoke(btn, v, v);
                    int rr = r, cc = c;
                    var el = btn.Render();
                    TssDom.On(el, "mousedown", e => { e.preventDefault(); _dragState = (_state[rr][cc] + 1) % _statesCount; Set(rr, cc, _dragState.Value); });
                    TssDom.On(el, "mouseenter", e => { if (_dragState.HasValue) Set(rr, cc, _dragState.Value); });
                    InnerElement.appendChild(el);
                }
            }
            TssDom.On(document.documentElement, "mouseup", e =>
            {
                if (!_dragState.HasValue) return;
                _dragState = null;
                _onChange?.Invoke(this, e);
            });
        }

        private void Set(int r, int c, int value)
        {
            var previous = _state[r][c];
            if (previous == value) return;
            _state[r][c] = value;
            _formatState?.Invoke(_cells[r][c], value, previous);
        }

        public int[][] GetState() => _state.Select(r => r.ToArray()).ToArray();

        public GridPicker OnChange(ComponentEventHandler<GridPicker, Event> onChange) { _onChange += onChange; return this; }
    }
}
