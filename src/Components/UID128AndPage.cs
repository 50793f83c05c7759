/*
 * Holds a UID128 and a page number together; IsNull checks only the UID, through UID128.IsNull.
 */
using Tesserae;
using Mosaik.Schema;
using UID;

namespace Mosaik.Components
{
    public class UID128AndPage
    {
        public UID128AndPage(UID128 uid, int page)
        {
            UID = uid;
            Page = page;
        }

        public UID128 UID { get; }
        public int Page { get; }

        public bool IsNull() => UID128.IsNull(UID);
    }
}
