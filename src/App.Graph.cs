using Mosaik.Helpers;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>The nodes the page lists, with the rows that show them.</summary>
        public static LocalGraph Graph { get; } = new LocalGraph();
    }
}
