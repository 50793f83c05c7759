/*
 * Serialized by member name through StringEnumConverter, so every name here must exactly match the
 * spelling the other side sends.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The authorization state of a data connector.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AuthState
    {
        Unknown,
        Ok,
        Connected,
        HasAuth,
        NoAuthRequired,
        NeedsAuth,
        NeedsInit,
        NeedsAuthAndInit,
        Expired,
        Expirred,
        Broken,
        Locked,
        Disabled,
        Disconnecting,
        Disconnected,
        TaskRemoved
    }
}
