namespace Mosaik.Schema
{
    /// <summary>One result of a search: the node, its score and the highlighted excerpts.</summary>
    public class SearchHit
    {
        public Node Node { get; set; }
        public float Score { get; set; }
        public bool Pinned { get; set; }
        public TextAndUID[] Highlights { get; set; }
        /// <summary>Set on the client when the server found this node by vector search.</summary>
        public bool FromVectorSearch { get; set; }
        /// <summary>Sent with calendar event hits.</summary>
        public Tesserae.ReadOnlyArray<CalendarEventAttendee> Attendees { get; set; }
        /// <summary>Sent with organization hits.</summary>
        public OrganizationData OrganizationData { get; set; }
    }
}
