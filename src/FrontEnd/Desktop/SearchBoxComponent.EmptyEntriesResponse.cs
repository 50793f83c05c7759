namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>What the box lists while it is empty; nothing reads it yet.</summary>
        private class EmptyEntriesResponse
        {
        }
    }
}
