/*
 * Holds a node returned with its content: C maps emitted field names to raw values and E lists
 * outgoing edges. GetField reads one field by name and converts it to the caller's type. DateTime
 * and DateTimeOffset are handled by hand, and every other type goes through Convert.ChangeType.
 * Failures throw exceptions that name the field, and no default value is ever returned.
 */
namespace Curiosity.Library
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Newtonsoft.Json;

    public sealed class EmittedNode : Node
    {
        /// <summary>
        /// Field values keyed by name; null when the node was emitted without a field list, which
        /// GetField reports apart from a missing key.
        /// </summary>
        [JsonProperty]
        internal Dictionary<string, object> C { get; set; }
        [JsonProperty]
        internal Edge[] E { get; set; }
        /// <summary>
        /// The date types are checked before the general conversion because Convert.ChangeType
        /// cannot turn a DateTime into a DateTimeOffset.
        /// </summary>
        public T GetField<T>(string field)
        {
            if (this.C != null)
            {
                if (this.C.TryGetValue(field, out var value))
                {
                    try
                    {
                        if (typeof(T) == typeof(DateTimeOffset))
                        {
                            if (value is DateTime valAsDateTime)
                            {
                                // new DateTimeOffset(DateTime) takes its offset from the value's
                                // Kind: Utc gives offset zero, and Local or Unspecified give the
                                // local offset.
                                return (T)(object)new DateTimeOffset(valAsDateTime);
                            }
                            else if (value is string valAsString)
                            {
                                // AssumeUniversal makes a string with no offset or zone read as
                                // UTC instead of local time.
                                if (DateTimeOffset.TryParse(valAsString, null, DateTimeStyles.AssumeUniversal, out var parsed))
                                {
                                    return (T)(object)parsed;
                                }
                                else
                                {
                                    throw new InvalidCastException($"Failed to parse value for field {field} of type {typeof(T)} : {value} {value.GetType()}, unknown datetime format");
                                }
                            }
                            else
                            {
                                throw new InvalidCastException($"Failed to parse value for field {field} of type {typeof(T)} : {value} {value.GetType()}, the value is no string");
                            }
                        }
                        else if (typeof(T) == typeof(DateTime))
                        {
                            if (value is DateTime valAsDateTime)
                            {
                                return (T)(object)valAsDateTime;
                            }
                            else if (value is string valAsString)
                            {
                                if (DateTime.TryParse(valAsString, null, DateTimeStyles.AssumeUniversal, out var parsed))
                                {
                                    return (T)(object)parsed;
                                }
                                else
                                {
                                    throw new InvalidCastException($"Failed to parse value for field {field} of type {typeof(T)} : {value} {value.GetType()}, unknown datetime format");
                                }
                            }
                            else
                            {
                                throw new InvalidCastException($"Failed to parse value for field {field} of type {typeof(T)} : {value} {value.GetType()}, the value is no string");
                            }
                        }
                        // Invariant culture means the string "1.5" becomes the double 1.5 on any
                        // machine locale. A FormatException or OverflowException from this call is
                        // not caught below and passes out unwrapped.
                        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    }
                    catch (InvalidCastException e)
                    {
                        throw new InvalidCastException($"Failed to parse value for field {field} of type {typeof(T)} : {value} {value.GetType()}", e);
                    }
                }
                throw new Exception($"Field '{field}' not found in the node content - either you forgot to emit it, or the name is incorrect.");
            }
            throw new Exception("This node was emitted without content. You should pass an array of fields to emit to the call to Emit to be able to read a node content.");
        }
        /// <summary>
        /// Returns E as it is, so it is null when E was never set.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<Edge> Edges => this.E;
    }
}
