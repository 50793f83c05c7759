using System;

namespace Mosaik.Schema
{
    public static class INodeStyleExtensions
    {
        /// <summary>The fields a node's label is taken from, in order: LabelField "FullName|UserName|Email" gives the three names.</summary>
        public static string[] GetLabelFields(this INodeStyle style)
            => (style?.LabelField ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
