/*
 * Shows either a component or a text hint in a row that can toggle between an expanded form with a
 * minus button and a collapsed form with a plus button. It starts expanded only when the window is
 * taller than 800 pixels. Expand and Collapse swap which row the outer stack holds; for a
 * component they also re-add the shared content and button to the row being shown. Null content or
 * blank text yields an empty stack with no buttons, so neither method can be reached.
 */
using Tesserae;
using H5;

namespace Mosaik.Components
{
    public class CollapsableTooltip : IComponent
    {
        private readonly Stack _container;
        private readonly Stack _containerVisible;

        private readonly Stack _containerHidden;
        private readonly IComponent _content;
        private readonly IComponent _collapseButton;
        private readonly IComponent _expandButton;
        public CollapsableTooltip(IComponent content)
        {
            if (content != null)
            {
                _content = content;
                _collapseButton = UI.Button("").Compact().NoMinSize().SetIcon(UIcons.Minus, "", TextSize.Small).OnClick(() => Collapse());
                _expandButton = UI.Button("").Compact().NoMinSize().SetIcon(UIcons.PlusSmall, "", TextSize.Small).OnClick(() => Expand());

                _containerVisible = UI.HStack().PB(8).AlignItemsCenter().Children(
                    content,
                    _collapseButton
                );

                _containerHidden = UI.HStack().AlignItemsCenter().Children(
                    content,
                    _expandButton
                );

                // Window height is read once at construction; resizing later does not change the
                // state.
                var expanded = H5.Core.dom.window.innerHeight > 800;
                _container = UI.Stack().Children(
                    UI.If
                    (
                        expanded,
                        _containerVisible,
                        _containerHidden
                    )
                );
                // The content was added to the hidden row last, so when starting expanded, Expand
                // puts it back into the visible row.
                if (expanded) Expand();
            }
            else
            {
                _container = UI.Stack();
            }
        }

        /// <summary>
        /// Each row gets its own TextBlock, so _content stays null and no re-adding is needed on
        /// toggle. The expanded row wraps XSmall text, while the collapsed row shows Tiny text cut
        /// with an ellipsis. The small fixed width with Grow(1) lets the text take the row's
        /// remaining space beside the button.
        /// </summary>
        public CollapsableTooltip(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                _container = UI.Stack();
            }
            else
            {
                _containerVisible = UI.HStack().PB(8).AlignItemsCenter().Children(
                    UI.TextBlock(text).XSmall().Secondary().Wrap().Width(10.px()).Grow(1),
                    UI.Button("").Compact().NoMinSize().SetIcon(UIcons.Minus, "", TextSize.Small).OnClick(() => Collapse())
                );

                _containerHidden = UI.HStack().AlignItemsCenter().Children(
                    UI.TextBlock(text).Tiny().Secondary().Ellipsis().Width(10.px()).Grow(1),
                    UI.Button("").Compact().NoMinSize().SetIcon(UIcons.PlusSmall, "", TextSize.Small).OnClick(() => Expand())
                );

                _container = UI.Stack().Children(
                    UI.If
                    (
                        H5.Core.dom.window.innerHeight > 800,
                        _containerVisible,
                        _containerHidden
                    )
                );
            }
        }

        /// <summary>
        /// For text tooltips _content is null, so only the row swap happens.
        /// </summary>
        private void Expand()
        {
            if (_content != null) _containerVisible.Children(_content, _collapseButton);
            _container.Children(_containerVisible);
        }

        private void Collapse()
        {
            if (_content != null) _containerHidden.Children(_content, _expandButton);
            _container.Children(_containerHidden);
        }

        public H5.Core.dom.HTMLElement Render() => _container.Render();
    }
}
