using System;
using Mosaik.Components;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>
    /// One node as a small row of a search box list: the row the page built for the node (from the
    /// graph), or its type's icon and name when there is none. The mouse moving over it prioritizes it, a
    /// click acts on it; its state says how it shows.
    /// </summary>
    public sealed class ResultSmallComponent : IComponent
    {
        public sealed class ResultSmallState
        {
            /// <summary>What the row stands for, shown when the mouse rests on it.</summary>
            public string Query { get; set; }
            /// <summary>A short label at the row's end naming its kind (null: none).</summary>
            public string QueryTag { get; set; }
            /// <summary>More labels after the name (null: none).</summary>
            public string Extra { get; set; }
            public bool IsSelected { get; set; }
            /// <summary>The row stands for the node's id: its hover text names the id.</summary>
            public bool UseFilterWithIDConstraint { get; set; }
            /// <summary>The name keeps to one line, leaving the room to the preview below it.</summary>
            public bool ForceConstraintOnName { get; set; }
            /// <summary>A search for the row is still running: it shows as waiting.</summary>
            public bool Searching { get; set; }
            /// <summary>Called once the row is on the page.</summary>
            public Action AfterRenderedAfterSearching { get; set; }
            /// <summary>The row shows no icon or image.</summary>
            public bool WithoutIcon { get; set; }
            /// <summary>Called when the row's hover text goes away (the mouse left it).</summary>
            public Action OnHideTooltip { get; set; }
        }

        private readonly UID128 _uid;
        private readonly string _schema;
        private readonly LocalGraph _graph;
        private Action _onPrioritized;
        private Action _onClick;
        private HTMLElement _element;

        public ResultSmallState State { get; } = new ResultSmallState();

        public ResultSmallComponent(UID128 uid, string schema, LocalGraph graph)
        {
            _uid = uid;
            _schema = schema;
            _graph = graph;
        }

        public ResultSmallComponent OnPrioritized(Action onPrioritized)
        {
            _onPrioritized = onPrioritized;
            return this;
        }

        public ResultSmallComponent OnClick(Action onClick)
        {
            _onClick = onClick;
            return this;
        }

        public HTMLElement Render()
        {
            if (_element != null) return _element;

            _element = document.createElement("div").As<HTMLElement>();
            _element.className = "search-box-result-small";

            HTMLElement row;
            if (_graph.TryGet(_uid, out var node, out var view) && view != null)
            {
                row = view.Render();
            }
            else
            {
                var name = node != null ? Labels.Get(node, null) : State.Query;
                row = UI.Class(UI.HStack().AlignItemsCenter().Children(
                        UI.Class(UI.Icon(FontAwesome.AppendStyle(NodeRenderer.GetFor(_schema).Icon)), "rendered-search-result-icon").W(32).H(32).ML(12).MR(12),
                        UI.Class(UI.TextBlock(name ?? "").SemiBold().Ellipsis(), "rendered-search-result-title").W(10).Grow(1)),
                    "rendered-search-result").Render();
            }
            _element.appendChild(row);

            if (State.IsSelected) row.classList.add("rendered-search-result-active");
            if (State.WithoutIcon)
            {
                foreach (var icon in row.querySelectorAll(".rendered-search-result-icon, .rendered-search-result-image, .rendered-search-result-image-with-source"))
                {
                    icon.As<HTMLElement>().style.display = "none";
                }
            }
            if (State.ForceConstraintOnName)
            {
                var title = row.querySelector(".rendered-search-result-title").As<HTMLElement>();
                if (title != null)
                {
                    title.style.whiteSpace = "nowrap";
                    title.style.overflow = "hidden";
                    title.style.textOverflow = "ellipsis";
                }
            }

            var inner = row.querySelector(".rendered-search-result-inner").As<HTMLElement>() ?? row;
            if (!string.IsNullOrEmpty(State.Extra) && inner.querySelector(".search-box-result-extra") == null)
            {
                inner.insertBefore(UI.TextBlock(State.Extra).Tiny().Secondary().NoWrap().PR(8).Class("search-box-result-extra").Render(), inner.lastElementChild);
            }
            if (!string.IsNullOrEmpty(State.QueryTag) && inner.querySelector(".search-box-result-tag") == null)
            {
                inner.appendChild(UI.TextBlock(State.QueryTag).Tiny().Secondary().NoWrap().PR(12).Class("search-box-result-tag").Render());
            }
            if (State.Searching) row.style.opacity = "0.6";

            var hover = State.UseFilterWithIDConstraint ? $"{State.Query} ({_uid})" : State.Query;
            if (!string.IsNullOrEmpty(hover)) _element.title = hover;

            // Mousedown must not take the focus from the text box (its blur closes the list).
            _element.onmousedown += e => e.preventDefault();
            // A pointer moving onto the row picks it; one resting where the row is drawn does not.
            _element.onmousemove += e => { if (!row.classList.contains("rendered-search-result-active")) _onPrioritized?.Invoke(); };
            _element.onmouseleave += e => State.OnHideTooltip?.Invoke();
            _element.onclick += e =>
            {
                e.stopPropagation();
                _onClick?.Invoke();
            };

            var after = State.AfterRenderedAfterSearching;
            if (after != null) DomObserver.WhenMounted(_element, after);
            return _element;
        }
    }
}
