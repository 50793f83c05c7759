/*
 * Shapes the JSON of a node's comment feed: an array of comments, each with its author details
 * nested inside.
 */
using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>The comments of a node, newest first.</summary>
    public class CommentsFeed
    {
        /// <summary>
        /// Starts as an empty array, so a feed built here, or read from JSON without Comments,
        /// enumerates as empty rather than null.
        /// </summary>
        public CommentDetails[] Comments { get; set; } = new CommentDetails[0];

        public class CommentDetails
        {
            /// <summary>
            /// The parameterless constructors let JSON deserialization create these objects and
            /// then fill them property by property.
            /// </summary>
            public CommentDetails() { }

            public CommentDetails(UID128 uid, AuthorDetails author, DateTime timestamp, string textContent, bool canDelete)
            {
                UID = uid;
                Author = author;
                Timestamp = timestamp;
                TextContent = textContent;
                CanDelete = canDelete;
            }

            public UID128 UID { get; set; }
            public AuthorDetails Author { get; set; }
            public DateTime Timestamp { get; set; }
            /// <summary>Plain text, or a JsonComment as JSON.</summary>
            public string TextContent { get; set; }
            public bool CanDelete { get; set; }

            public class AuthorDetails
            {
                public AuthorDetails() { }

                public AuthorDetails(UID128 uid, string fullNameIfKnown)
                {
                    UID = uid;
                    FullNameIfKnown = fullNameIfKnown;
                }

                public UID128 UID { get; set; }
                public string FullNameIfKnown { get; set; }
            }
        }
    }
}
