namespace Mosaik
{
    public static class Program
    {
        // Does what the host page did: starts the app and returns; the page keeps the runtime alive.
        public static void Main()
        {
            App.Initialize(settings => { }, () => { });
        }
    }
}
