namespace Curiosity.Library
{
    using Newtonsoft.Json;

    /// <summary>
    /// A node can basically be emitted in two ways:
    /// Either it's a *new* node, and for that you need to supply type, primary key and
    ///    all required fields.
    /// Or, it's an existing node, in which case you only need to supply UID.
    /// </summary>
    public class NodeAndVector : Node
    {
        [JsonProperty]
        public virtual float[] V { get; set; }

        /// <summary>
        /// Copies T, K and U from the given node, so a UID-only node stays UID-only and a key node
        /// stays keyed. The vector array itself is shared, not copied.
        /// </summary>
        public static NodeAndVector Create(Node node, float[] vector)
        {
            var nodeAndVector = new NodeAndVector();
            nodeAndVector.T = node.T;
            nodeAndVector.K = node.K;
            nodeAndVector.U = node.U;
            nodeAndVector.V = vector;
            return nodeAndVector;
        }
    }
}
