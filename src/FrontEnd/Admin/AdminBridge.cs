/*
 * Connects the client to an Admin package loaded on demand. The delegate slots and the route table
 * start null or empty. RegisterAdminRoutes registers each admin hash route with Router. Each
 * navigation runs DoRouting, which loads the package scripts and then calls the handler stored for
 * that route at that moment. Other callers follow the same order and await LoadAdminPackage before
 * invoking a delegate slot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Mosaik.API.Scheduling;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.FrontEnd.Admin
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
    /// <summary>
    /// Bridge between the client and the Admin pages, which are loaded on demand.
    /// It exposes the admin routes and the entry points the Admin package provides.
    /// </summary>
    public class AdminBridge
    {
        /// <summary>
        /// This class never assigns these slots, so each stays null until set elsewhere; callers
        /// load the package before invoking one.
        /// </summary>
        public static Action<Action> ShowAbbreviationTeachModal;
        public static Action<GroupNode> ShowNotifyGroupModal;
        public static Func<ScheduledTaskType, Func<Task>, ScheduledTask, SettingsHolder, Task> TaskEditor;
        public static Action<Node, Action> ShowNodeEditorModal;
        public static Action<Node, HashSet<string>, bool> ShowSuggestionModal;
        public static Action<bool, Func<SchemaDefinition, Task>> ShowNewSchema;
        public static Func<Validator, SettingsHolder, string, string[], Action<Stack>, IComponent> CreateSettingsHolderEditor;
        public static Func<string, IReadOnlyList<ScheduledTask>, UID128, ScheduledTaskType?, Func<Task>, Task<IComponent>> RenderTasksList;
        /// <summary>
        /// Maps hash routes to handlers; the values start null and are looked up only when a route
        /// fires.
        /// </summary>
        public static Dictionary<string, Func<Parameters, Task>> AdminRoutes;
        private static bool _registeredAdminRoutes;

        /// <summary>
        /// Loads the main and meta scripts one after the other, appending App.FrontEndHash as a
        /// query string so a new hash gives new script URLs.
        /// </summary>
        public static async Task LoadAdminPackage()
        {
            await Require.LoadScriptAsync("./Mosaik.FrontEnd.Admin.min.js?" + App.FrontEndHash);
            await Require.LoadScriptAsync("./Mosaik.FrontEnd.Admin.meta.min.js?" + App.FrontEndHash);
        }

        /// <summary>
        /// Loading comes before the lookup, so the handler read is whatever is stored once the
        /// scripts have run.
        /// </summary>
        private static async Task DoRouting(string routeName, Parameters state)
        {
            await LoadAdminPackage();
            var onLoaded = AdminRoutes[routeName];
            await onLoaded(state);
        }

        /// <summary>
        /// Replaces AdminRoutes with a new dictionary on every call and registers each key with
        /// Router.
        /// </summary>
        internal static void RegisterAdminRoutes()
        {
            AdminRoutes = new Dictionary<string, Func<Parameters, Task>>();
            AdminRoutes["#/admin/settings/subscriptions"] = null;
            AdminRoutes["#/admin/settings/interface"] = null;
            AdminRoutes["#/admin/settings/indexes"] = null;
            AdminRoutes["#/admin/settings/file-indexing"] = null;
            AdminRoutes["#/admin/tasks"] = null;
            AdminRoutes["#/admin/settings/network"] = null;
            AdminRoutes["#/admin/settings/backup"] = null;
            AdminRoutes["#/admin/settings/tokens"] = null;
            AdminRoutes["#/admin/endpoints"] = null;
            AdminRoutes["#/admin/custom-indexes"] = null;
            AdminRoutes["#/admin/search"] = null;
            AdminRoutes["#/admin/settings/nlp"] = null;
            AdminRoutes["#/admin/monitoring"] = null;
            AdminRoutes["#/admin/workspace-integrations"] = null;
            AdminRoutes["#/admin/ai-integrations"] = null;
            AdminRoutes["#/admin/api-integrations"] = null;
            AdminRoutes["#/admin/allowed-apps"] = null;
            AdminRoutes["#/admin/initial-setup"] = null;
            AdminRoutes["#/admin/obsolete"] = null;
            AdminRoutes["#/admin/data/nodes"] = null;
            AdminRoutes["#/preferences"] = null;
            AdminRoutes["#/admin/shell"] = null;
            AdminRoutes["#/admin/code"] = null;
            AdminRoutes["#/admin/languages"] = null;
            AdminRoutes["#/admin/sso"] = null;
            AdminRoutes["#/admin/audit"] = null;
            AdminRoutes["#/admin/access-control"] = null;
            AdminRoutes["#/admin/data"] = null;
            AdminRoutes["#/data"] = null;
            // The indexer overwrites an existing key instead of throwing, so this repeated route
            // stays one entry and is registered once.
            AdminRoutes["#/admin/data/nodes"] = null;
            AdminRoutes["#/admin/logs"] = null;
            AdminRoutes["#/data/import/csv/nodes"] = null;
            AdminRoutes["#/data/import/csv/edges"] = null;
            AdminRoutes["#/edit/:uid"] = null;

            // The lambda captures the key, not the current null value, so the handler lookup is
            // deferred to navigation time; each foreach iteration has its own key variable.
            foreach (var key in AdminRoutes.Keys)
            {
                Router.Register(key, async (state) => await DoRouting(key, state));
            }
        }
    }
}
