namespace Mosaik.Schema
{
    /// <summary>Feedback a user sends: a title, the text and whether it is praise or a complaint.</summary>
    public class SuggestionData
    {
        public bool Positive { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
