using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Settings;
using Tesserae;
using static Mosaik.DefaultRoutes.Preferences;
using T = TNT.T;

namespace Mosaik.FrontEnd.Admin
{
    /// <summary>
    /// The part of the admin package that the preferences route needs. The admin script
    /// (wwwroot/Mosaik.FrontEnd.Admin.min.js, loaded by AdminBridge.LoadAdminPackage) calls Load,
    /// which fills the route's handler in AdminBridge.AdminRoutes.
    /// </summary>
    public static partial class AdminPackage
    {
        [JSExport]
        internal static void Load() => AdminBridge.AdminRoutes["#/preferences"] = ShowPreferencesAsync;

        /// <summary>
        /// Shows the page named by the "id" parameter; an id with no page here shows the general one.
        /// </summary>
        static async Task ShowPreferencesAsync(Parameters state)
        {
            state.TryGetValue("id", out var id);
            switch (id)
            {
                case ID_Account: App.ShowDefault(Account(), T.t("Account")); break;
                case ID_About: App.ShowDefault(new AboutView(), T.t("About")); break;
                default: App.ShowDefault(await PreferencesView.OtherSettings(false), T.t("General")); break;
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
