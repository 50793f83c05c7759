using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Tesserae;

namespace Mosaik.Components
{
    /// <summary>
    /// Holds a card's header, body, preview size and extra commands. Its setters return this so
    /// calls can be chained.
    /// </summary>
    public sealed class CardContent
    {
        internal IComponent LastRendered { get; set; }

        /// <summary>A card with only a header; the body is empty.</summary>
        public CardContent(Header header) : this(header, null)
        {
        }

        public CardContent(Header header, IComponent body)
        {
            // Null header or body is replaced by an empty raw component, so renderers never
            // receive null.
            Header = header ?? new Header(Tesserae.UI.Raw());
            Body = body ?? Tesserae.UI.Raw();
            // Both preview sizes default to auto until PreviewHeight or PreviewWidth is called.
            Height = UnitSize.Auto();
            Width = UnitSize.Auto();
        }

        public Header Header { get; set; }

        public IComponent Body { get; set; }

        public CommandDefinition[] ExtraCommands { get; set; }

        public bool MessageStyle { get; private set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether or not to hide the default icon for
        /// this card type (if any). Defaults to <see langword="false"/>.
        /// </summary>
        public bool HideDefaultIcon { get; set; } = false;

        public UnitSize Height { get; private set; }

        public UnitSize Width { get; private set; }

        public CardContent PreviewHeight(UnitSize height)
        {
            Height = height;
            return this;
        }

        public CardContent PreviewWidth(UnitSize width)
        {
            Width = width;
            return this;
        }

        /// <summary>
        /// Append additional commands to appear in the context menu for this card.
        /// </summary>
        public CardContent WithExtraCommands(CommandDefinition[] commands)
        {
            // Assigns the given array; any commands set earlier are not kept.
            ExtraCommands = commands;
            return this;
        }

        /// <summary>
        /// Builds a new NodeCard on each call.
        /// </summary>
        public NodeCard Merge() => new NodeCard(this);

        internal CardContent UseMessageStyle()
        {
            this.MessageStyle = true;
            return this;
        }
    }
}
