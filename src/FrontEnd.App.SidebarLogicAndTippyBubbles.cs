/*
 * Handles the changelog highlight and the changelog viewer for the sidebar. HasNewChangelogEntries
 * fetches the changelog and the user's preferences, and when an entry is newer than the last-seen
 * date it styles the help and what's-new buttons as primary, then resets them after an hour.
 * ShowChangelog pages through entries in a modal, tracks the newest date viewed, and on close
 * writes that date into the preferences and resets the buttons. SidebarLogicAndTippyBubbles resets
 * the welcome page state before each URL change.
 */
using Mosaik.FrontEnd.AppSystem;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mosaik.Core.Shared;
using Mosaik.API;
using Mosaik.Schema;

using static H5.Core.dom;

using Tesserae;
using TNT;
using Mosaik.Helpers;
using System.Linq;
using System;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Code for the left sidebar used in the web UI</summary>
        public static partial class Sidebar
        {
            /// <summary>
            /// Registers the welcome-page reset to run on every URL change the router announces.
            /// </summary>
            static void SidebarLogicAndTippyBubbles()
            {
                // toggle flag when logging in or reloading to other sites
                Router.Current.OnBeforeUrlChanged.Sub(w =>
                {
                    WelcomePage.ResetState();
                });
            }

            // like a cache, but with ram memory and a single item at a time
            static WebsiteChangelog _cachedChangeLog;
            /// <summary>
            /// Holds the id returned by setTimeout for the hourly reset of the button highlight.
            /// </summary>
            static double _cachedChangeLogTimeout;

            static async Task HasNewChangelogEntries()
            {
                // Without an auth token nothing is fetched and the buttons keep whatever style
                // they have.
                if (!string.IsNullOrWhiteSpace(CurrentUser.AuthToken)) // if not logged in, stop
                {
                    // Each call overwrites the cached changelog, so only the latest fetch is kept.
                    _cachedChangeLog = await API.Desktop.GetChangelog();

                    var preferences = await API.User.GetPreferences();

                    // A single present entry dated after LastSeenChangelog is enough to highlight;
                    // if every entry is on or before that date, the buttons are set back to
                    // default.
                    if (_cachedChangeLog.Present.Any(e => e.Date > preferences.LastSeenChangelog))
                    {
                        _helpButton?.Primary();
                        _helpButton?.Tooltip(T.t("Check out what's new"));
                        _whatsNewButton?.Primary();
                    }
                    else
                    {
                        _helpButton?.Default();
                        _helpButton?.Tooltip(T.t("Help and more"));
                        _whatsNewButton?.Default();
                    }

                    // After an hour the buttons go back to default whether or not the changelog
                    // was opened; the tooltip then reads "Help", not the "Help and more" set
                    // above.
                    _cachedChangeLogTimeout = window.setTimeout((e) =>
                    {
                        _helpButton?.Default();
                        _helpButton?.Tooltip(T.t("Help"));
                        _whatsNewButton?.Default();
                    }, 3600000 /* an hour */);
                }
            }

            /// <summary>Shows the changelog entries one at a time and remembers when the user last saw them</summary>
            static void ShowChangelog(List<WebsiteChangelogEntry> items, UserPreferencesShared preferences)
            {
                // maxSeen starts at the stored last-seen value and only moves forward as
                // later-dated entries are shown, so paging back never lowers it.
                var maxSeen = preferences.LastSeenChangelog;
                var showing = new SettableObservable<IComponent>(UI.Empty());
                // Index of the displayed entry; setting it runs the observer below, which builds
                // the page for that index.
                var current = new SettableObservable<int>(0);

                // Each index change creates fresh previous and next buttons and a new page
                // component, then swaps the page into showing.
                current.Observe(c =>
                {
                    var previous = UI.Button("").SetIcon(UIcons.AngleLeft).H(60);
                    var next = UI.Button("").SetIcon(UIcons.AngleRight).H(60);

                    // An out-of-range index leaves showing unchanged, so with an empty list the
                    // modal keeps the initial empty component.
                    if (c < 0 || c >= items.Count) return;

                    var changelog = items[c];

                    // An entry without a date never advances maxSeen; a null maxSeen is replaced
                    // by the first dated entry viewed.
                    if (changelog.Date.HasValue && (maxSeen is null || changelog.Date > maxSeen))
                    {
                        maxSeen = changelog.Date.Value;
                    }

                    var rendered = UI.VStack().NoShrink().W(700).AlignItemsCenter().PB(32).PT(32);

                    // Without an image the arrows sit beside the title row; with an image they sit
                    // beside the image and the title moves to a row of its own.
                    if (string.IsNullOrEmpty(changelog.Image))
                    {
                        rendered.Children(
                            UI.HStack().PB(16).WS().AlignItemsCenter().Children(
                                previous,
                                UI.HStack().AlignItemsCenter().Children(
                                    UI.TextBlock(changelog.Title).Medium().SemiBold().NoWrap(),
                                    UI.TextBlock(string.IsNullOrWhiteSpace(changelog.Tag) ? T.t("New") : changelog.Tag).Class("changelog-tag"),
                                    UI.Empty().W(10).Grow(),
                                    UI.Button(T.t("Learn more")).SetIcon(UIcons.ArrowUpRightFromSquare).OnClick(() => ElectronBridge.OpenNewWindow(changelog.Link, true))
                                ).W(10).Grow(),
                                next),
                            UI.TextBlock(FixLineBreaks(changelog.Body ?? "")).PT(16).Secondary().Ellipsis().BreakSpaces().PL(48).PR(48));
                    }
                    else
                    {
                        rendered.Children(
                            UI.HStack().PB(16).WS().AlignItemsCenter().Children(
                                previous,
                                UI.Image(changelog.Image).Class("changelog-image").Contain().HS().W(10).Grow(),
                                next),
                            UI.HStack().AlignItemsCenter().WS().PL(48).PR(48).Children(
                                UI.TextBlock(changelog.Title).Medium().SemiBold().NoWrap(),
                                UI.TextBlock(string.IsNullOrWhiteSpace(changelog.Tag) ? T.t("New") : changelog.Tag).Class("changelog-tag"),
                                UI.Empty().W(10).Grow(),
                                UI.Button(T.t("Learn more")).SetIcon(UIcons.ArrowUpRightFromSquare).OnClick(() => ElectronBridge.OpenNewWindow(changelog.Link, true))),
                            UI.TextBlock(FixLineBreaks(changelog.Body ?? "")).PT(16).Secondary().Ellipsis().BreakSpaces().PL(48).PR(48));
                    }

                    // Arrows fade at the ends of the list; with one entry both fade.
                    if (c == items.Count - 1) next.Fade();
                    else next.Show();

                    if (c == 0) previous.Fade();
                    else previous.Show();

                    // The page is inserted faded and shown 250 ms later, so every page change
                    // fades in.
                    showing.Value = rendered.Fade();
                    window.setTimeout((e) => rendered.Show(), 250);

                    // The handlers capture c, so each click moves exactly one entry away from the
                    // page that was built.
                    previous.OnClick(() => current.Value = c - 1);
                    next.OnClick(() => current.Value = c + 1);
                });

                // DeferSync re-renders the modal content whenever showing receives a new page.
                UI.Modal().Content(UI.DeferSync(showing, s => s)).OnHide(m =>
                {
                    // Closing the dialog marks the viewed entries as seen and clears the highlight on the
                    // buttons.
                    preferences.LastSeenChangelog = maxSeen;
                    // The save is not awaited. The preferences object is changed in place, so the
                    // caller's instance also holds the new date.
                    API.User.SetPreferences(preferences).FireAndForget();
                    _helpButton?.Default();
                    _helpButton?.Tooltip(T.t("Help"));
                    _whatsNewButton?.Default();
                }).Show();
            }
        }
    }
}
