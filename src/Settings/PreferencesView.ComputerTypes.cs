/*
 * Builds a scrolling list with one row per file kind from FileExtensions.ExtensionsByKind. Each
 * row shows the kind's icon and color, its name, and its extensions joined with commas, each given
 * a leading dot, so a group holding pdf and txt reads ".pdf, .txt".
 */
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Tesserae;

namespace Mosaik.Settings
{
    public partial class PreferencesView
    {
        /// <summary>The kinds of computer files that get indexed, each with its icon and extensions.</summary>
        public static Task<IComponent> CreateOnlyComputerTypesContent()
        {
            var rows = FileExtensions.ExtensionsByKind().Select(kind => (IComponent)UI.HStack().AlignItemsCenter().WS().PB(8).Children(
                UI.Icon(FileExtensions.GetFileIcon(kind.Key), FileExtensions.GetFileIconColor(kind.Key)),
                UI.TextBlock(kind.Key.ToString()).SemiBold().PL(8).W(120),
                UI.TextBlock(string.Join(", ", kind.Select(ext => "." + ext))).Secondary().Wrap()));

            return Task.FromResult<IComponent>(UI.VStack().S().ScrollY().Children(rows.ToArray()));
        }
    }
}
