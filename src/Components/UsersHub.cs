/*
 * Builds the users page: a text box and an invite button above a list that is bound to an
 * observable collection refilled from the server. The constructor wires the controls, puts them in
 * a hub stack and starts the first load without awaiting it, so the list holds no users until that
 * request returns. A successful invite clears the box and reloads the list. InviteAsync is shared
 * with SendInvites, which the onboarding form calls, and it sends no request when there are no
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Components
{
    using UI = Tesserae.UI;

    /// <summary>
    /// Users page (#/users, #/admin/users): the workspace's users (GET users/list) and a box to invite new
    /// ones by e-mail (POST users/invite).
    /// </summary>
    public class UsersHub : IComponent
    {
        /// <summary>
        /// Backing store of the list view. LoadAsync replaces its whole contents on each load.
        /// </summary>
        private readonly ObservableList<UserEntry> _users = new ObservableList<UserEntry>();
        private readonly IComponent _content;

        public UsersHub()
        {
            var email = UI.TextBox().SetPlaceholder(T.t("Email of the person to invite")).W(320.px());
            var invite = UI.Button(T.t("Invite")).SetIcon(UIcons.Envelope).Primary().OnClickSpinWhile(async () =>
            {
                var address = email.Text.Trim();
                // This is only a loose check: any non-blank text containing an @ passes, such as
                // "a@b". Blank text shows a warning and sends nothing.
                if (string.IsNullOrWhiteSpace(address) || !address.Contains("@"))
                {
                    UI.Toast().Warning(T.t("Please enter a valid email"));
                    return;
                }
                // If the invite request throws, the handler stops here, so the box is not cleared
                // and the list is not reloaded.
                await InviteAsync(new[] { address });
                email.Text = "";
                await LoadAsync();
            });

            // Re-renders whenever _users changes, so the ReplaceAll call in LoadAsync is what
            // refreshes the page.
            var list = UI.Defer(_users, (IReadOnlyList<UserEntry> users) => RenderList(users).AsTask()).S();

            _content = Mosaik.UI.HubStack(T.t("Users"), "#/users", "#/")
                         .Section(UI.VStack().S().Children(
                             UI.HStack().WS().AlignItemsCenter().PB(16).Children(email, invite.ML(8)),
                             list));

            // Not awaited. Failures are caught inside LoadAsync, which shows a toast and logs the
            // message.
            LoadAsync().FireAndForget();
        }

        public H5.Core.dom.HTMLElement Render() => _content.Render();

        private async Task LoadAsync()
        {
            try
            {
                var users = await REQ.New("users", "list").GetAsync<UserEntry[]>();
                // A null response counts as no users, so the list still renders its empty message.
                _users.ReplaceAll(users ?? Array.Empty<UserEntry>());
            }
            catch (Exception e)
            {
                UI.Toast().Error(T.t("Failed to load the users"));
                H5.Core.dom.console.error(e.Message);
            }
        }

        private static IComponent RenderList(IReadOnlyList<UserEntry> users)
        {
            if (users.Count == 0) return UI.TextBlock(T.t("No users yet.")).Secondary();

            // Sorted by DisplayName, so users without a first or last name sort by their user name
            // or e-mail.
            return UI.VStack().WS().ScrollY().Children(users.OrderBy(u => u.DisplayName).Select(u =>
                UI.HStack().WS().AlignItemsCenter().PT(8).PB(8).Children(
                    UI.Icon(UIcons.User).PR(12),
                    UI.VStack().Grow().Children(
                        UI.TextBlock(u.DisplayName).SemiBold(),
                        UI.TextBlock(u.Email ?? "").Small().Secondary()),
                    u.IsAdmin ? UI.TextBlock(T.t("Admin")).Small().Secondary() : UI.Raw())).ToArray());
        }

        /// <summary>Invites each filled-in row of the onboarding form.</summary>
        internal static Task SendInvites(IEnumerable<UserToInvite> users)
            => InviteAsync(users.Where(u => !u.IsEmpty && u.IsValid).Select(u => u.Email).ToArray());

        private static async Task InviteAsync(string[] emails)
        {
            // An empty array posts nothing and shows no toast.
            if (emails.Length == 0) return;
            await REQ.New("users", "invite").WithBody(new InviteRequest { Emails = emails }).PostAsync();
            // One address is named in the toast, while several are only counted; three addresses
            // give "3 invites sent".
            UI.Toast().Success(emails.Length == 1 ? T.t($"Invite sent to {emails[0]}") : T.t($"{emails.Length} invites sent"));
        }

        private sealed class InviteRequest
        {
            public string[] Emails { get; set; }
        }

        public sealed class UserEntry
        {
            public UID128 UID { get; set; }
            public string UserName { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            public bool IsAdmin { get; set; }

            public string DisplayName
            {
                get
                {
                    var full = $"{FirstName} {LastName}".Trim();
                    // Falls back from the full name to UserName, then to Email, then to empty. A
                    // first name "Ann" with no last name gives "Ann". An empty but non-null
                    // UserName is returned as it is.
                    return full.Length > 0 ? full : UserName ?? Email ?? "";
                }
            }
        }
    }
}
