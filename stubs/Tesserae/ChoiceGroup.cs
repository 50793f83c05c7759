// Stand-in for the Tesserae UI library: a group of radio choices.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class ChoiceGroup : ComponentBase<ChoiceGroup, HTMLElement>
    {
        private static int _groupCounter;
        private readonly string _name;
        private readonly HTMLElement _choices;
        private readonly List<Choice> _items = new();
        private event ComponentEventHandler<ChoiceGroup> _onChange;

        public ChoiceGroup(string label = "")
        {
            _name = "tss-choice-group-" + (++_groupCounter);
            InnerElement = TssDom.Div("tss-choice-group");
            if (!string.IsNullOrEmpty(label)) InnerElement.appendChild(new TextBlock(label).SemiBold().Render());
            _choices = TssDom.Div("tss-choice-group-options");
            InnerElement.appendChild(_choices);
        }

        public Choice SelectedOption => _items.FirstOrDefault(c => c.IsSelected);

        public ChoiceGroup Choices(params Choice[] choices)
        {
            foreach (var c in choices)
            {
                if (c == null) continue;
                _items.Add(c);
                c.Attach(this, _name);
                _choices.appendChild(c.Render());
            }
            return this;
        }

        public ChoiceGroup Horizontal() { _choices.style.flexDirection = "row"; return this; }
        public ChoiceGroup Vertical() { _choices.style.flexDirection = "column"; return this; }
        public ChoiceGroup OnChange(ComponentEventHandler<ChoiceGroup> handler) { _onChange += handler; return this; }

        internal void Changed() => _onChange?.Invoke(this);

        public class Choice : ComponentBase<Choice, HTMLInputElement>
        {
            private readonly HTMLElement _label;
            private readonly HTMLElement _text;
            private ChoiceGroup _group;
            private event ComponentEventHandler<Choice> _onSelected;

            public Choice(string text)
            {
                InnerElement = (HTMLInputElement)document.createElement("input");
                InnerElement.type = "radio";
                _label = TssDom.El("label", "tss-choice");
                _text = TssDom.Span("tss-choice-text");
                _text.textContent = text ?? "";
                _label.appendChild(InnerElement);
                _label.appendChild(_text);
                TssDom.On(InnerElement, "change", e => { if (IsSelected) { _onSelected?.Invoke(this); _group?.Changed(); } });
            }

            internal void Attach(ChoiceGroup group, string name) { _group = group; InnerElement.name = name; }

            public override HTMLElement Render() => _label;
            public string Text => _text.textContent;

            public bool IsSelected
            {
                get => InnerElement.@checked;
                set { InnerElement.@checked = value; if (value) _onSelected?.Invoke(this); }
            }

            public bool IsEnabled { get => !InnerElement.disabled; set => InnerElement.disabled = !value; }

            public Choice SelectedIf(bool value) { if (value) InnerElement.@checked = true; return this; }
            public Choice Selected() => SelectedIf(true);
            public Choice Disabled(bool value = true) { IsEnabled = !value; return this; }
            public Choice OnSelected(ComponentEventHandler<Choice> handler) { _onSelected += handler; return this; }
        }
    }
}
