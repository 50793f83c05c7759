/*
 * Maps app-level names onto UIcons members, and some are plain aliases, such as Check to Check and
 * Plus to Plus. Because these are const, each value is copied into the calling code at compile
 * time, so a change here reaches only callers that are rebuilt.
 */
using Tesserae;

namespace Mosaik.Schema
{
    /// <summary>Named icons the app uses for recurring actions and states, as interface icons.</summary>
    public static class Icons
    {
        public const UIcons Left = UIcons.AngleLeft;
        public const UIcons EnvelopeLight = UIcons.Envelope;
        public const UIcons AttendanceIcon = UIcons.UserTime;
        public const UIcons chat_left_quote_fill = UIcons.Quote;
        public const UIcons Error = UIcons.TriangleWarning;
        public const UIcons Key = UIcons.Unlock;
        public const UIcons CloudDownload = UIcons.Download;
        public const UIcons Check = UIcons.Check;
        public const UIcons Close = UIcons.Cross;
        public const UIcons Plus = UIcons.Plus;
        public const UIcons Stop = UIcons.Playback_Stop;
        public const UIcons Pencil = UIcons.Pencil;
    }
}
