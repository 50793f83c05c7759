using System.Collections.Generic;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A person as the contact lists show them.</summary>
    public class ContactData
    {
        public UID128 UID { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string CanonicalName { get; set; }
        public string DisplayName { get; set; }
        public Dictionary<string, string> Metadata { get; set; }
        /// <summary>The systems the contact was found in.</summary>
        public string[] Sources { get; set; }

        /// <summary>The contact as a _Contact node, for code that labels nodes.</summary>
        public Node AsLabelNode()
        {
            var node = new Node { UID = UID, Type = "_Contact" };
            node["Email"] = Email;
            node["FirstName"] = FirstName;
            node["LastName"] = LastName;
            node["FullName"] = FullName;
            node["CanonicalName"] = CanonicalName;
            node["DisplayName"] = DisplayName;
            return node;
        }
    }
}
