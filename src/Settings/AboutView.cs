/*
 * Builds the About settings page from three stacked setting areas: product, version and legal
 * information; admin-only maintenance controls; and a storage-encryption status. The constructor
 * builds all three once and keeps the composed page in a field, and Render only hands back that
 * page's element. The maintenance controls either ask for confirmation and then post a graph
 * request (stopandstore or store), or fetch thread stacks and show them in a modal. A section that
 * does not apply returns an empty component rather than being left out, so the page is always
 * given three children.
 */
using H5;
using System;
using System.Runtime.CompilerServices;
using TNT;

using Tesserae;
using Tesserae.HTML;
using static Tesserae.UI;

using Mosaik.Core;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Core;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using static H5.Core.dom;
using Mosaik.Components;
using Mosaik.FrontEnd.Desktop;

namespace Mosaik.Settings
{
    /// <summary>
    /// Settings component whose whole layout is fixed at construction; rendering again returns the
    /// same prebuilt content.
    /// </summary>
    class AboutView : IComponent
    {
        /// <summary>
        /// Built once in the constructor, so CurrentUser.IsAdmin and App.IsDesktopApp are read when
        /// the view is created, not each time it renders.
        /// </summary>
        readonly IComponent _content;

        public AboutView()
        {
            // Argument order sets on-screen order: About first, then Maintenance, then Storage.
            _content = UI.SettingsPage(
                CreateAbout(),
                CreateMaintenanceView(),
                CreateStorage()
            );
        }

        /// <summary>
        /// Returns an empty component in the desktop app. Otherwise it shows a deferred button
        /// whose look depends on whether Graph reports the storage as encrypted.
        /// </summary>
        IComponent CreateStorage()
        {
            if (App.IsDesktopApp)
                return UI.Empty();

            return UI.SettingArea(
                T.t("Storage"),
                Defer(async () => await Graph.IsEncrypted() ? Class( Button("").SetText(T.t("Storage Encryption Active")),
                                                                      "disable-pointer-events" )
                                                            : Button("")
                                                               .SetText(T.t("Enable Storage Encryption"))
                                                               .SetIcon(T.far.shield_check, "", TextSize.Small, UIconsWeight.Regular, true)
                                                               .Tooltip(T.t("Click to open the documentation on how to enable storage encryption"))
                                                               .OnClick(() => ElectronBridge.OpenNewWindow("https://docs.example/security/encryption", true))
                )
            );
        }

        IComponent CreateAbout()
        {
            // Both version buttons start as raw placeholders. If reading the versions throws or
            // the server version is blank, the version row shows only its Version label.
            IComponent serverButton = UI.Raw();
            IComponent frontendButton = UI.Raw();
            // Any exception while reading the versions is swallowed, so a failure here never stops
            // the About section from building.
            try
            {
                var buildNumber = App.InterfaceSettings.ServerVersion;
                // Prefixed so the copied text tells the two versions apart. For example, server
                // "2.1" and assembly "3.0" copy as "2.1\nFront End: 3.0".
                string frontEndNumber = "Front End: " + typeof(AboutView).Assembly.GetVersion();

                // Both buttons depend on the server version alone, so a blank server version also
                // hides the front-end version.
                if ( !string.IsNullOrWhiteSpace(buildNumber) )
                {
                    serverButton = UI.Button(buildNumber).OnClick(() =>
                    {
                        // Both buttons copy the same two-line text, so clicking either one gives
                        // support the server and front-end versions together.
                        ElectronBridge.CopyToClipboard(buildNumber + "\n" + frontEndNumber, true);
                    });
                    frontendButton = UI.Button(frontEndNumber).OnClick( () =>
                    {
                        ElectronBridge.CopyToClipboard(buildNumber + "\n" + frontEndNumber, true);
                    });
                }
            }
            catch { }

            var aboutContent = UI.SplitView().NotResizable().LeftIsSmaller(160.px())
                .Left(
                   UI.Stack(Stack.Orientation.Vertical).MinHeight(160.px()).AlignItemsCenter().S().JustifyContent(ItemJustify.Center)
                      .Children(
                          new Mosaik.Components.Logo(128, true)
                      ),
                    ""
               )
               .Right(
                   UI.VStack().WS()
                            .Children(
                                  UI.Button(T.t($"Copyright {DateTime.UtcNow.Year} Northwind Labs Ltd, All Rights Reserved")).Class("disable-pointer-events"),
                                  UI.Button("Licensed to " + App.LicensedTo).Class("disable-pointer-events"),
                                  UI.HStack().AlignItemsCenter()
                                    .Children(
                                        UI.Button(T.t("Version")).Class("disable-pointer-events"),
                                        serverButton,
                                        frontendButton
                                    ),
                                  If(App.IsDesktopApp,
                                    () => UI.HStack().Children(
                                        UI.Button(T.t("Terms of Service")).NoWrap().OnClick(() => ElectronBridge.OpenNewWindow(DocsLinks.TermsOfService, true)),
                                        UI.Button(T.t("Privacy Policy")).NoWrap().OnClick(() => ElectronBridge.OpenNewWindow(DocsLinks.PrivacyPolicy, true)),
                                        UI.Button(T.t("EULA")).NoWrap().OnClick(() => AboutViewHelper.ShowLegalAsModal(T.t("EULA"), "eula").FireAndForget()),
                                        UI.Button(T.t("External Licenses")).NoWrap().OnClick(() => AboutViewHelper.ShowCreditsModal())
                                    ),
                                    () => UI.HStack().Children(
                                        UI.Button(T.t("Terms of Service")).NoWrap().OnClick(() => AboutViewHelper.ShowLegalAsModal(T.t("Terms of Service"), "terms-of-service").FireAndForget()),
                                        UI.Button(T.t("Privacy Policy")).NoWrap().OnClick(() => AboutViewHelper.ShowLegalAsModal(T.t("Privacy Policy"), "privacy-policy").FireAndForget()),
                                        UI.Button(T.t("EULA")).NoWrap().OnClick(() => AboutViewHelper.ShowLegalAsModal(T.t("EULA"), "eula").FireAndForget()),
                                        UI.Button(T.t("External Licenses")).NoWrap().OnClick(() => AboutViewHelper.ShowCreditsModal())
                                    )
                                   )
                            ),
                    ""
               );

            // Wraps the split layout under the About heading.
            var aboutView = UI.SettingArea(
                T.t("About"),
                aboutContent
            );

            return aboutView;
        }

        /// <summary>
        /// Non-admins get an empty component, so none of the shutdown, snapshot or thread-dump
        /// controls exist for them.
        /// </summary>
        IComponent CreateMaintenanceView()
        {
            if (!CurrentUser.IsAdmin)
                return UI.Empty();

            // Shutdown is styled Danger and Snapshot is styled Primary. Each one only opens a
            // confirmation dialog; nothing is sent until the user confirms.
            var btnShutdown = UI.Class(UI.Button(T.t("Shutdown Workspace")), "maintenance-button")
                                    .SetIcon(T.far.door_open)
                                    .NoWrap()
                                    .Danger()
                                    .OnClick(() => ShowShutdownConfirm());
            var btnSnapshot = UI.Class(UI.Button(T.t("Snapshot Workspace")), "maintenance-button")
                                    .SetIcon(T.far.hard_drive)
                                    .NoWrap()
                                    .Primary()
                                    .OnClick(() => ShowSnapshotConfirm());
            // OnClickSpinWhile keeps the button spinning while the awaited thread-dump request and
            // modal setup run.
            var btnDumpThreads = UI.Class(UI.Button(T.t("View Thread Stacks")), "maintenance-button")
                                    .SetIcon(T.far.layer_group)
                                    .NoWrap()
                                    .Primary()
                                    .OnClickSpinWhile(async () =>
                                    {
                                        // GETs graph/dump-threads and deserializes it as a
                                        // read-only array of ClrThreadInfo.
                                        var stacks = await REQ.New("graph", "dump-threads").GetAsync<ReadOnlyArray<ClrThreadInfo>>();

                                        // NoLightDismiss means clicking outside does not close the
                                        // modal; the close button is the way out. It takes 80% of
                                        // the viewport in each direction.
                                        var dlg = UI.Modal($"Thread Stacks")
                                                   .NoLightDismiss()
                                                   .W(80.vw())
                                                   .H(80.vh())
                                                   .ShowCloseButton();

                                        // The stacks are re-serialized as indented JSON into a
                                        // read-only text area stretched to fill the modal, so they
                                        // can be read and copied but not edited.
                                        dlg.Content(UI.TextArea(JsonConvert.SerializeObject(stacks, Formatting.Indented)).S().ReadOnly());
                                        dlg.Show();
                                    });

            // Shows a pause icon on the shutdown button while hovering it
            btnShutdown.Render().onmouseenter += (MouseEvent e) =>
            {
                // Set on the rendered element's mouseenter. The leave handler below restores
                // door_open, matching the icon given at creation.
                btnShutdown.SetIcon(T.far.pause);
            };
            btnShutdown.Render().onmouseleave += (MouseEvent e) =>
            {
                btnShutdown.SetIcon(T.far.door_open);
            };

            // Three equal columns, each holding a button above a small centered description of
            // what it does.
            var maintenanceContent = UI.Grid(1.fr(), 1.fr(), 1.fr()).WS().PT(8).PB(16)
                                        .Children(
                                            UI.VStack()
                                                .WS()
                                                .AlignItemsCenter()
                                                .Children(
                                                    btnShutdown,
                                                    UI.TextBlock(T.t("Persist all data and shutdown the workspace. If you have auto-restart configured, the workspace will restart afterwards.")).WS().XSmall().TextCenter()
                                                ),
                                            UI.VStack()
                                                .WS()
                                                .AlignItemsCenter()
                                                .Children(
                                                    btnSnapshot,
                                                    UI.TextBlock(T.t("Persist all in-memory data. The workspace will be unavailable while the snapshot is performed.")).WS().XSmall().TextCenter()
                                                ),
                                            UI.VStack()
                                                .WS()
                                                .AlignItemsCenter()
                                                .Children(
                                                    btnDumpThreads,
                                                    UI.TextBlock(T.t("Take a snapshot of the current execution stack of all threads. The workspace might be unresponsive for a few moments.")).WS().XSmall().TextCenter()
                                                )
                                        );

            // Wraps the maintenance grid under the Maintenance heading.
            var maintanceView = UI.SettingArea(
                T.t("Maintenance"),
                maintenanceContent
            );

            return maintanceView;
        }

        /// <summary>
        /// Returns this instance as a HTML element.
        /// </summary>
        public H5.Core.dom.HTMLElement Render()
        {
            // Returns the element of the page built in the constructor; nothing is rebuilt here.
            return _content.Render();
        }

        /// <summary>
        /// Internal and static, so it can be opened without an AboutView instance. Choosing No runs
        /// an empty action and only closes the dialog.
        /// </summary>
        internal static void ShowShutdownConfirm()
        {
            UI.Dialog(T.t("Shutdown Server"), true)
                    .Content(UI.TextBlock(T.t("Do you really want to shutdown the server?\nThis site will not be available while the server is offline!")).Small())
                    .YesNo(
                        () =>
                        {
                            // The stopandstore post is started without awaiting, so the success
                            // alert appears right after sending rather than after the server
                            // replies.
                            REQ.New("graph", "stopandstore").PostAsync().FireAndForget();
                            Alert.Success("Restart server", T.t("Server will shutdown now - This site will only be available again once the server is back online!"));
                        },
                        () => { },
                        b2 => b2.SetText(T.t("Shutdown")).SetIcon("fal fa-hand-paper").Danger(),
                        b2 => b2.SetText(T.t("Cancel")).SetIcon("fal fa-times")
                    );
        }

        /// <summary>
        /// Same dialog pattern as shutdown, but confirming posts graph/store instead.
        /// </summary>
        internal static void ShowSnapshotConfirm()
        {
            UI.Dialog(T.t("Snapshot Server"), true)
                    .Content(UI.TextBlock(T.t("Do you really want to perform a snapshot?\nThis site will not be available while the server is performing the snapshot!")).Small())
                    .YesNo(
                        () =>
                        {
                            // Also not awaited, so the alert says the request was accepted before
                            // any server response arrives.
                            REQ.New("graph", "store").PostAsync().FireAndForget();
                            Alert.Success(T.t("Snapshot requested"), T.t("The server accepted your request and will perform a snapshot - This site will only be available again once the server finishes the snapshot!"));
                        },
                        () => { },
                        b2 => b2.SetText(T.t("Take Snapshot")).SetIcon("fal fa-hand-paper").Danger(),
                        b2 => b2.SetText(T.t("Cancel")).SetIcon("fal fa-times")
                    );
        }
    }
}
