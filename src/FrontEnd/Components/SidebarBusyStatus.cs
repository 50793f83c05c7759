/*
 * Keeps one sidebar command in step with the desktop extractor's state. UpdateOnSidebar stores the
 * command, builds the shared reason text block, sends clicks to the indexing schedule preferences
 * and fetches the extractor status each time the command mounts. UpdateStatus copies the reason
 * and pause type into static fields and passes the status to UpdateSidebarItemTo, which swaps the
 * icon, visibility and tooltip. The pause tooltips hold buttons that call the pause and resume API
 * and then close all tooltips. Because _reasonTextBlock is assigned before _sidebarIndexing, the
 * reason block exists whenever a tooltip is built.
 */
using System;
using System.Threading.Tasks;
using Mosaik.Core;
using Mosaik.Core.Shared;
using Mosaik.Schema;
using Tesserae;
using static TNT.T;

namespace Mosaik.FrontEnd.Components
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
    public static class SidebarBusyStatus
    {
        /// <summary>
        /// Last applied status. It starts as Completed, so an unforced Completed update received
        /// before any other status changes nothing.
        /// </summary>
        private static CurrentExtractingStatus _status = CurrentExtractingStatus.Completed;

        /// <summary>
        /// One shared text block that shows the status reason as HTML. UpdateStatus edits it in
        /// place, and it is reused inside whichever pause tooltip is built.
        /// </summary>
        private static TextBlock? _reasonTextBlock = null;
        /// <summary>
        /// Pause type from the latest status. In the Paused tooltip it chooses both the action
        /// button and the icon.
        /// </summary>
        private static ExtractionPauseType _pauseType = ExtractionPauseType.Unknown;

        /// <summary>
        /// Sidebar entry being driven. It stays null until UpdateOnSidebar runs, and until then
        /// only _status is recorded.
        /// </summary>
        private static SidebarCommand? _sidebarIndexing = null;

        /// <summary>
        /// Asks the API to pause extraction for the given number of minutes, then closes every
        /// tooltip so the pause menu does not stay open.
        /// </summary>
        private static async Task PauseFor(int minutes)
        {
            await API.Indexes.PauseExtraction(minutes);
            Tippy.HideAll();
        }

        private static async Task Resume()
        {
            await API.Indexes.ResumeExtraction();
            Tippy.HideAll();
        }

        /// <summary>
        /// Picks the Paused tooltip's action. A scheduled pause gets a button that opens the
        /// schedule preferences, a full manual pause gets a resume button, and any other pause type
        /// gets an empty component.
        /// </summary>
        private static IComponent PauseActionButton()
        {
            if (_pauseType == ExtractionPauseType.MANUAL_UNTIL_SCHEDULED_DATE)
            {
                return UI.Button()
                         .SetText("Edit Schedule")
                         .SetIcon(UIcons.Gear)
                         .Primary()
                         .OnClick(() =>
                         {
                             Router.Navigate(
                                 DefaultRoutes.Preferences.Open("file-indexing-schedule")
                             );
                             Tippy.HideAll();
                         });
            }
            else if (_pauseType == ExtractionPauseType.MANUAL_COMPLETELLY)
            {
                return UI.Button()
                         .SetText("Resume Indexing")
                         .SetIcon(UIcons.Play)
                         .Primary()
                         .OnClick(() =>
                         {
                             // Resume is not awaited, so the tooltips close at once rather than
                             // after the call finishes.
                             Resume().FireAndForget();
                             Tippy.HideAll();
                         });
            }

            return UI.Empty();
        }

        /// <summary>
        /// Maps the pause type to an icon. Unknown and any unlisted type fall through to Download.
        /// </summary>
        private static UIcons PauseTypeIcon()
        {
            if (_pauseType == ExtractionPauseType.MANUAL_UNTIL_SCHEDULED_DATE) return UIcons.Calendar;
            if (_pauseType == ExtractionPauseType.CHARGER_NOT_CONNECTED) return UIcons.Power;
            if (_pauseType == ExtractionPauseType.BATTERY_SAVING) return UIcons.Battery0;
            if (_pauseType == ExtractionPauseType.AUTO_CALL_ACTIVE) return UIcons.Phone;
            if (_pauseType == ExtractionPauseType.MANUAL_COMPLETELLY) return UIcons.Pause;
            if (_pauseType == ExtractionPauseType.SPECIAL_CASE) return UIcons.Hypnosis;

            return UIcons.Download;
        }

        /// <summary>
        /// Rebuilds the entry only when the status differs from the stored one or force is set. The
        /// new status is stored even while no command is attached, so UpdateOnSidebar can render it
        /// later by forcing.
        /// </summary>
        private static void UpdateSidebarItemTo(CurrentExtractingStatus newStatus, bool force = false)
        {
            if (_status == newStatus && !force) return;

            _status = newStatus;

            if (_sidebarIndexing is null) return;

            // SendingTermination is labelled as resuming, while TerminationRequested below is
            // labelled as pausing.
            if (newStatus == CurrentExtractingStatus.SendingTermination)
            {
                _sidebarIndexing!.Show()
                                 .SetIcon(UIcons.Rocket)
                                 .Tooltip(
                                     UI.TextBlock(t("Resuming file extraction..."))
                                    .Wrap()
                                    .Foreground(@"var(--tss-tooltip-foreground-color)")
                                    .WS()
                                   .TextCenter()
                                 );
            }
            else if (newStatus == CurrentExtractingStatus.TerminationRequested)
            {
                _sidebarIndexing!.Show()
                                 .SetIcon(UIcons.Rocket)
                                 .Tooltip(
                                     UI.TextBlock(t("Pausing file extraction..."))
                                    .Wrap()
                                    .Foreground(@"var(--tss-tooltip-foreground-color)")
                                    .WS()
                                   .TextCenter()
                                 );
            }
            else if (newStatus == CurrentExtractingStatus.Paused)
            {
                // Both helpers read _pauseType, so UpdateStatus sets it before calling this
                // method.
                var pauseIcon = PauseTypeIcon();
                var pauseActionButton = PauseActionButton();

                var tooltip =
                    UI.VStack()
                      .AlignItemsCenter()
                      .WS()
                      .Children(
                           pauseActionButton,
                           UI.HStack()
                            .PT(16)
                            .AlignItemsCenter()
                            .Children(
                                 UI.Icon(pauseIcon)
                                  .PR(8),
                                 _reasonTextBlock
                                !.Wrap()
                                !.Foreground(@"var(--tss-tooltip-foreground-color)")
                                !.WS()
                                !.TextCenter()
                             )
                            .PT(0)
                         );

                // Once the tooltip is mounted, its removal triggers a forced rebuild with the
                // current status. The next time the entry is hovered, the tooltip is therefore
                // built fresh from the latest pause type.
                tooltip.WhenMounted(() =>
                {
                    tooltip.WhenRemoved(() => UpdateSidebarItemTo(_status, true));
                });

                _sidebarIndexing!.Show()
                                 .SetIcon(UIcons.Play)
                                 .Tooltip(tooltip, true);
            }
            else if (newStatus == CurrentExtractingStatus.Pausable)
            {
                // Offers four pause lengths in minutes: 30, 120, 60*24 = 1440 for a day and
                // 60*24*7 = 10080 for a week. OnClickSpinWhile shows a spinner on the button while
                // PauseFor runs.
                var pauseOptions = 
                    UI.VStack()
                      .AlignItemsCenter()
                      .WS()
                      .Children(
                          UI.Button(t("Pause for 30 minutes"))
                          .SetIcon(Emoji.Blob)
                          .Primary()
                          .W(200)
                          .TextLeft()
                          .OnClickSpinWhile(() => PauseFor(30))
                          .NoWrap(),
                          
                          UI.Button(t("Pause for 2 hours"))
                          .SetIcon(Emoji.Three_quarters_full_battery)
                          .Primary()
                          .W(200)
                          .TextLeft()
                          .OnClickSpinWhile(() => PauseFor(120))
                          .NoWrap(),

                          UI.Button(t("Pause for a day"))
                          .SetIcon(Emoji.Calendar)
                          .Primary()
                          .W(200)
                          .TextLeft()
                          .OnClickSpinWhile(() => PauseFor(60 * 24))
                          .NoWrap(),

                          UI.Button(t("Pause for a week"))
                          .SetIcon(Emoji.Calendar_Week)
                          .Primary()
                          .W(200)
                          .TextLeft()
                          .OnClickSpinWhile(() => PauseFor(60 * 24 * 7))
                          .NoWrap(),

                          _reasonTextBlock
                         !.Wrap()
                         !.Foreground(@"var(--tss-tooltip-foreground-color)")
                         !.WS()
                         !.TextCenter()
                         !.PT(16)
                         
                      );

                // Same forced rebuild on removal as in the Paused case, so the options always show
                // the latest reason.
                pauseOptions.WhenMounted(() =>
                {
                    pauseOptions.WhenRemoved(() => UpdateSidebarItemTo(_status, true));
                });

                _sidebarIndexing!.Show()
                                 .SetIcon(UIcons.Pause)
                                 .Tooltip(pauseOptions, true);
            }
            else if (newStatus == CurrentExtractingStatus.Finishing)
            {
                _sidebarIndexing!.Show()
                                 .SetIcon(UIcons.Rocket)
                                 .Tooltip(UI.TextBlock(t("Finishing file extraction")).Wrap().Foreground(@"var(--tss-tooltip-foreground-color)").WS().TextCenter());
            }
            else
            {
                // Any other status, including Completed, collapses the entry and shows the
                // all-processed tooltip.
                _sidebarIndexing!.Collapse()
                                 .SetIcon(UIcons.Checked)
                                 .Tooltip(UI.TextBlock(t("All files have been processed")).Wrap().Foreground(@"var(--tss-tooltip-foreground-color)").WS().TextCenter());
            }
        }

        /// <summary>
        /// Does nothing while App.IsHidden is true, so statuses received then are dropped. A null
        /// status is treated as Completed with an empty reason and an Unknown pause type. The
        /// reason and pause type are set before UpdateSidebarItemTo so that the rebuilt tooltip
        /// shows them.
        /// </summary>
        internal static void UpdateStatus(DesktopExtractorStatus? status, bool force = false)
        {
            if (!App.IsHidden)
            {
                if (status is not null)
                {
                    // The reason is assigned as HTML, so any markup in ExtractingStatusReason is
                    // rendered rather than shown as text.
                    if (_reasonTextBlock is not null) _reasonTextBlock.HTML = status.ExtractingStatusReason;
                    _pauseType = status.ExtractionPauseType;
                    UpdateSidebarItemTo(status.CurrentExtractingStatus, force);
                }
                else
                {
                    if (_reasonTextBlock is not null) _reasonTextBlock.HTML = "";
                    _pauseType = ExtractionPauseType.Unknown;
                    UpdateSidebarItemTo(CurrentExtractingStatus.Completed, force);
                }
            }
        }

        /// <summary>
        /// Binds a new sidebar command and creates a fresh reason block with a default paused
        /// message. This replaces the block held by any earlier command.
        /// </summary>
        internal static void UpdateOnSidebar(SidebarCommand sidebarIndexing)
        {
            _reasonTextBlock = UI.TextBlock(t("Content indexing is paused"))
                                .Wrap()
                                .Foreground(@"var(--tss-tooltip-foreground-color)")
                                .WS()
                                .TextCenter();

            _pauseType = ExtractionPauseType.Unknown;
            _sidebarIndexing = sidebarIndexing;

            _sidebarIndexing
               .OnClick((b, e) => Router.Navigate(DefaultRoutes.Preferences.Open("file-indexing-schedule")));

            // Forced so the new command shows the last recorded status even when that status has
            // not changed.
            UpdateSidebarItemTo(_status, true);

            // Each mount fetches the status on a background task and applies it with force, so the
            // entry refreshes even if the status is unchanged.
            sidebarIndexing.WhenMounted(() => Task.Run(async () =>
            {
                var status = await API.Extractor.GetDesktopExtractorStatus();
                
                UpdateStatus(status, true);
            }).FireAndForget());
        }
    }
}
