namespace Mosaik.Schema
{
    /// <summary>A status answer: a code such as "updated".</summary>
    public class GeneralKeyValue
    {
        public string Code { get; set; }
    }
}
