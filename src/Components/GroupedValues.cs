/*
 * Pairs a list of values with an optional header so dropdown options can be shown in groups. The
 * static GroupedValues.For lets the item type be inferred from its arguments.
 */
using System;
using Tesserae;

namespace Mosaik.Components
{
    public static class GroupedValues
    {
        public static GroupedValues<TItem> For<TItem>(string optionalHeader, ReadOnlyArray<TItem> values) => new GroupedValues<TItem>(optionalHeader, values);
    }

    public sealed class GroupedValues<TItem>
    {
        readonly string _optionalHeader;
        readonly ReadOnlyArray<TItem> _groupValues;

        public GroupedValues(string optionalHeader, ReadOnlyArray<TItem> values)
        {
            // Blank headers become null and other headers are trimmed, so " Nodes " is stored as
            // "Nodes". A null values array throws instead.
            _optionalHeader = string.IsNullOrWhiteSpace(optionalHeader) ? null : optionalHeader.Trim();
            _groupValues = values ?? throw new ArgumentNullException(nameof(values));
        }

        public string OptionalHeader => _optionalHeader;
        public ReadOnlyArray<TItem> Values => _groupValues;
    }
}
