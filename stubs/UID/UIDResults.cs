// Stand-in for the UID library: a list of ids as a query answers it.
namespace UID
{
    public sealed class UIDResults
    {
        public UID128[] UIDs { get; set; } = new UID128[0];
    }
}
