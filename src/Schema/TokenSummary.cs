using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>An API token as listed to its owner: what it is for, who made it and until when it is valid.</summary>
    public class TokenSummary
    {
        public UID128 UID { get; set; }
        public string Purpose { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ValidUntilUtc { get; set; }
    }
}
