using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// An email being written (or one being replied to or forwarded): the sending account
    /// (TaskUID), addresses, subject, bodies, attachments (file node UIDs or local paths) and what
    /// it answers.
    /// </summary>
    public class DraftEmail
    {
        public UID128 DraftMessageUID { get; set; }
        public UID128 TaskUID { get; set; }
        public EmailAction Action { get; set; }
        public UID128 SourceEmail { get; set; }
        public UID128? CalendarEvent { get; set; }
        public string[] From { get; set; }
        public string[] TO { get; set; }
        public string[] CC { get; set; }
        public string[] BCC { get; set; }
        /// <summary>The contact nodes picked as recipients (To, CC, BCC), when the draft was saved from the composer.</summary>
        public UID128[] ToUIDs { get; set; }
        public UID128[] CcUIDs { get; set; }
        public UID128[] BccUIDs { get; set; }
        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        public string TextBody { get; set; }
        public string[] Attachments { get; set; }
        public DateTimeOffset? Sent { get; set; }
    }
}
