/*
 * Plain object literal for one graph edge from node From to node To, with name and color.
 */
using H5;
using MessagePack;
using Newtonsoft.Json;
using UID;

namespace Mosaik
{
    [ObjectLiteral]
    public class GraphEdge
    {
        public UID128 ID;
        public UID128 From;
        public UID128 To;
        public string Name;
        public string Color;
    }
}
