namespace Mosaik.Schema
{
    /// <summary>Asks the AI assistant to write an email: the text so far, subject, recipients and the writing style.</summary>
    public class ChatAIDraftEmailRequest
    {
        public string Text { get; set; }
        public string Subject { get; set; }
        public string[] To { get; set; }
        public string[] Cc { get; set; }
        public string Style { get; set; }
    }
}
