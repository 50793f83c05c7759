namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>How the first entry of the list acts: it starts a search, or it is just text.</summary>
        public enum AutocompleteMethod
        {
            JustText,
            Search,
        }
    }
}
