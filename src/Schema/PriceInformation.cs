namespace Mosaik.Schema
{
    /// <summary>A price in a currency (e.g. "EUR").</summary>
    public class PriceInformation
    {
        public float Price { get; set; }
        public string Currency { get; set; }
    }
}
