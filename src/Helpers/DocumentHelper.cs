using System;
using System.Threading.Tasks;
using Mosaik.Schema;
using Document = Mosaik.Schema.Document;
using UID;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    /// <summary>Fetches the document (text) held in one field of a node (GET nodes/{uid}/document/{field}) and renders it.</summary>
    public static class DocumentHelper
    {
        public static Task<Document> GetDocumentForFieldAsync(UID128 uid, string field)
            => REQ.New("nodes", uid, "document", field).GetAsync<Document>();

        public static async Task<HTMLElement> ForFieldSimpleAsync(UID128 uid, string field, Action<EntityClickEvent> onClick = null, Func<string, bool> isEntityHidden = null)
            => Documents.FastRender(await GetDocumentForFieldAsync(uid, field), onClick, limit: 250, isEntityHidden: isEntityHidden);

        public static async Task<HTMLElement> ForFieldFullAsync(UID128 uid, string field, Action<EntityClickEvent> onClick = null, Func<string, bool> isEntityHidden = null)
            => Documents.Render(await GetDocumentForFieldAsync(uid, field), onClick, isEntityHidden);

        /// <summary>An e-mail body as one line of flowing text (the list preview clips it to three lines).</summary>
        public static HTMLElement FastEmailRender(Document doc)
        {
            var span = (HTMLElement)document.createElement("span");
            span.textContent = Documents.Shorten(Documents.Normalize(doc?.Value), 400);
            return span;
        }
    }
}
