/*
 * Lets other code ask for a reload of the chat list when a given node UID is one of the loaded
 * chats, and renders the view through its root container.
 */
using System;
using System.Linq;
using H5;
using H5.Core;
using static H5.Core.dom;

using Tesserae;
using UID;
using Mosaik.Schema;

#pragma warning disable CA1416

using static Tesserae.UI;

namespace Mosaik.Components
{
    public partial class ChatAIView
    {
        internal static void MaybeRedraw(UID128 nodeUID)
        {
            if (_visibleChats != null && _visibleChats.Contains(nodeUID))
            {
                _updateVisibleChats?.Invoke();
            }
        }
        public H5.Core.dom.HTMLElement Render() => _container.Render();
    }
}
