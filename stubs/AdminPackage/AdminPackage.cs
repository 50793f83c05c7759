using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;
using Mosaik.Components;
using Mosaik.Components.Data;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Settings;
using Mosaik.Views;
using Tesserae;
using static Mosaik.DefaultRoutes.Preferences;
using T = TNT.T;

namespace Mosaik.FrontEnd.Admin
{
    /// <summary>
    /// Stand-in for the admin package that AdminBridge.LoadAdminPackage loads (built apart from the front end, not in
    /// the tree). Its script (stubs/AdminPackage/Mosaik.FrontEnd.Admin.min.js) calls Load, which fills every route
    /// handler of AdminBridge.AdminRoutes and the entry points that pages call (AdminPackage.EntryPoints.cs).
    /// </summary>
    public static partial class AdminPackage
    {
        /// <summary>The admin pages this stand-in leaves out, by route: each shows a page that names it.</summary>
        static readonly Dictionary<string, string> LeftOut = new()
        {
            ["#/admin/settings/subscriptions"] = "Subscriptions", ["#/admin/settings/interface"] = "Interface settings",
            ["#/admin/settings/indexes"] = "Indexes", ["#/admin/settings/file-indexing"] = "File indexing", ["#/admin/tasks"] = "Tasks",
            ["#/admin/settings/network"] = "Network", ["#/admin/settings/backup"] = "Backup", ["#/admin/endpoints"] = "Endpoints",
            ["#/admin/custom-indexes"] = "Custom indexes", ["#/admin/search"] = "Search settings", ["#/admin/settings/nlp"] = "Language processing",
            ["#/admin/monitoring"] = "Monitoring", ["#/admin/workspace-integrations"] = "Workspace integrations", ["#/admin/ai-integrations"] = "AI integrations",
            ["#/admin/api-integrations"] = "API integrations", ["#/admin/allowed-apps"] = "Allowed apps", ["#/admin/data/nodes"] = "Data nodes",
            ["#/admin/shell"] = "Shell", ["#/admin/code"] = "Code", ["#/admin/languages"] = "Languages", ["#/admin/sso"] = "Single sign-on",
            ["#/admin/audit"] = "Audit", ["#/admin/access-control"] = "Access control", ["#/admin/data"] = "Data", ["#/data"] = "Data",
            ["#/admin/logs"] = "Logs", ["#/data/import/csv/nodes"] = "Import nodes from CSV", ["#/data/import/csv/edges"] = "Import edges from CSV",
        };

        [JSExport]
        internal static void Load()
        {
            foreach (var route in AdminBridge.AdminRoutes.Keys.ToList())
                AdminBridge.AdminRoutes[route] = state => ShowLeftOut(route);
            AdminBridge.AdminRoutes["#/preferences"] = ShowPreferencesAsync;
            AdminBridge.AdminRoutes["#/admin/initial-setup"] = state => Shown(() => { App.HideNavigation(); App.Show(new OOBEView(state), T.t("Initial Setup")); });
            AdminBridge.AdminRoutes["#/admin/settings/tokens"] = state => Shown(() => App.ShowDefault(new TokensView(), T.t("Tokens")));
            AdminBridge.AdminRoutes["#/admin/obsolete"] = state => Shown(() => App.ShowDefault(new ObsoletePage(state), T.t("Obsolete")));
            AdminBridge.AdminRoutes["#/edit/:uid"] = EditNodeAsync;
            LoadEntryPoints();
        }

        static Task Shown(System.Action show)
        {
            show();
            return Task.CompletedTask;
        }

        /// <summary>The node's view, with the node editor open on it; a save shows the node as saved.</summary>
        static async Task EditNodeAsync(Parameters state)
        {
            var uid = App.DefaultRouting.UID128FromParameters(state);
            await NodeResolver.ResolveAsync(uid, state);
            ShowNodeEditorModal(await API.Nodes.GetAsync(uid), () => Router.Navigate($"#/node/{uid}"));
        }

        static Task ShowLeftOut(string route)
        {
            var name = LeftOut.TryGetValue(route, out var n) ? n : route;
            App.ShowDefault(UI.VStack().S().P(32).Children(
                UI.TextBlock(T.t(name)).Medium().SemiBold().PB(16),
                UI.TextBlock(T.t($"The admin page \"{name}\" is not part of this stand-in of the admin package.")).Secondary()), T.t(name));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the page named by the "id" parameter (the apps pages and the assistant's are the front end's own); an id with
        /// no page here shows the general one.
        /// </summary>
        static async Task ShowPreferencesAsync(Parameters state)
        {
            state.TryGetValue("id", out var id);
            switch (id)
            {
                case ID_Account: App.ShowDefault(Account(), T.t("Account")); break;
                case ID_About: App.ShowDefault(new AboutView(), T.t("About")); break;
                case ID_ConnectedApps: App.ShowDefault(new AppsPreferences(AppsPreferences.Mode.ConfigureApps).GetContent(), T.t("Connected Apps")); break;
                case ID_AvailableApps: App.ShowDefault(new AppsPreferences(AppsPreferences.Mode.ConnectApps).GetContent(), T.t("Available Apps")); break;
                case ID_AIAssistant: App.ShowDefault(new AIAssistantSettings(state), T.t("AI Assistant")); break;
                default:
                    // Shown only if no other page was asked for while it was built (a quick click on Account, say).
                    var hash = H5.Core.dom.window.location.hash;
                    var general = await PreferencesView.OtherSettings(false);
                    if (H5.Core.dom.window.location.hash == hash) App.ShowDefault(general, T.t("General"));
                    break;
            }
        }

        static IComponent Account()
        {
            // The list holds languages without a region: "en-US" shows as English.
            var language = Languages.CodeToEnum((App.InterfaceSettings.UserLanguage ?? "en").Split('-')[0]);
            var languages = UI.LanguagesSingleSelectDropdown(initialSelection: language);
            languages.AsObservable().ObserveFutureChanges(l => ProfileViewHelper.SaveLanguage(l, language).FireAndForget());

            return UI.VStack().WS().P(16).Children(
                UI.Label(T.t("First name")).SetContent(UI.TextBox(CurrentUser.FirstName ?? "").OnChange((tb, _) => ProfileViewHelper.SaveFirstName(tb.Text).FireAndForget())),
                UI.Label(T.t("Last name")).SetContent(UI.TextBox(CurrentUser.LastName ?? "").OnChange((tb, _) => ProfileViewHelper.SaveLastName(tb.Text).FireAndForget())),
                UI.Label(T.t("Email")).SetContent(UI.TextBox(CurrentUser.Email ?? "").OnChange((tb, _) => ProfileViewHelper.SaveEmail(tb.Text).FireAndForget())),
                UI.Label(T.t("Language")).SetContent(languages),
                UI.HStack().Children(
                    UI.Button(T.t("Change password")).OnClick(() => ProfileViewHelper.ShowChangePassword()),
                    UI.Button(T.t("Sign out")).OnClick(() => CurrentUser.Logout()),
                    UI.Button(T.t("Delete Account")).Danger().OnClick(() => ProfileViewHelper.ShowDeleteAccount())));
        }
    }
}
