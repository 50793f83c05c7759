/*
 * A settable Name and Icon pair behind IReadOnlyEntityInfo.
 */
namespace Mosaik.Schema
{
    public class EntityInfo : IReadOnlyEntityInfo
    {
        public string Name { get; set; }
        public string Icon { get; set; }
    }
}
