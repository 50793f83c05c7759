// Stand-in for the Tesserae UI library: a row of sidebar commands.
using static H5.Core.dom;

namespace Tesserae
{
    public class SidebarCommands : ISidebarItem
    {
        private readonly HTMLElement _container;
        public SidebarCommand[] Commands { get; }

        public SidebarCommands(string identifier, params SidebarCommand[] commands)
        {
            Identifier = identifier ?? "";
            Commands = commands ?? new SidebarCommand[0];
            _container = TssDom.Div("tss-sidebar-commands");
            foreach (var c in Commands) if (c != null) _container.appendChild(c.Render());
        }

        public string Identifier { get; }
        public bool IsSelected { get; set; }
        public HTMLElement Render() => _container;
        public SidebarCommands AlignEnd() { _container.style.justifyContent = "flex-end"; return this; }
        public SidebarCommands AlignStart() { _container.style.justifyContent = "flex-start"; return this; }
    }
}
