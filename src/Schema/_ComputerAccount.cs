namespace Mosaik.Schema
{
    /// <summary>The computer account (files of this computer): the source name its nodes carry.</summary>
    public class _ComputerAccount
    {
        public const string SourceStatic = "Computer";
    }
}
