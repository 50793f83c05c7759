/*
 * Describes a settings page by path, names, description and icon, and builds its view
 * asynchronously from a path and the list of visible pages; a separator is a page that can also
 * render directly as a component.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Settings
{
    public interface ISettingsPage
    {
        string Path { get; }
        string Name { get; }
        string Title { get; }
        string Description { get; }
        UIcons Icon { get; }

        Task<IComponent> CreateView(string path, List<ISettingsPage> visibleSettings);
    }

    public interface ISettingsSeparator : ISettingsPage
    {
        IComponent AsComponent();
    }
}
