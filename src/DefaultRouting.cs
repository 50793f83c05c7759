namespace Mosaik
{
    public static partial class App
    {
        public static partial class DefaultRouting
        {
        }
    }
}
