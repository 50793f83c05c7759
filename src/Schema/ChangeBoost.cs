using UID;

namespace Mosaik.Schema
{
    /// <summary>Ranks a picked node higher for the user, and the ones shown above it lower.</summary>
    public class ChangeBoost
    {
        public UID128 IncreaseFor { get; set; }
        public UID128[] DecreaseFor { get; set; }
    }
}
