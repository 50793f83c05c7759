/*
 * Stacks a content component, grown to fill the space, above a CollapsableTooltip showing the
 * given text, placed 16px below it.
 */
using Mosaik.FrontEnd;
using H5;
using static H5.Core.dom;
using static TNT.T;
using Mosaik.Schema;
using Tesserae;
using System;
using Boolean = System.Boolean;


namespace Mosaik.Components
{
    public class ContentWithTooltip : IComponent
    {
        private readonly IComponent _stack;

        /// <summary>
        /// A collapseable content
        /// </summary>
        public ContentWithTooltip(IComponent content, string tooltip)
        {
            // Grow lets the content take the remaining height, starting from a 10px base.
            this._stack = UI.Stack()
                .S<Stack>()
                .Children( 
                        content.Grow().Height(10.px()),
                        
                        new CollapsableTooltip(tooltip)
                            .MarginTop(16.px()));
        }

        public HTMLElement Render() => this._stack.Render();
    }
}
