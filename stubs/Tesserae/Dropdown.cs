// Stand-in for the Tesserae UI library: a dropdown selecting one or more items from a popup list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public class Dropdown : ComponentBase<Dropdown, HTMLElement>, ICanValidate<Dropdown>, IObservableComponent<Dropdown.Item[]>
    {
        public enum SelectMode { Single, Multiple }

        private readonly HTMLElement _container;
        private readonly HTMLElement _button;
        private readonly HTMLElement _error;
        private readonly List<Item> _items = new();
        private readonly SettableObservable<Item[]> _selected = new SettableObservable<Item[]>(Array.Empty<Item>());
        private Func<Task<Item[]>> _itemsSource;
        private SelectMode _mode = SelectMode.Single;
        private HTMLElement _popup;
        private Action<Event> _outside;
        private event ComponentEventHandler<Dropdown> _onChange;
        private event ComponentEventHandler<Dropdown, Event> _onChangeEvent;

        public Dropdown()
        {
            _container = TssDom.Div("tss-dropdown-container");
            _button = TssDom.Div("tss-dropdown");
            _button.tabIndex = 0;
            _error = TssDom.Div("tss-input-error");
            _container.appendChild(_button);
            _container.appendChild(_error);
            InnerElement = _button;
            TssDom.On(_button, "click", e => { if (IsEnabled) { if (_popup == null) Open(); else Close(); } });
            Refresh();
        }

        public override HTMLElement Render() => _container;
        protected override HTMLElement EventTarget => _button;

        public Item[] SelectedItems => _items.Where(i => i.IsSelected).ToArray();
        public string SelectedText => string.Join(", ", SelectedItems.Select(i => i.SelectedText));
        public IObservable<Item[]> AsObservable() => _selected;

        public bool IsEnabled
        {
            get => !_container.classList.contains("tss-disabled");
            set => _container.classList.toggle("tss-disabled", !value);
        }

        public bool IsRequired
        {
            get => _container.classList.contains("tss-required");
            set => _container.classList.toggle("tss-required", value);
        }

        public string Error { get => _error.textContent; set => _error.textContent = value ?? ""; }

        public bool IsInvalid
        {
            get => _container.classList.contains("tss-invalid");
            set => _container.classList.toggle("tss-invalid", value);
        }

        public void Attach(ComponentEventHandler<Dropdown> handler) => _onChange += handler;

        public Dropdown Single() { _mode = SelectMode.Single; return this; }
        public Dropdown Multi() { _mode = SelectMode.Multiple; return this; }
        public Dropdown Required() { IsRequired = true; return this; }
        public Dropdown Disabled(bool value = true) { IsEnabled = !value; return this; }
        public Dropdown Placeholder(string text) { _button.setAttribute("data-placeholder", text ?? ""); Refresh(); return this; }

        public Dropdown Items(params Item[] items)
        {
            foreach (var i in _items) i.Owner = null;
            _items.Clear();
            foreach (var i in items) if (i != null) { i.Owner = this; _items.Add(i); }
            if (_mode == SelectMode.Single && _items.Count(i => i.IsSelected) > 1)
                foreach (var i in _items.Where(i => i.IsSelected).Skip(1)) i.SetSelectedSilently(false);
            Refresh();
            return this;
        }

        public Dropdown Items(Func<Task<Item[]>> itemsSource)
        {
            _itemsSource = itemsSource;
            return this;
        }

        public async Task LoadItemsAsync()
        {
            if (_itemsSource == null) return;
            _button.classList.add("tss-dropdown-loading");
            try { Items(await _itemsSource()); }
            finally { _button.classList.remove("tss-dropdown-loading"); }
        }

        public Dropdown OnChange(ComponentEventHandler<Dropdown, Event> handler) { _onChangeEvent += handler; return this; }
        public Dropdown OnInput(ComponentEventHandler<Dropdown, Event> handler) { _onChangeEvent += handler; return this; }

        public Dropdown Validation(Func<Dropdown, string> validate, Validator validator = null)
        {
            if (validator != null) validator.Register(this, validate);
            else Attach(_ => { var err = validate(this); Error = err ?? ""; IsInvalid = !string.IsNullOrEmpty(err); });
            return this;
        }

        internal void OnItemSelected(Item item, bool selected)
        {
            if (selected && _mode == SelectMode.Single)
                foreach (var i in _items) if (i != item && i.IsSelected) i.SetSelectedSilently(false);
            Refresh();
            _onChange?.Invoke(this);
            _onChangeEvent?.Invoke(this, null);
        }

        private void Refresh()
        {
            TssDom.ClearChildren(_button);
            var sel = SelectedItems;
            var text = TssDom.Span("tss-dropdown-text");
            if (sel.Length == 0) { text.textContent = _button.getAttribute("data-placeholder") ?? ""; text.classList.add("tss-dropdown-placeholder"); }
            else if (sel.Length == 1 && (sel[0].SelectedContent != null || sel[0].SelectedText == null)) text.appendChild(sel[0].RenderForButton());
            else text.textContent = SelectedText;
            _button.appendChild(text);
            _button.appendChild(TssDom.El("i", "tss-dropdown-arrow fi fi-rr-angle-small-down"));
            _selected.Value = sel;
        }

        public async void Open()
        {
            if (_itemsSource != null && _items.Count == 0) await LoadItemsAsync();
            if (_popup != null) return;
            _popup = TssDom.Div("tss-dropdown-popup");
            foreach (var i in _items) _popup.appendChild(i.Render());
            document.body.appendChild(_popup);
            var r = _button.getBoundingClientRect();
            _popup.style.minWidth = TssDom.Px(r.width);
            _popup.style.left = TssDom.Px(r.left);
            var below = window.innerHeight - r.bottom;
            if (below < 240 && r.top > below) { _popup.style.bottom = TssDom.Px(window.innerHeight - r.top + 2); _popup.style.maxHeight = TssDom.Px(r.top - 8); }
            else { _popup.style.top = TssDom.Px(r.bottom + 2); _popup.style.maxHeight = TssDom.Px(below - 8); }
            _outside = e =>
            {
                var t = e.target as Node;
                if (t != null && (_popup?.contains(t) == true || _button.contains(t))) return;
                Close();
            };
            window.setTimeout(_ => { if (_popup != null) document.addEventListener("mousedown", _outside); }, 1);
        }

        public void Close()
        {
            if (_popup == null) return;
            document.removeEventListener("mousedown", _outside);
            _popup.remove();
            _popup = null;
        }

        public void Hide() => Close();

        public class Item : ComponentBase<Item, HTMLElement>
        {
            private bool _isSelected;
            private event ComponentEventHandler<Item> _onSelected;
            internal Dropdown Owner;
            private bool _isHeader, _isDivider;

            public Item(string text = "", string selectedText = null) : this(new TextBlock(text), selectedText)
            {
                Text = text;
            }

            public Item(IComponent content, string selectedText = null)
            {
                Content = content;
                SelectedText = selectedText;
                InnerElement = TssDom.Div("tss-dropdown-item");
                if (content != null) InnerElement.appendChild(content.Render());
                TssDom.On(InnerElement, "click", e =>
                {
                    if (_isHeader || _isDivider || !IsEnabled) return;
                    UI.StopEvent(e);
                    if (Owner != null && Owner._mode == SelectMode.Multiple) IsSelected = !IsSelected;
                    else { IsSelected = true; Owner?.Close(); }
                });
            }

            public Item(IComponent content, IComponent selectedContent) : this(content, (string)null)
            {
                SelectedContent = selectedContent;
            }

            public IComponent SelectedContent { get; }
            public IComponent Content { get; }
            public string Text { get; private set; }
            private string _selectedText;
            public string SelectedText { get => string.IsNullOrEmpty(_selectedText) ? Text : _selectedText; private set => _selectedText = value; }
            public dynamic Data { get; private set; }
            public bool IsEnabled { get; private set; } = true;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    if (_isSelected == value) return;
                    SetSelectedSilently(value);
                    if (value) _onSelected?.Invoke(this);
                    Owner?.OnItemSelected(this, value);
                }
            }

            internal void SetSelectedSilently(bool value)
            {
                _isSelected = value;
                InnerElement.classList.toggle("tss-dropdown-item-selected", value);
            }

            // An item made of a component with no text of its own shows a copy of that component.
            internal HTMLElement RenderForButton() => SelectedContent != null ? SelectedContent.Render()
                : SelectedText == null && Content != null ? (HTMLElement)Content.Render().cloneNode(true) : new TextBlock(SelectedText ?? "").Render();

            public Item Selected() => SelectedIf(true);
            // Selecting tells the OnSelected handlers given so far (as choosing the item would).
            public Item SelectedIf(bool selected) { if (selected && !_isSelected) { SetSelectedSilently(true); _onSelected?.Invoke(this); } return this; }
            public Item OnSelected(ComponentEventHandler<Item> onSelected) { _onSelected += onSelected; return this; }
            public Item OnSelected(Action onSelected) { _onSelected += _ => onSelected(); return this; }
            public Item SetData(object data) { Data = data; return this; }
            public Item Header() { _isHeader = true; InnerElement.classList.add("tss-dropdown-header"); return this; }
            public Item Divider() { _isDivider = true; InnerElement.classList.add("tss-dropdown-divider"); return this; }
            public Item Disabled(bool value = true) { IsEnabled = !value; InnerElement.classList.toggle("tss-disabled", value); return this; }
        }
    }
}
