using static H5.Core.dom;

namespace Mosaik.Helpers
{
    /// <summary>A click on an entity marked in a rendered document: which text and which entity type.</summary>
    public sealed class EntityClickEvent
    {
        public EntityClickEvent(string entityType, string value, MouseEvent mouseEvent)
        {
            EntityType = entityType;
            Value = value;
            MouseEvent = mouseEvent;
        }

        public string EntityType { get; }
        public string Value { get; }
        public MouseEvent MouseEvent { get; }
    }
}
