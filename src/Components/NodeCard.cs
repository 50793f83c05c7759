/*
 * Wraps a card definition's header and body in one renderable element, side by side for
 * message-style cards and stacked otherwise. PromoteToHubStack can later replace that element with
 * a hub-stack layout that has command buttons and registers a modal active hit while mounted.
 * Render returns whichever element was built last.
 */
using System;
using System.Linq;
using static H5.Core.es5;
using static H5.Core.dom;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using Icon = Tesserae.Icon;
using TNT;
using static System.String;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public class NodeCard : Tesserae.IComponent
    {
        private HTMLElement _container;
        private CommandDefinition[] _extraCommands;

        private readonly Tesserae.IComponent _title;
        private readonly Tesserae.IComponent _body;
        private readonly HTMLElement _bodyEl;

        public NodeCard(CardContent cardDefinition)
        {
            // A missing header or body falls back to an empty Raw component, so the layout calls
            // below never get null.
            _title = cardDefinition.Header?.Merge() ?? Raw();
            _body = cardDefinition.Body ?? Raw();
            _extraCommands = cardDefinition.ExtraCommands;

            // The scrolled body is rendered once here so GrowBody can later reach its parent
            // element.
            _bodyEl = _body.Scroll()
                .Render();

            Tesserae.IComponent c2;

            // Message style puts the title at the end, beside a body that has a small base width
            // and grows to fill the row.
            if (cardDefinition.MessageStyle)
                c2 = HStack().WS()
                    .Children(_title.AlignEnd(),
                        _body.W(10).Grow())
                    .S();
            else
                c2 = VStack().Children(_title, _body).S();


            _container = c2
                .Render();

            cardDefinition.LastRendered = c2;

            // Adds a CSS class to the container once it enters the DOM.
            Tesserae.DomObserver.WhenMounted(_container, () => _container.classList.add("tss-ismounted"));
        }

        internal void PromoteToHubStack(Mosaik.Schema.Node node)
        {
            var hit = new SearchHit { Node = node };
            // Commands come from a search hit that wraps the node, with the card's extra commands
            // passed along.
            var commands = hit.GetCommands(null, _title, extra: _extraCommands).ToArray();
            var back = Tesserae.UI.Button("").SetIcon(Icon.BackKeyboardTab).Tooltip("",
                VStack().W(80).AlignItemsCenter().Children(TextBlock(T.t("Commands")).PT(8).PB(12),
                    Mosaik.UI.Keys(Keys.Code.Tab).PB(8)), delay: 250,
                allowOverflow: true, maxWidth: 350).OnClick(() =>
            {
                CommandManager.ShowCommandsSearch(commands, null, source: ContextMenuSource.Keyboard);
            });
            // Only commands flagged to show on view and preview become quick buttons; the back
            // button, which opens the full command search, goes last.
            var quickCommands = commands.Where(c => c.ShowOnViewAndPreview).ToArray();
            var commandsToShow = new System.Collections.Generic.List<Tesserae.IComponent>();
            NodePreview.AddCommandsToShow(commandsToShow, quickCommands);
            commandsToShow.Add(back);
            var content = Mosaik.UI.HubStack(_title.PT(5).PR(16).PL(16), "#/", null, commandsToShow.ToArray())
                .Section(_body.S(), true);
            // Replaces the container, so anything rendered before promotion still holds the old
            // element.
            _container = content.Render();
            var fakeRenderedHit = new RenderedSearchResult(null, content, _title, body: null, hit,
                unlisted: false, resultRendered: false);
            // The active hit is set on mount and unset on removal, so it stays registered only
            // while the hub stack is in the DOM.
            content.WhenMounted(() =>
            {
                CommandManager.SetModalActiveHit(fakeRenderedHit);
                content.WhenRemoved(() => { CommandManager.UnsetModalActiveHit(fakeRenderedHit); });
            });
        }


        public void GrowBody()
        {
            // A flex-grow with a tiny base height makes the body's parent fill the remaining space
            // instead of sizing to its content.
            _bodyEl.parentElement.style.flexGrow = "1";
            _bodyEl.parentElement.style.height = "10px";
        }

        public HTMLElement Render()
        {
            return _container;
        }

        internal void RemoveHeader()
        {
            _title.Collapse();
        }
    }
}
