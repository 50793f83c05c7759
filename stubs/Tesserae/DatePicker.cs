// Stand-in for the Tesserae UI library: a date input (also the base of DateTimePicker).
using System;
using System.Globalization;
using static H5.Core.dom;

namespace Tesserae
{
    public class DatePicker : ComponentBase<DatePicker, HTMLInputElement>
    {
        private readonly HTMLElement _container;
        private readonly string _format;
        private event ComponentEventHandler<DatePicker, Event> _onChange;

        public DatePicker(DateTime? date = null) : this("date", "yyyy-MM-dd", date) { }

        protected DatePicker(string type, string format, DateTime? date)
        {
            _format = format;
            InnerElement = (HTMLInputElement)document.createElement("input");
            InnerElement.type = type;
            InnerElement.className = "tss-datepicker";
            _container = TssDom.Div("tss-datepicker-container");
            _container.appendChild(InnerElement);
            if (date.HasValue) Date = date.Value;
            TssDom.On(InnerElement, "change", e => _onChange?.Invoke(this, e));
        }

        public override HTMLElement Render() => _container;

        public DateTime Date
        {
            get => DateTime.TryParse(InnerElement.value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
            set => InnerElement.value = value.ToString(_format, CultureInfo.InvariantCulture);
        }

        public DateTime DateTime { get => Date; set => Date = value; }

        public DateTime? SelectedDate => string.IsNullOrEmpty(InnerElement.value) ? null : Date;

        public bool IsEnabled { get => !InnerElement.disabled; set => InnerElement.disabled = !value; }

        public DatePicker Disabled(bool value = true) { IsEnabled = !value; return this; }
        public DatePicker OnChange(ComponentEventHandler<DatePicker, Event> handler) { _onChange += handler; return this; }
        public DatePicker SetMin(DateTime min) { InnerElement.min = min.ToString(_format, CultureInfo.InvariantCulture); return this; }
        public DatePicker SetMax(DateTime max) { InnerElement.max = max.ToString(_format, CultureInfo.InvariantCulture); return this; }
    }
}
