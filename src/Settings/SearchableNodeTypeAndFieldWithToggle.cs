/*
 * Renders one row of a searchable selection list: an icon, a display name and an optional field
 * name beside a toggle, and exposes the toggle state and a search match.
 */
using Mosaik.Helpers.JS;
using Tesserae;
using static Tesserae.IContainerExtensions;
using static Tesserae.IComponentExtensions;
using static Tesserae.UI;

namespace Mosaik.Settings;

internal class SearchableNodeTypeAndFieldWithToggle : ISearchableItem
{
    public string NodeType { get; }
    public string FieldName { get; }
    /// <summary>
    /// Reads the toggle live, so callers get the state at the moment they ask.
    /// </summary>
    public bool IsSelected => Toggle.IsChecked;

    private readonly IComponent _container;
    public readonly Toggle Toggle;

    public SearchableNodeTypeAndFieldWithToggle(string nodeType, string fieldName, string onText, string offText, bool initialValue = false)
    {
        NodeType = nodeType;
        FieldName = fieldName;

        var nodeStyle = NodeRenderer.GetStyle(NodeType);
        Toggle = Tesserae.UI.Toggle( onText, offText ).Checked( initialValue );
        
        _container = HStack().PL(8).WS().AlignItemsCenter().Children(
            HStack().MinWidth(50.percent()).AlignItemsCenter().Children(
                Icon(nodeStyle.Icon.AppendStyle(), nodeStyle.Color).PR(8),
                TextBlock(nodeStyle.DisplayName).Title( nodeStyle.NodeType ).PR(8),
                If(fieldName != null, TextBlock(FieldName), Raw())
            ),
            Toggle
        );
    }

    public bool IsMatch(string searchTerm)
    {
        var lower = searchTerm.ToLower();

        // Matching is case-insensitive substring search over the type, the field and the display
        // name. `&&` binds first, so a null `FieldName` is skipped. For example, "acc" matches
        // type "UserAccount".
        return (NodeType.ToLower().Contains(lower) || FieldName != null && FieldName.ToLower().Contains(lower)) 
               || NodeRenderer.GetDisplayName(NodeType).ToLower().Contains(lower);
    }

    public IComponent Render() => _container;
}
