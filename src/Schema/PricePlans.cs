namespace Mosaik.Schema
{
    public class PricePlans
    {
    }
}
