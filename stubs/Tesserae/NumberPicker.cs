// Stand-in for the Tesserae UI library: a number input.
using System.Globalization;
using static H5.Core.dom;

namespace Tesserae
{
    public class NumberPicker : TextInputBase<NumberPicker, HTMLInputElement>
    {
        public NumberPicker(int value = 0) : base((HTMLInputElement)document.createElement("input"), "tss-textbox-container")
        {
            InnerElement.type = "number";
            InnerElement.className = "tss-textbox";
            Value = value;
        }

        protected override string RawValue { get => InnerElement.value; set => InnerElement.value = value; }

        public int Value
        {
            get => int.TryParse(InnerElement.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
            set => InnerElement.value = value.ToString(CultureInfo.InvariantCulture);
        }

        public NumberPicker SetMin(int min) { InnerElement.min = min.ToString(CultureInfo.InvariantCulture); return this; }
        public NumberPicker SetMax(int max) { InnerElement.max = max.ToString(CultureInfo.InvariantCulture); return this; }
        public NumberPicker SetStep(int step) { InnerElement.step = step.ToString(CultureInfo.InvariantCulture); return this; }
    }
}
