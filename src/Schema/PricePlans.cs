namespace Mosaik.Schema
{
    /// <summary>The prices of one kind of plan: list and offer prices, monthly and yearly.</summary>
    public class PricePlans
    {
        public PriceInformation Monthly { get; set; }
        public PriceInformation MonthlyOffer { get; set; }
        public PriceInformation Yearly { get; set; }
        public PriceInformation YearlyOffer { get; set; }
        public bool IsOfferAvailable { get; set; }
        public bool IsStudent { get; set; }
        /// <summary>The plan is not offered to this user.</summary>
        public bool IsHidden { get; set; }
    }
}
