// Stand-in for the Tesserae UI library: a component whose value can be checked and which can show an error.
namespace Tesserae
{
    public interface ICanValidate : IComponent
    {
        string Error { get; set; }
        bool IsInvalid { get; set; }
    }

    public interface ICanValidate<T> : ICanValidate where T : ICanValidate<T>
    {
        // Calls the handler each time the component's value changes.
        void Attach(ComponentEventHandler<T> handler);
    }
}
