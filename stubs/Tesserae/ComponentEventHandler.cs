// Stand-in for the Tesserae UI library: event handler delegates of components.
namespace Tesserae
{
    public delegate void ComponentEventHandler<TEventArgs>(TEventArgs e);
    public delegate void ComponentEventHandler<TSender, TEventArgs>(TSender sender, TEventArgs e);
}
