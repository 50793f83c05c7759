// Stand-in for the Tesserae UI library: the component helpers called through their class name (IComponentExtensions.Margin(...)).
namespace Tesserae
{
    public static class IComponentExtensions
    {
        public static T Show<T>(T component) where T : IComponent => component.Show();
        public static T PR<T>(T component, double px) where T : IComponent => component.PR(px);
        public static T Margin<T>(T component, UnitSize margin) where T : IComponent => component.Margin(margin);
    }
}
