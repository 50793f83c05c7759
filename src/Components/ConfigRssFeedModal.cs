/*
 * Builds the dialog that lists the user's RSS connector tasks, plus the static dialogs that add a
 * feed or edit one. While the list dialog is mounted it observes SpacesView.Spaces, and each
 * change rebuilds its content and footer from the UserDataConnectorTask entries whose TaskTypeName
 * is "RssTask". The add and edit dialogs collect input and call DataSources to create or update
 * the task. Then they reload SpacesView, optionally navigate to the task, store it in Spaces under
 * its TaskUID, and close themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Core;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Mosaik.Views;
using Newtonsoft.Json;
using Tesserae;
using UID;

namespace Mosaik.Components {
    public class ConfigRssFeedModal {

        /// <summary>
        /// A single modal is created once; every reload replaces its content and footer rather than
        /// building a new dialog.
        /// </summary>
        private readonly TutorialModal _modal;

        public ConfigRssFeedModal() {
            _modal = UI.TutorialModal()
                .SetTitle(TNT.T.t("Feeds"))
                .SetHelpText(TNT.T.t("Add your favorite news feeds and be always up to date!"), false)
                .SetImageSrc("./assets/img/icons/logos/rss.svg", 16.px())
                .LightDismiss()
                .W(1000.px());

            // Observation starts only after the rendered element is mounted and stops when it is
            // removed, so a closed dialog is not rebuilt on every Spaces change.
            _modal.Render().WhenMounted(() => {
                SpacesView.Spaces.Observe(LoadExistingSync);
                _modal.Render().WhenRemoved(() => {
                    SpacesView.Spaces.StopObserving(LoadExistingSync);
                });
            });
        }

        /// <summary>
        /// Wraps the Task-returning loader in a void method so it can be passed to Observe and
        /// StopObserving; the Task is not awaited and is handed to FireAndForget.
        /// </summary>
        async void LoadExistingSync(IReadOnlyDictionary<UID128, ISpaceMetadata> spacesDict) {
            LoadExistingAsync(spacesDict).FireAndForget();
        }

        async Task LoadExistingAsync(IReadOnlyDictionary<UID128, ISpaceMetadata> spacesDict) {

            var spaces = spacesDict.Values;

            // Keeps only spaces that are UserDataConnectorTask instances with TaskTypeName
            // "RssTask"; every other space is ignored.
            var rssTaskSpaces = spaces.Where(s => s is UserDataConnectorTask { TaskTypeName: "RssTask" }).ToArray();

            // With no feeds, the content is a centered "Add a feed" button and the footer has only
            // Close; the early return skips the list footer that also offers Add.
            if (!rssTaskSpaces.Any()) {
                _modal.SetContent(
                    UI.VStack().S().JustifyContent(ItemJustify.Center).AlignCenter().AlignItemsCenter()
                        .Children(
                            UI.Button(TNT.T.t("Add a feed")).Primary().OnClick(() => {
                                ShowAddRssFeedModal();
                            }))
                    );
                _modal.SetFooterCommands(
                    UI.HStack().WS().JustifyContent(ItemJustify.End).Children(
                        UI.Button(TNT.T.t("Close")).OnClick(() => _modal.Hide()))
                    );
                return;
            }

            // The array is typed as ISpaceMetadata, so OfType casts each entry back to
            // UserDataConnectorTask to build one card per feed.
            _modal.SetContent(UI.VStack().HS().ScrollY().Children(rssTaskSpaces.OfType<UserDataConnectorTask>().Select(task => {
                var status = new DataTaskStatus(task.TaskUID, DataTaskStatus.DataTaskStatusUILocation.Embedded, 8, renderContainableOnly: true, renderOnlyCompleted: true);
                // Once a task's Progress reaches 1, the whole list is reloaded one second later
                // from the current Spaces.Value; each card schedules its own reload.
                status.OnUpdate(status => {
                    if (status.Progress == 1) {
                        H5.Core.dom.window.setTimeout(_ => LoadExistingAsync(SpacesView.Spaces.Value).FireAndForget(), 1000);
                    }
                });

                string url = null;
                Button startBtn = null;
     
                // The start button begins empty; if Settings is null it keeps no text, url stays
                // null and the tooltip gets null.
                startBtn = UI.Button("").Grow();

                if (task.Settings is not null) {
                    // A Url setting is used only when it is not blank; otherwise url remains null.
                    if (task.Settings.TryGet("Url", out var urlSetting) && !string.IsNullOrWhiteSpace(urlSetting.Value)) {
                        url = urlSetting.Value;
                    }
                    // A non-blank Icon setting wins and shows that icon with the display name;
                    // otherwise the site logo derived from url is shown beside the name.
                    if (task.Settings.TryGet("Icon", out var iconSetting) && !string.IsNullOrWhiteSpace(iconSetting.Value)) {
                        startBtn = startBtn.SetIcon(iconSetting.Value).SetText(task.DisplayName);
                    } else {

                        startBtn = startBtn.ReplaceContent(UI.HStack().Children(UI.Image(Metadata.GetCompanyLogoUrlSafe(url))
                                .H(24.px()).W(24.px()).Contain(), UI.TextBlock(task.DisplayName).PL(6.px())));
                    }
                }

                // Declared before the card so the delete handler can refer to the button captured
                // through Var.
                Button removeBtn = null;
                var card = UI.Card(
                    UI.HStack().WS().AlignItemsCenter().Children(
                        UI.Button("").Var(out removeBtn).SetIcon(UIcons.Delete, "var(--tss-danger-background-color)").OnClick(() => {
                            // Disconnects the task and turns the button into a spinner; the card
                            // itself stays until the list is rebuilt.
                            DataSources.DisconnectUser(task.TaskUID);
                            removeBtn.ToSpinner();
                        }),
                        startBtn.Tooltip(url).PL(8.px()).OnClick(() => {
                            AppEditModal.ShowAppSpaceEditorModal(task);
                        }),
                        status.W(100)
                        )
                ).Compact().NoAnimation();


                return card;
            }).ToArray()));

            // When feeds exist, the footer offers both Add and Close.
            _modal.SetFooterCommands(UI.HStack().WS().JustifyContent(ItemJustify.End).Children(
                    UI.Button(TNT.T.t("Add")).SetIcon(UIcons.Plus).Primary().OnClick(() => ShowAddRssFeedModal()),
                    UI.Button(TNT.T.t("Close")).OnClick(() => _modal.Hide()))
            );
        }

        /// <summary>
        /// Content is filled by the Spaces observer once the rendered modal mounts.
        /// </summary>
        public void Show() {
            _modal.Show();
        }

        /// <summary>
        /// onCreate receives the created task, and navigateAfter decides whether to route to it
        /// after saving.
        /// </summary>
        public static void ShowAddRssFeedModal(Action<UserDataConnectorTask> onCreate = null, bool navigateAfter = true) {

            var url = UI.TextBox("").Large().SemiBold().H(64).UnlockHeight().Required().SetPlaceholder(TNT.T.t("Feed url..."));

            var modal = UI.Modal().HideCloseButton().LightDismiss().PT(16).PB(16);
            // The button spins while AddRssFeed runs; hide is passed as a callback, so the dialog
            // closes only on the success path.
            var addButton = UI.Button(TNT.T.t("Save")).SetIcon(UIcons.Disk).Primary().OnClickSpinWhile(async () => {
                await AddRssFeed(onCreate, navigateAfter, url, () => modal.Hide());
            });

            // Enter clicks the rendered Save button, which reuses its spinner handler, but only
            // when the box has text; Escape closes the dialog.
            url.OnKeyUp(delegate (TextBox tb, KeyboardEvent ke) {
                if(ke.key == "Enter") {
                    if (!string.IsNullOrEmpty(url.Text)) {
                        addButton.Render().click();
                    }
                } else if(ke.key == "Escape") {
                    modal.Hide();
                }
            });

            modal.Content(UI.VStack().W(650).PT(32).PL(16).PR(16).Children(
                url,
                UI.HStack().WS().PT(32).AlignItemsCenter().JustifyContent(ItemJustify.Start).Children(
                    addButton,
                    UI.Button(TNT.T.t("Cancel")).OnClick(() => modal.Hide()))
                    ));

            modal.Show();
        }

        /// <summary>
        /// The URL is shown read-only and copies to the clipboard on click; name, icon and sync
        /// frequency are editable.
        /// </summary>
        public static void ShowEditRssFeedModal(UID128 taskUID, RssFeedConfig rssTask, Action<UserDataConnectorTask> onCreate = null, bool navigateAfter = true) {

            var url = UI.TextBlock(rssTask.Url).Large().SemiBold().H(64).Ellipsis().OnClick(delegate (TextBlock t, MouseEvent e) {
                ElectronBridge.CopyToClipboard(rssTask.Url);
            }).Foreground("var(--tss-disabled-foreground-color)").Tooltip(rssTask.Url);


            var name = UI.TextBox(rssTask.DisplayName).Large().SemiBold().H(48).UnlockHeight().SetPlaceholder(TNT.T.t("Feed name..."));



            // Shared by the closures below; a blank or null value means the site logo is shown
            // instead of an icon.
            var selectedIcon = rssTask.Icon;
            // Declared first so the deferred button's click handler can call it, and assigned
            // later because it needs iconBtn to refresh.
            Action<Button> iconClick = null;

            var resetImg = UI.Button("").NoPadding().NoMinSize().H(48).W(48).SetIcon("fi fi-rr-undo-alt", hideTextIfIcon: false).Tooltip(TNT.T.t("Reset icon and use default site image."));

            // Each Refresh re-runs this builder, which reads selectedIcon again and shows or
            // collapses the reset button to match.
            var iconBtn = UI.DeferSync(() => {
                var c = UI.Button("").NoPadding().NoMinSize().H(48).W(48).OnClick(delegate (Button b, MouseEvent e) {
                    iconClick?.Invoke(b);
                });
                if (string.IsNullOrWhiteSpace(selectedIcon)) {
                    resetImg.Collapse();
                    return c.ReplaceContent(UI.Image(Metadata.GetCompanyLogoUrlSafe(rssTask.Url)).Height(75.percent()).Contain());

                } else {
                    resetImg.Show();
                    // The stored icon class gets a size class appended, so "ec x" renders with "ec
                    // x tss-fontsize-xxlarge".
                    return c.SetIcon($"{selectedIcon} tss-fontsize-xxlarge", hideTextIfIcon: false);
                }
            });

            iconClick = hostElement => {

                EmojiSelector.ShowAsTooltip(hostElement.Render(), selected => {
                    // A selection S is stored as "ec S" and the icon button is rebuilt to show it.
                    selectedIcon = $"ec {selected}";
                    iconBtn.Refresh();
                });
            };

            resetImg.OnClick(() => {
                // Clearing selectedIcon makes the rebuilt button fall back to the site logo.
                selectedIcon = null;
                iconBtn.Refresh();
            });

            // Every SyncFrequency value is enumerated and the four known ones get labeled items;
            // the item matching the task's frequency is preselected.
            var syncFrequency = UI.Dropdown().Items(((IEnumerable<SyncFrequency>)Enum.GetValues(typeof(SyncFrequency)).ToEnumerable<SyncFrequency>()).Select(f => {
                switch (f) {
                    case SyncFrequency.Every5minutes:
                        return new Dropdown.Item(TNT.T.t("Sync every 5 minutes")).SetData(f).SelectedIf(rssTask.SyncFrequency == SyncFrequency.Every5minutes);
                    case SyncFrequency.Every15minutes:
                        // A task with no sync frequency preselects the 15-minute item.
                        return new Dropdown.Item(TNT.T.t("Sync every 15 minutes")).SetData(f).SelectedIf(rssTask.SyncFrequency == SyncFrequency.Every15minutes || rssTask.SyncFrequency is null);
                    case SyncFrequency.Every30minutes:
                        return new Dropdown.Item(TNT.T.t("Sync every 30 minutes")).SetData(f).SelectedIf(rssTask.SyncFrequency == SyncFrequency.Every30minutes);
                    case SyncFrequency.Hourly:
                        return new Dropdown.Item(TNT.T.t("Sync every hour")).SetData(f).SelectedIf(rssTask.SyncFrequency == SyncFrequency.Hourly);
                    default:
                        return null;
                }
            }).ToArray());

            var modal = UI.Modal(UI.TextBlock(TNT.T.t("Edit RSS Feed")).SemiBold().Medium().TextCenter().WS()).HideCloseButton().LightDismiss().PT(16).PB(16);

            // The lambda captures the variable selectedIcon, so Save sends whatever icon is chosen
            // at click time.
            var addButton = UI.Button(TNT.T.t("Save")).Primary().SetIcon(UIcons.Disk).OnClickSpinWhile(async () => {
                await UpdateRssFeed(onCreate, taskUID, navigateAfter, name, syncFrequency, selectedIcon, () => modal.Hide());
            });

            url.OnKeyUp(delegate (TextBlock tb, KeyboardEvent ke) {
                if (ke.key == "Enter") {
                    addButton.Render().click();
                } else if (ke.key == "Escape") {
                    modal.Hide();
                }
            });

            // Enter in the name box saves without checking the text; Escape closes.
            name.OnKeyUp(delegate (TextBox tb, KeyboardEvent ke) {
                if (ke.key == "Enter") {
                    addButton.Render().click();
                } else if (ke.key == "Escape") {
                    modal.Hide();
                }
            });

            modal.Content(UI.VStack().W(450).PT(32).PL(16).PR(16).Children(
                UI.HStack().WS().AlignItemsCenter().Children(iconBtn,resetImg, name.Focus()).PB(16),
                url.PB(16),
                syncFrequency.PB(16),
                UI.HStack().WS().PT(32).AlignItemsCenter().JustifyContent(ItemJustify.Start).Children(
                    addButton,
                    UI.Button(TNT.T.t("Cancel")).OnClick(() => modal.Hide()))
                    ));

            modal.Show();
        }

        /// <summary>
        /// Calls the API, then on success runs onCreate, reloads the spaces, optionally navigates,
        /// stores the task in Spaces and hides the dialog, in that order.
        /// </summary>
        static async Task UpdateRssFeed(Action<UserDataConnectorTask> onCreate, UID128 taskUID, bool navigateAfter, TextBox name, Dropdown syncFrequency, string selectedIcon, Action hide) {
            UserDataConnectorTask task = null;
            try {
                // The first selected item's Data is cast to SyncFrequency?, so no selection sends
                // null.
                task = await DataSources.UpdateRssFeed(taskUID, name.Text, selectedIcon, syncFrequency.SelectedItems.FirstOrDefault()?.Data as SyncFrequency?);
            } catch (Exception e) {
                UI.Toast().Error("Failed to add Rss Feed : " + e.Message);
                H5.Core.dom.console.error(e);
            }
            // Reached after an exception too, so a failed call shows two toasts; hide is skipped
            // and the dialog stays open.
            if (task == null) {
                UI.Toast().Error("Failed to add Rss Feed");
                return;
            }
            onCreate?.Invoke(task);
            await SpacesView.LoadDataAsync();
            if (navigateAfter) {
                Router.Navigate(DefaultRoutes.Spaces.ForApp(task.TaskUID));
            }
            // Stored after the reload, so the returned task object is the entry kept under its
            // UID.
            SpacesView.Spaces[task.TaskUID] = task;
            hide();
        }

        /// <summary>
        /// Checks the connection limit first, then the URL text, and only then creates the feed.
        /// </summary>
        static async Task AddRssFeed(Action<UserDataConnectorTask> onCreate, bool navigateAfter, TextBox url, Action hide) {

            try {
                if (!await DataSources.CanConnectMore()) {
                    // At the limit it records an analytics event and either shows a toast (Setapp)
                    // or the upgrade modal, returning without closing the dialog.
                    Analytics.Track(Analytics.EventType.UpgradeLimitReach, new { source = "RssTask" });
                    if (App.IsSetapp) UI.Toast().Information(TNT.T.t("License limit reached."));
                    else await UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SourceLimit);
                    return;
                }
                if (string.IsNullOrWhiteSpace(url.Text)) {
                    UI.Toast().Information("Please enter an url to the feed");
                    return;
                }
                // New feeds are created from the typed URL with null name and icon and an hourly
                // sync.
                var rssTask = await DataSources.AddRssFeed(url.Text, null, null, SyncFrequency.Hourly);
                if (rssTask == null) {
                    UI.Toast().Error("Failed to add Rss Feed");
                } else {
                    onCreate?.Invoke(rssTask);
                    await SpacesView.LoadDataAsync();
                    if (navigateAfter) {
                        Router.Navigate(DefaultRoutes.Spaces.ForApp(rssTask.TaskUID));
                    }
                    SpacesView.Spaces[rssTask.TaskUID] = rssTask;
                    hide();
                }
            } catch (Exception e) {
                UI.Toast().Error("Failed to add Rss Feed : " + e.Message);
                H5.Core.dom.console.error(e);
            }
        }
    }
}
