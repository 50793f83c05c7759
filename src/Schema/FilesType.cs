/*
 * File kinds that JSON carries under their exact member names, so names that differ only in case,
 * such as PDF and pdf or Image and image, are separate members with separate numbers. Audio is
 * first, so default(FilesType) is Audio, not None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik
{
    /// <summary>The kind of file content, derived from its MIME type.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FilesType
    {
        Audio,
        Calendar,
        Card,
        Diagram,
        Document,
        Documents,
        Email,
        File,
        Files,
        GIF,
        Image,
        JPEG,
        Json,
        LaTex,
        Log,
        MPEG,
        Markdown,
        None,
        PDF,
        PNG,
        PowerPoint,
        Presentations,
        Receipts,
        Sheet,
        Spreadsheet,
        Text,
        Video,
        WEBP,
        Website,
        WordDocument,
        Zip,
        audio,
        code,
        ePub,
        excel,
        geostat,
        image,
        pdf,
        word,
    }
}
