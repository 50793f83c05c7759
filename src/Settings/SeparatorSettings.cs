using System.Threading.Tasks;

using Tesserae;

namespace Mosaik.Settings
{
    ///<summary>
    /// A settings page that acts as a horizontal separator.
    ///</summary>
    ///<param name="name">The name of the separator. List can have multiple.</param>
    public class SeparatorSettings(string name = "") : ISettingsSeparator
    {
        ///<inheritdoc />
        public string Path => throw new System.NotImplementedException();

        ///<inheritdoc />
        public string Name { get; set; } = name;

        ///<inheritdoc />
        public string Title => Name;

        ///<inheritdoc />
        public string Description => throw new System.NotImplementedException();

        ///<inheritdoc />
        public UIcons Icon => throw new System.NotImplementedException();

        ///<inheritdoc />
        public string Color => throw new System.NotImplementedException();

        ///<inheritdoc />
        public Task<IComponent> CreateView(string path, System.Collections.Generic.List<ISettingsPage> visibleSettings)
        {
            throw new System.NotImplementedException();
        }

        ///<inheritdoc />
        public IComponent AsComponent()
        {
            // Name has a public setter and may be null, so an empty string is passed instead; this
            // is the only member here that returns a view, drawing the entry as a divider labelled
            // by Name.
            return UI.HorizontalSeparator(Name ?? "");
        }
    }
}
