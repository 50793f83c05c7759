namespace Mosaik.Schema
{
    public interface IReadOnlyEntityInfo
    {
    }
}
