namespace Curiosity.Library
{
    using Newtonsoft.Json;

    /// <summary>
    /// A node can basically be emitted in two ways:
    /// Either it's a *new* node, and for that you need to supply type, primary key and
    ///    all required fields.
    /// Or, it's an existing node, in which case you only need to supply UID.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Not marked with JsonProperty, so it is never part of the serialized record; only U, K
        /// and T travel.
        /// </summary>
        internal UID.UID128 uid;
        [JsonProperty]
        public virtual string U { get; set; }
        [JsonProperty]
        public virtual string K { get; set; }
        [JsonProperty]
        public virtual string T { get; set; }
        /// <summary>
        /// References an existing node by UID; K is cleared so the record carries no key that could
        /// conflict with the UID.
        /// </summary>
        public static Node UID(string uid, string nodeType = null)
        {
            var n = new Node();
            n.T = nodeType;
            n.K = null;
            n.U = uid;
            return n;
        }
        /// <summary>
        /// References a node by type and key; U is cleared so the record is resolved by type and
        /// key alone.
        /// </summary>
        public static Node Key(string nodeType, string key)
        {
            var n = new Node();
            n.T = nodeType;
            n.K = key;
            n.U = null;
            return n;
        }
    }
}
