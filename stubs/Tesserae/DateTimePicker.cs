// Stand-in for the Tesserae UI library: a date and time input.
using System;

namespace Tesserae
{
    public class DateTimePicker : DatePicker
    {
        public DateTimePicker(DateTime? dateTime = null) : base("datetime-local", "yyyy-MM-ddTHH:mm", dateTime) { }
    }
}
