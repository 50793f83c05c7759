/*
 * Builds the inbox page: a hub header with New Email and Sync buttons above a section that loads
 * lazily. The deferred section first refreshes UI settings, then shows either an empty-state panel
 * or a search area over every email inbox folder. The sync button's refresh callback reaches the
 * deferred section through the shared defered variable, which it reads only later, after the
 * constructor has assigned it. Both header buttons start collapsed, and the deferred loader
 * decides whether to show them.
 */
using System;
using System.Linq;
using Tesserae;
using Mosaik.API;
using UID;
using Mosaik.Helpers;
using Mosaik.Schema;
using static H5.Core.dom;
using static Mosaik.API.Aggregated;
using Mosaik.Views;
using System.Threading.Tasks;
using static Mosaik.App;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Components;
using static TNT.T;

namespace Mosaik.Components
{
    public class InboxesView : IComponent
    {
        private readonly IComponent _container;

        public InboxesView()
        {
            // Declared before the buttons so the sync button's refresh lambda can capture it; it
            // is assigned further down, before any refresh can fire.
            IDefer defered = null;

            var btnNewEmail = Tesserae.UI.Button(t("New Email")).NoWrap().Class("space-command").NoMinSize()
                .SetIcon(UIcons.NEW_MAIL)
                .OnClick((s, e) =>
                {
                    var emailSendTasks = InterfaceSettings.GetEmailTasksForSending();
                    // With exactly one sending task, a new email opens directly; with any other
                    // count, a popup lists one button per task so the user can pick the sender.
                    if (emailSendTasks.Length == 1)
                    {
                        s.SpinWhile(async () =>
                        {
                            await Desktop.OpenNewEmailTo(account: null, accountTask: emailSendTasks.First().Key);
                        });
                    }
                    else
                    {
                        // Set by Tippy.ShowFor below; each item button calls it after opening the
                        // email, which works because clicks can only come after ShowFor has
                        // assigned it.
                        Action hide = null;
                        var c = Tesserae.UI.VStack();
                        foreach (var item in emailSendTasks)
                        {
                            c.Add(Tesserae.UI.Button("").WS().SetText(t($"Send from {item.Value}"))
                                .SetIcon(UIcons.NEW_MAIL).TextLeft()
                                .OnClickSpinWhile(async () =>
                                {
                                    await Desktop.OpenNewEmailTo(account: null, accountTask: item.Key);

                                    hide();
                                }));
                        }

                        Tippy.ShowFor(s, c, out hide);
                        // Closes the popup when the button leaves the DOM, so the popup does not
                        // outlive it.
                        DomObserver.WhenRemoved(s.Render(), () => hide());
                    }
                });
            // The shortcut hint shows ⌘ on macOS and Ctrl on every other OS.
            Tutorial.RegisterTip(UserTips.TRYT_NEW_EMAIL_1, btnNewEmail, TutorialItem.Tooltip(t("Quickly write new emails"),
                t($"Compose emails quickly and efficiently with a click or the shortcut {(ElectronBridge.OS == OS.MacOS ? "⌘" : "Ctrl")} + N."), actions: null),
                unique: true);


            var btnSync = CreateSyncShortcut(refreshAction: () => defered.Refresh());
            Tutorial.RegisterTip(UserTips.TRYT_EMAIL_INBOX_SYNC_1, btnSync, TutorialItem.Tooltip(t("Check for new emails"),
                t("Keep your email inbox current and organized with a single click. Sync your emails instantly, ensuring you never miss an important message.")),
                unique: true);

            defered = Tesserae.UI.Defer(() => CreateAsync(btnNewEmail, btnSync));

            // Both buttons go into the header collapsed; CreateAsync shows them once it knows
            // inboxes exist.
            _container = UI.HubStack(t("Inbox"), "#/inboxes", "#/", null, btnNewEmail.Collapse(), btnSync.Collapse())
                .S().Section(defered.S());

            UserSignals.LogUserSignal(Mosaik.Schema.Signals.Q_PAGE_OPENED_INBOX);
        }

        static IComponent CreateSyncShortcut(Action refreshAction)
        {
            // Holds the timer id shared by the click path and every socket message, so a pending
            // refresh can be cancelled and restarted.
            double debounce = 0;

            return SpaceView.SpaceCommandRefreshIcon(InterfaceSettings.EmailTasks.Keys.ToArray(), async (b) =>
            {
                // Runs each email task once and waits for all of them before scheduling a refresh.
                await Task.WhenAll(InterfaceSettings.EmailTasks.Keys.Select(Scheduling.RunTaskOnce));
                avoidExceedingServers();

                // The subscription is bound to b; messages whose id is not an email task are
                // ignored.
                Websocket.Subscribe(b, SocketMsgType.DataTasks, msg =>
                {
                    if (InterfaceSettings.EmailTasks.ContainsKey(new UID128(msg)))
                        avoidExceedingServers();
                });

                // Restarts a 2000 ms timer on each call, so a burst ends in a single refresh:
                // calls at 0, 500 and 1500 ms give one refresh at 3500 ms.
                void avoidExceedingServers()
                {
                    window.clearTimeout(debounce);
                    debounce = window.setTimeout((s) => refreshAction(), 2000);
                }
            }, DataTaskStatus.DataTaskStatusUILocation.RefreshButton);
        }

        async Task<IComponent> CreateAsync(Button btnSendEmail, IComponent btnSync)
        {
            // Settings are reloaded first so that the inbox and sender checks below see current
            // data.
            await App.RefreshUISettings(uiSettings: true, appSettings: true);

            if (InterfaceSettings.EmailInboxes.Count == 0)
            {
                btnSendEmail.Collapse();
                btnSync.Collapse();
                return EmptyInbox().S();
            }
            else
            {
                // New Email is offered only when a sender task exists, while sync is shown
                // whenever at least one inbox exists.
                if(InterfaceSettings.EmailSenderTasks.Any())
                    btnSendEmail.Show();

                btnSync.Show();


                // Holds the attachments-only toggle; the observer keeps the button's primary style
                // and tooltip in step with the value.
                var onlyAttachments = new SettableObservable<bool>(false);
                var btnOnlyAttachments = Tesserae.UI.Button("").SetIcon($"{UIcons.CLIP} search-box-transparent-icon search-box-font-icon");
                onlyAttachments.Observe(v =>
                {
                    btnOnlyAttachments.IsPrimary = v;
                    btnOnlyAttachments.Tooltip(v ? t("Showing only attachments") : t("Show only attachments"));
                });

                Tutorial.RegisterTip(UserTips.TRYT_EMAIL_INBOX_ATTACHMENTS_SEARCH_1, btnOnlyAttachments,
                    TutorialItem.Tooltip(t("Attachment-Only Search"),
                    t("Refine your search by focusing on email attachments. Click here to search exclusively within attachments for more accurate results.")),
                    unique: true);


                // Inbox ids are joined with '|', so ids A and B give "A|B", which goes into the
                // endpoint path with non-recursive, content-searching settings.
                var folders = string.Join("|", InterfaceSettings.EmailInboxes.Values.Select(u => u.ToString()));
                // Will search also attachments
                return UI.SearchArea(hideHistory: true)
                    .Renderer(r => r.WithEndpoint($"folders/{folders}/is-recursive/{false}/content/{true}")
                    .WithSelection().WithoutRanking()
                    .WithFacetsFilter(f => f.Key switch
                    {
                        "_FileEntry.ContentType" => false,
                        "_FileEntry.Extension" => false,
                        "_FileEntry.Size" => false,
                        _ => true,
                    }))
                    .SearchBox(sb => sb.AppendToSearchBox(btnOnlyAttachments.OnClick(() =>
                        {
                            // Flips the value before triggering the search so that OnSearch reads
                            // the new state.
                            onlyAttachments.Value = !onlyAttachments.Value;
                            sb.TriggerSearch();
                        })))
                    .WithFacets()
                    .OnSearch(sr =>
                    {
                        // Both branches limit results to _FileEntry, sort by date and pass the
                        // same two email content types. They differ only in the second flag of
                        // SetValueFacet, which is true in attachments-only mode.
                        if (onlyAttachments.Value)
                            sr.SetBeforeTypesFacet("_FileEntry").WithSortMode(SortModeEnum.Date)
                                .SetValueFacet("_FileEntry.ContentType", true, true, true, "message/rfc822", "application/vnd.ms-outlook");
                        else
                            sr.SetBeforeTypesFacet("_FileEntry").WithSortMode(SortModeEnum.Date)
                                .SetValueFacet("_FileEntry.ContentType", true, false, true, "message/rfc822", "application/vnd.ms-outlook");
                    }).S();
            }
        }

        IComponent EmptyInbox()
        {
            // Centered empty-state panel with four benefit lines, each with a check icon and
            // success color, plus a control for connecting non-calendar apps.
            return Tesserae.UI.VStack().S().AlignItemsCenter().JustifyContent(ItemJustify.Center)
                   .Children(UI.EmptyBenefits(t("Read all your emails in an unified inbox"),
                    "./assets/img/icons/email.svg",
                    t("Reply to emails directly from Brightfield"),
                    t("Search emails and attachments in one place"),
                    t("Organize all your emails accounts"),
                    t("Connect also your calendars for the best experience"),
                    UI.ConnectApps(forCalendars: false), UIcons.CHECK, UIcons.CHECK, UIcons.CHECK, UIcons.CHECK,
                    "var(--tss-success-background-color)", "var(--tss-success-background-color)", "var(--tss-success-background-color)", "var(--tss-success-background-color)"));
        }

        /// <summary>
        /// Rendering is delegated to the hub stack built in the constructor.
        /// </summary>
        public HTMLElement Render() => _container.Render();
    }
}
