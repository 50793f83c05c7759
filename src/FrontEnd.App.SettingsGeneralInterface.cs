using System;
using System.Linq;
using Mosaik.API;
using Mosaik.Core.Shared;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using Mosaik.Helpers;
using static H5.Core.dom;
using TNT;
using TransformRoute = Tesserae.Router.TransformRoute;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>
        /// Code for the left sidebar used in the web UI
        /// </summary>
        public static partial class Sidebar
        {
            /// <summary>Events that applies only to the Interface controls in settings</summary>
            static void SettingsGeneralInterface(SettingSaver<UserPreferencesShared> settingSaver)
            {
                // The order observable must exist before MainControls subscribes to
                // AutomaticOrder.
                InterfaceSettings.Sidebar = SidebarHTMLElement;
                InterfaceSettings.AutomaticOrder = FetchAppOrderForUser();
                SidebarCollapseDropdown()?.AddTo(InterfaceSettings.CollapsedOverride);

                // reorder events
                {
                    // store this because the developer my have changed it manually and we want to restore it
                    var Default = SidebarDefaults.Current;

                    // replace it in case the developer had it changed.
                    SidebarDefaults.Current = Default;

                    // transitional state flag
                    const string State_ReorderButtons = "reorder";

                    void UpdateReorderHTMLElementFromBool(bool isReorderButtons) => Sidebar.Current.Class("reorder-buttons", isReorderButtons);

                    // when this boolean changes, update the UI
                    InterfaceSettings.ReorderMode.Skip(1).Watch(UpdateReorderHTMLElementFromBool);

                    // make usage of new back buttons to handle this "page"
                    SidebarHistory.Backup.QueueOperation(async () =>
                    {
                        // get parse the object if it is the desired state
                        var h = SidebarHistory.TransitionState.Value.state as TransformRoute;

                        // check if we are doing a function reorder in any way
                        var isReorderButtons = h?.Set?.TryGetValue(State_ReorderButtons) == true;

                        // During a suppressed or redirected navigation the reorder flag is cleared
                        // from the state instead of being applied.
                        if (HotKeys.PreventRouterNavigation || Sidebar.NextRedirect != null) // check that the callback has been the one setting this remember each -
                                                                                            // state holds its changes AFTER the redirect
                        {
                            // remove the state
                            if (isReorderButtons)
                            {
                                SidebarHistory.TransitionState.Value = new SidebarHistory.TransitionStateType(SidebarHistory.TransitionState.Value.method, false);

                                return await Router.Replace("forward remove " + State_ReorderButtons, SidebarHistory.TransitionState.Value);
                            }

                            return new None();
                        }

                        // make sure to update the value
                        SidebarDefaults.Current = Default;

                        // replace the state or add a new one
                        if (isReorderButtons)
                        {
                            // add the state back in
                            SidebarHistory.TransitionState.Value = new SidebarHistory.TransitionStateType(SidebarHistory.TransitionState.Value.method, true);

                            return await Router.Replace("back forward add " + State_ReorderButtons, SidebarHistory.TransitionState.Value);
                        }
                        else
                        {
                            // With no reorder state yet, a new history entry is pushed so the back
                            // button can leave reorder mode.
                            return await Router.To("new reorder", Router.Current.Location.Uri, new HistoryState_(State_ReorderButtons));
                        }
                    });
                }
            }
        }
    }
}
