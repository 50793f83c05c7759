namespace Mosaik.Schema
{
    /// <summary>What the e-mail composer was opened for (the "action" parameter of its route).</summary>
    public enum EmailAction
    {
        Compose,
        Reply,
        ReplyAll,
        Forward
    }
}
