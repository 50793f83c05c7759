using System;
using H5;
using static H5.Core.dom;
using Tesserae;
using Mosaik.API;
using Mosaik.FrontEnd.AppSystem.Backup;
using Mosaik.Schema;
using TransformRoute = Tesserae.Router.TransformRoute;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Code for the left sidebar used in the web UI</summary>
        public static partial class Sidebar
        {
            /// <summary>Make sure to reset the sidebar on screen</summary>
            static void PreventNavigationSaveCloseSidebar(object sender, EventArgs e)
            {
                // Skipped while navigation is suppressed, which also prevents re-entry during the
                // 250 ms window set by Reset.
                if (HotKeys.PreventRouterNavigation) return;
                PreventNavigationSaveCloseSidebarAlways();
            }

            /// <summary>The same as above per but without the curtain check of preventing the navigation</summary>
            static void PreventNavigationSaveCloseSidebarAlways()
            {
                void Reset()
                {
                    // Blocks router navigation for 250 ms so that a tooltip or dropdown closing
                    // cannot trigger a navigation.
                    HotKeys.PreventRouterNavigation = true;
                    window.setTimeout((e) =>
                    {
                        HotKeys.PreventRouterNavigation = false;
                    }, 250);

                    // close all dropdown and tooltips that link to sidebars (until sidebar fully hidden)
                    var tts = document.querySelectorAll(".tippy-box[data-state=\"visible\"][data-animation=\"fade\"]");
                    for (var i = 0; i < tts.length; ++i)
                    {
                        Tippy.Popup(((HTMLElement)tts.item(i)).dataset[Tippy.PopupData]).Delay(0).OnShow((s) => false).TrySetProps(new { delay = new[] { 0, 0 } }).Instance.hide();
                    }

                    foreach (var dropdown in ContextMenu.Opened.ToArray())
                    {
                        dropdown.Close();
                    }
                }
                // When open, the sidebar is closed first and the popups are reset after the 750 ms
                // delay, which gives the closing animation time to finish.
                if (Current.IsClosed == false)
                {
                    Current.Toggle();
                    window.setTimeout((e) => Reset(), 750); // 500 seems enough or maybe this is closing (sideways) before we get the chance to close 
                                                            // some animation that was still pending and looks weird 
                }
                else
                {
                    Reset();
                }
            }
        }

        public static partial class Sidebar
        {
            /// <summary>history state that the back button needs to manage</summary>
            /// <param name="Page">page name, such as hot keys or reorder buttons</param>
            internal record HistoryState_(string Page);
        }
    }
}
