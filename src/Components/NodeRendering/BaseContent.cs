/*
 * A MessagePack-serializable renderer item that stacks its child items vertically, so a definition
 * can have a single root-level item. Render passes the same node, location and customise callback
 * to each child, sizes the stack by location, and then reports itself to the callback. Because the
 * children render first, the callback sees the children before their container.
 * DefaultWrapperOptionsForItems offers three ways to wrap any item: in a stack, in a split view,
 * or as the only tab of a tab set.
 */
using MessagePack;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;

namespace Mosaik.Components.NodeRendering
{
    [MessagePackObject]
    public sealed class BaseContent : INodeRendererItem, ICompactViewItem
    {
        private INodeRendererItem[] content;

        public BaseContent() : this(null) { }

        [SerializationConstructor]
        public BaseContent(INodeRendererItem[] content)
        {
            Content = content;
        }

        // this should not be exposed in the UI and exists only so that you can have a root level item
        [Key(0)]
        public INodeRendererItem[] Content
        {
            get => content;
            set => content = value;
        }

        [IgnoreMember]
        public string Name => "Stack";

        /// <summary>
        /// The clone is deep, because each child is cloned too, and a null Content becomes an empty
        /// array rather than null.
        /// </summary>
        public INodeRendererItem Clone() { return new BaseContent(Content?.Select(c => c.Clone())?.ToArray() ?? Array.Empty<INodeRendererItem>()); }

        public IComponent Render(
            Node node,
            RenderingLocationOption renderingOn,
            Action<INodeRendererItem, IComponent> onCustomise)
        {
            var container = Tesserae.UI.Stack()
                .Children((Content ?? Array.Empty<INodeRendererItem>()).Select(c => c.Render(node, renderingOn, onCustomise)));

            // In the node viewer the stack stretches both ways and scrolls; everywhere else it
            // only stretches its width.
            if (renderingOn == RenderingLocationOption.NodeViewer)
                container.S().Scroll();
            else
                container.WS();

            onCustomise?.Invoke(this, container);

            return container;
        }

        public IEnumerable<(Type childType, Func<INodeRendererItem> createNew)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);

        public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => true;
    }

    static class DefaultWrapperOptionsForItems
    {
        public static IEnumerable<(Type childType, Func<INodeRendererItem> createNew)> Get(INodeRendererItem content)
        {
            // Each factory captures the same item instance, so the new wrapper holds that item
            // itself, not a copy.
            yield return (typeof(BaseContent), () => new BaseContent() { Content = new[] { content } });
            yield return (typeof(SplitViewContent), () => new SplitViewContent(content, null));
            yield return (typeof(TabsContent), () => new TabsContent() { Tabs = new[] { new TabContent() { Content = content } } });
        }
    }
}
