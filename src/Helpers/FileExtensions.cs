/*
 * Maps between file name extensions, MIME types and FilesType kinds through one table, and picks
 * an icon class and a colour for each kind. Every lookup scans that table in order. When two rows
 * share a MIME type, as html and htm do, the first row wins when going from MIME type to kind, and
 * both rows are returned when going from MIME type to extensions. Extension lookups first reduce a
 * file name to its lower-case extension with GetExtension. An unknown extension falls through to
 * None, null or a default colour. The supported-attachments dictionary is built from the same
 * table, keeping only rows that have a kind of support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Helpers
{
    /// <summary>File name extensions, MIME types and the file kinds, icons and colours shown for them.</summary>
    public static class FileExtensions
    {
        // extension, MIME type, the kind shown, the kind of support (for attachment filters)
        private static readonly (string ext, string mime, FilesType type, FilesType support)[] Table = new[]
        {
            ("pdf", "application/pdf", FilesType.PDF, FilesType.pdf),
            ("doc", "application/msword", FilesType.Document, FilesType.word),
            ("docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", FilesType.Document, FilesType.word),
            ("odt", "application/vnd.oasis.opendocument.text", FilesType.Document, FilesType.word),
            ("rtf", "application/rtf", FilesType.Document, FilesType.word),
            ("xls", "application/vnd.ms-excel", FilesType.Spreadsheet, FilesType.excel),
            ("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", FilesType.Spreadsheet, FilesType.excel),
            ("ods", "application/vnd.oasis.opendocument.spreadsheet", FilesType.Spreadsheet, FilesType.excel),
            ("csv", "text/csv", FilesType.Spreadsheet, FilesType.excel),
            ("ppt", "application/vnd.ms-powerpoint", FilesType.PowerPoint, FilesType.None),
            ("pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation", FilesType.PowerPoint, FilesType.None),
            ("odp", "application/vnd.oasis.opendocument.presentation", FilesType.PowerPoint, FilesType.None),
            ("vsdx", "application/vnd.ms-visio.drawing", FilesType.Diagram, FilesType.None),
            ("drawio", "application/vnd.jgraph.mxfile", FilesType.Diagram, FilesType.None),
            ("txt", "text/plain", FilesType.Text, FilesType.code),
            ("log", "text/x-log", FilesType.Text, FilesType.code),
            ("md", "text/markdown", FilesType.Markdown, FilesType.code),
            ("json", "application/json", FilesType.Json, FilesType.code),
            ("xml", "application/xml", FilesType.Text, FilesType.code),
            ("cs", "text/x-csharp", FilesType.Text, FilesType.code),
            ("js", "text/javascript", FilesType.Text, FilesType.code),
            ("ts", "text/x-typescript", FilesType.Text, FilesType.code),
            ("py", "text/x-python", FilesType.Text, FilesType.code),
            ("java", "text/x-java", FilesType.Text, FilesType.code),
            ("css", "text/css", FilesType.Text, FilesType.code),
            ("tex", "application/x-tex", FilesType.Text, FilesType.code),
            ("html", "text/html", FilesType.Website, FilesType.None),
            ("htm", "text/html", FilesType.Website, FilesType.None),
            ("eml", "message/rfc822", FilesType.Email, FilesType.None),
            ("msg", "application/vnd.ms-outlook", FilesType.Email, FilesType.None),
            ("ics", "text/calendar", FilesType.Calendar, FilesType.None),
            ("png", "image/png", FilesType.Image, FilesType.image),
            ("jpg", "image/jpeg", FilesType.Image, FilesType.image),
            ("jpeg", "image/jpeg", FilesType.Image, FilesType.image),
            ("gif", "image/gif", FilesType.Image, FilesType.image),
            ("webp", "image/webp", FilesType.Image, FilesType.image),
            ("bmp", "image/bmp", FilesType.Image, FilesType.image),
            ("svg", "image/svg+xml", FilesType.Image, FilesType.image),
            ("mp4", "video/mp4", FilesType.Video, FilesType.None),
            ("webm", "video/webm", FilesType.Video, FilesType.None),
            ("mov", "video/quicktime", FilesType.Video, FilesType.None),
            ("mp3", "audio/mpeg", FilesType.Audio, FilesType.audio),
            ("wav", "audio/wav", FilesType.Audio, FilesType.audio),
            ("m4a", "audio/mp4", FilesType.Audio, FilesType.audio),
            ("ogg", "audio/ogg", FilesType.Audio, FilesType.audio),
            ("zip", "application/zip", FilesType.Zip, FilesType.None),
            ("epub", "application/epub+zip", FilesType.ePub, FilesType.None),
            ("geojson", "application/geo+json", FilesType.Json, FilesType.geostat),
            ("kml", "application/vnd.google-earth.kml+xml", FilesType.Text, FilesType.geostat),
        };

        /// <summary>Extensions that attachments support, with their kind of support and MIME type.</summary>
        public static readonly Dictionary<string, (FilesType fileType, string mimeType)> SupportedExtensionsByType =
            Table.Where(e => e.support != FilesType.None).ToDictionary(e => e.ext, e => (e.support, e.mime));

        public static FilesType MimeTypeToFileType(this string mimeType)
        {
            // Null, empty and blank input all give None.
            if (string.IsNullOrWhiteSpace(mimeType)) return FilesType.None;
            // Parameters after ";" and letter case are dropped: "Text/HTML; charset=utf-8" becomes
            // "text/html", which gives Website.
            var mime = mimeType.Split(';')[0].Trim().ToLowerInvariant();
            foreach (var e in Table) if (e.mime == mime) return e.type;
            // An unlisted type falls back on its top-level part, so "image/tiff" gives Image and
            // "text/x-unknown" gives Text. Any other unlisted type is None.
            if (mime.StartsWith("image/")) return FilesType.Image;
            if (mime.StartsWith("video/")) return FilesType.Video;
            if (mime.StartsWith("audio/")) return FilesType.Audio;
            if (mime.StartsWith("text/")) return FilesType.Text;
            return FilesType.None;
        }

        public static string[] MimeTypeToExtensions(string mimeType)
        {
            // Null gives an empty array. "image/jpeg" gives both "jpg" and "jpeg", and an unknown
            // type gives an empty array.
            var mime = (mimeType ?? "").Split(';')[0].Trim().ToLowerInvariant();
            return Table.Where(e => e.mime == mime).Select(e => e.ext).ToArray();
        }

        /// <summary>The extension of a file name, lower case and without the dot ("report.PDF" gives "pdf"); empty when it has none.</summary>
        public static string GetExtension(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return "";
            // Only the part after the last slash or backslash is searched, so a dot in a folder
            // name does not count: "a.b/readme" gives "". Likewise "archive.tar.gz" gives "gz" and
            // "notes." gives "".
            var name = fileName.Substring(Math.Max(fileName.LastIndexOf('/'), fileName.LastIndexOf('\\')) + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot + 1).ToLowerInvariant();
        }

        /// <summary>Whether the file name has an extension of a known kind of file.</summary>
        public static bool IsSupportedExtension(this string fileName)
        {
            var ext = fileName.GetExtension();
            // Checks against the whole table, not just the rows that attachments support.
            return ext.Length > 0 && Table.Any(e => e.ext == ext);
        }

        /// <summary>The known extensions, grouped by the kind of file they are.</summary>
        public static IEnumerable<IGrouping<FilesType, string>> ExtensionsByKind() => Table.GroupBy(e => e.type, e => e.ext);

        /// <summary>The MIME type from a file name's extension; null when unknown.</summary>
        public static string GetMimeType(this string fileName)
        {
            var ext = fileName.GetExtension();
            // The first row with that extension wins. A name without an extension yields an empty
            // string, which matches no row, so the result is null.
            foreach (var e in Table) if (e.ext == ext) return e.mime;
            return null;
        }

        /// <summary>The kind of file from its name's extension; None when unknown.</summary>
        public static FilesType GetFileType(string fileName)
        {
            var ext = fileName.GetExtension();
            // Uses the same scan as GetMimeType, so a name without an extension, or with an
            // unknown one, gives None.
            foreach (var e in Table) if (e.ext == ext) return e.type;
            return FilesType.None;
        }

        /// <summary>The MIME types of a kind of file; File gives all, Files the mail files (an organization's Emails tab keeps them, its
        /// Files tab leaves them out with the calendar types, as home's Recent Files does), Documents the office, PDF and text kinds.</summary>
        public static string[] FileTypeToContentType(FilesType type)
        {
            // Chosen once per kind below, then applied to every table row.
            Func<FilesType, bool> match;
            switch (type)
            {
                // File matches every row.
                case FilesType.File: match = t => true; break;
                // Files matches only the mail rows, eml and msg.
                case FilesType.Files: match = t => t == FilesType.Email; break;
                // Documents gathers the office, PDF, text, markdown and ePub rows, including csv,
                // the code files and kml, which the table files under those kinds.
                case FilesType.Documents: match = t => t is FilesType.Document or FilesType.PDF or FilesType.PowerPoint or FilesType.Spreadsheet or FilesType.Text or FilesType.Markdown or FilesType.ePub; break;
                case FilesType.Presentations: match = t => t == FilesType.PowerPoint; break;
                // Any other kind matches only its own rows, so a kind with no row gives an empty
                // array.
                default: match = t => t == type; break;
            }
            // The order follows the table, and Distinct drops repeats such as image/jpeg from the
            // jpg and jpeg rows.
            return Table.Where(e => match(e.type)).Select(e => e.mime).Distinct().ToArray();
        }

        /// <summary>
        /// Returns icon-font class names. Markdown and Json share the code icon, and Text shares
        /// the generic icon with unknown kinds.
        /// </summary>
        public static string GetFileIcon(FilesType type)
        {
            switch (type)
            {
                case FilesType.PDF: return "fi fi-rr-file-pdf";
                case FilesType.Document: return "fi fi-rr-file-word";
                case FilesType.Spreadsheet: return "fi fi-rr-file-excel";
                case FilesType.PowerPoint: return "fi fi-rr-file-powerpoint";
                case FilesType.Diagram: return "fi fi-rr-diagram-project";
                case FilesType.Text: return "fi fi-rr-file";
                case FilesType.Markdown:
                case FilesType.Json: return "fi fi-rr-file-code";
                case FilesType.Website: return "fi fi-rr-globe";
                case FilesType.Email: return "fi fi-rr-envelope";
                case FilesType.Calendar: return "fi fi-rr-calendar";
                case FilesType.Image: return "fi fi-rr-file-image";
                case FilesType.Video: return "fi fi-rr-file-video";
                case FilesType.Audio: return "fi fi-rr-file-audio";
                case FilesType.Zip: return "fi fi-rr-file-zipper";
                case FilesType.ePub: return "fi fi-rr-book";
                default: return "fi fi-rr-file";
            }
        }

        /// <summary>
        /// An unknown extension gets the generic file icon.
        /// </summary>
        public static string GetFileIcon(this string fileName) => GetFileIcon(GetFileType(fileName));

        public static string GetFileIconColor(FilesType type)
        {
            // Text has no case here, so it takes the same grey as unknown kinds.
            switch (type)
            {
                case FilesType.PDF: return "#d93025";
                case FilesType.Document: return "#2b579a";
                case FilesType.Spreadsheet: return "#217346";
                case FilesType.PowerPoint: return "#d24726";
                case FilesType.Diagram: return "#3955a3";
                case FilesType.Markdown:
                case FilesType.Json: return "#6a737d";
                case FilesType.Website: return "#1a73e8";
                case FilesType.Email: return "#0078d4";
                case FilesType.Calendar: return "#e37400";
                case FilesType.Image: return "#8e44ad";
                case FilesType.Video: return "#c0392b";
                case FilesType.Audio: return "#16a085";
                case FilesType.Zip: return "#7f6a00";
                case FilesType.ePub: return "#5d4037";
                default: return "#5f6368";
            }
        }

        /// <summary>The colour for a file name; the given default when the extension is unknown.</summary>
        public static string GetFileIconColor(this string fileName, string defaultColor = null)
        {
            var type = GetFileType(fileName);
            // The default applies only to unknown extensions, so a known Text file still gets the
            // shared grey.
            return type == FilesType.None && defaultColor != null ? defaultColor : GetFileIconColor(type);
        }
    }
}
