// Stand-in for the Tesserae UI library: SidebarButton.Refresh draws the button's commands again.
namespace Tesserae
{
    public partial class SidebarButton
    {
        public void Refresh()
        {
            _commands.innerHTML = "";
            foreach (var c in _items) if (c != null) _commands.appendChild(c.Render());
        }
    }
}
