using System.Collections.Generic;
using UID;

namespace Mosaik.Schema
{
    /// <summary>An organization as the contact lists show it, with its best-known members.</summary>
    public class OrganizationData
    {
        public UID128 UID { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Source { get; set; }
        public string[] Sources { get; set; }
        public Dictionary<string, string> Metadata { get; set; }
        public UID128[] TopMembers { get; set; } = new UID128[0];
        public int MembersCount { get; set; }
    }
}
