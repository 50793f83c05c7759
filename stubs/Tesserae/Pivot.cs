// Stand-in for the Tesserae UI library: tabs; each tab has a title and content made on first show (optionally cached).
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class Pivot : ComponentBase<Pivot, HTMLElement>
    {
        private sealed class Tab
        {
            public string Id;
            public Func<IComponent> Title, Content;
            public bool Cached;
            public IComponent CachedContent;
            public HTMLElement TitleElement;
        }

        private readonly HTMLElement _titles;
        private readonly HTMLElement _content;
        private readonly List<Tab> _tabs = new();
        private string _selected;
        private bool _hideIfSingle;
        private event Action<Pivot, PivotNavigateEvent> _onNavigate;

        public sealed class PivotNavigateEvent { public string TargetPivot { get; set; } }

        public Pivot()
        {
            InnerElement = TssDom.Div("tss-pivot");
            _titles = TssDom.Div("tss-pivot-titles");
            _content = TssDom.Div("tss-pivot-content");
            InnerElement.appendChild(_titles);
            InnerElement.appendChild(_content);
        }

        public string SelectedTab => _selected;

        internal Pivot AddTab(string id, Func<IComponent> title, Func<IComponent> content, bool cached = false)
        {
            var tab = new Tab { Id = id, Title = title, Content = content, Cached = cached };
            tab.TitleElement = TssDom.Div("tss-pivot-title");
            var t = title?.Invoke();
            if (t != null) tab.TitleElement.appendChild(t.Render());
            TssDom.On(tab.TitleElement, "click", e => Select(id));
            _tabs.Add(tab);
            _titles.appendChild(tab.TitleElement);
            UpdateTitlesVisibility();
            return this;
        }

        // With no tab chosen yet, the first one shows when the pivot is first drawn (after its handlers are attached).
        public override HTMLElement Render()
        {
            if (_selected == null && _tabs.Count > 0) Select(_tabs[0].Id);
            return InnerElement;
        }

        public Pivot HideIfSingle() { _hideIfSingle = true; UpdateTitlesVisibility(); return this; }
        public Pivot Justified() { _titles.classList.add("tss-pivot-justified"); return this; }

        private void UpdateTitlesVisibility() => _titles.style.display = _hideIfSingle && _tabs.Count <= 1 ? "none" : "";

        public Pivot OnNavigate(Action<Pivot, PivotNavigateEvent> onNavigate) { _onNavigate += onNavigate; return this; }

        public Pivot Select(string id, bool refresh = false)
        {
            var tab = _tabs.FirstOrDefault(t => t.Id == id);
            if (tab == null) return this;
            if (_selected == id && !refresh) return this;
            _selected = id;
            foreach (var t in _tabs) t.TitleElement.classList.toggle("tss-pivot-selected", t == tab);
            IComponent content;
            if (tab.Cached && tab.CachedContent != null && !refresh) content = tab.CachedContent;
            else
            {
                content = tab.Content?.Invoke();
                if (tab.Cached) tab.CachedContent = content;
            }
            TssDom.ClearChildren(_content);
            if (content != null) _content.appendChild(content.Render());
            _onNavigate?.Invoke(this, new PivotNavigateEvent { TargetPivot = id });
            return this;
        }
    }

    public static class PivotExtensions
    {
        // showCount: the stand-in's titles show no item counts, so showCount: false (as called) is what it does.
        public static Pivot Pivot(this Pivot pivot, string id, Func<IComponent> title, Func<IComponent> content, bool cached = false, bool showCount = false) => pivot.AddTab(id, title, content, cached);
    }
}
