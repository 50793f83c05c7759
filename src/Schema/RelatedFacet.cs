using UID;

namespace Mosaik.Schema
{
    /// <summary>Keeps results related to the node UID (or, inverted, those not related to it).</summary>
    public class RelatedFacet
    {
        public UID128 UID { get; set; }
        public bool InvertedBehaviour { get; set; }
        public bool ApplyBefore { get; set; }
    }
}
