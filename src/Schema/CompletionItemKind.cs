/*
 * Kinds of completion item with explicit values 0 through 25, so each member's integer stays fixed
 * whatever the declaration order; code that stores or exchanges them as numbers depends on these
 * exact values.
 */
namespace Mosaik.Schema
{
    public enum CompletionItemKind
    {
        Method = 0,
        Function = 1,
        Constructor = 2,
        Field = 3,
        Variable = 4,
        Class = 5,
        Struct = 6,
        Interface = 7,
        Module = 8,
        Property = 9,
        Event = 10,
        Operator = 11,
        Unit = 12,
        Value = 13,
        Constant = 14,
        Enum = 15,
        EnumMember = 16,
        Keyword = 17,
        Text = 18,
        Color = 19,
        File = 20,
        Reference = 21,
        Customcolor = 22,
        Folder = 23,
        TypeParameter = 24,
        Snippet = 25
    }
}
