/*
 * Lets the user drag the sidebar to a new width. A mousedown on the sidebar attaches window-level
 * move and up handlers. The move handler sets an inline width of at least 200px. The up handler
 * detaches both handlers, fixes the header width and saves the width to user storage.
 */
using Tesserae;
using TNT;
using Mosaik.API;
using Mosaik.FrontEnd.AppSystem;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Components.Modals;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.FrontEnd.Images;
using System;

using static H5.Core.dom;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class Sidebar
        {
            static void SidebarHorizontalResize()
            {
                // Make dragable
                var width = 0;
                Current.Render().onmousedown = (me) => {
                    UI.StopEvent(me);
                    // A closed sidebar cannot be resized; returning here also means no window
                    // handlers are attached.
                    if (Current.IsClosed) return;

                    Current.Class("drag-resizing");

                    void mdrop (MouseEvent me) {
                        UI.StopEvent(me);
                        var el = Current.Render();

                        // Width is measured from the sidebar's left edge to the cursor and clamped
                        // to 200; e.g. clientX 150 with offsetLeft 0 gives 150, which becomes 200,
                        // while clientX 420 gives 420.
                        width = (int)Math.Max(200, me.clientX - el.offsetLeft);
                        el.style.width = width + "px";
                    }

                    void mdown(MouseEvent me)
                    {
                        UI.StopEvent(me);

                        Current.RemoveClass("drag-resizing");
                        window.onmousemove -= mdrop;
                        window.onmouseup -= mdown;

                        FixHeaderWidth();
                        // width starts at 0 and is shared across drags, so a press with no
                        // movement on the first drag stores nothing; after any move it is at least
                        // 200.
                        if(width >= 200)
                        {
                            Helpers.UserStorage.Set("sidebar-width", width.ToString());
                        }
                        
                    }
                    window.onmousemove += mdrop;
                    window.onmouseup += mdown;
                };
            }
        }
    }
}
