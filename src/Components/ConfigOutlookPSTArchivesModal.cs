/*
 * Builds a modal that lists email archive spaces and lets the user add or remove them. While the
 * modal is mounted it observes the shared space collection, and each change rebuilds the modal's
 * content and footer from the current space metadata. With no archive spaces it shows an empty
 * state with a file-select button. Otherwise it shows one card per archive, each with a task
 * status widget and a remove button. Adding goes through the desktop file selector under Electron
 * and otherwise triggers the desktop app download.
 */
using H5;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UID;

using Mosaik.Schema;

using TNT;
using Mosaik.API;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Views;
using Mosaik.FrontEnd.Components;
using Tesserae;

namespace Mosaik.Components
{
    public class ConfigOutlookPSTArchivesModal 
    {
        readonly TutorialModal _modal;
        public ConfigOutlookPSTArchivesModal()
        {
            _modal = UI
                .TutorialModal()
                .SetTitle(T.t("Email Archives"))
                .SetHelpText(T.t("You can add email archives (.pst or .mbox files) to make them searchable. Once added, they will appear under Mail."), false)
                .SetImageSrc("./assets/img/icons/email.svg", 16.px())
                .LightDismiss()
                .W(1000.px());

            // The subscription is tied to mount and removal, so the observer only rebuilds content
            // while the modal is on screen and stops once it is taken off the page.
            _modal.Render().WhenMounted(() => 
            {
                SpacesView.Spaces.Observe(LoadExistingInBackground);
                _modal.Render().WhenRemoved(() =>
                {
                    SpacesView.Spaces.StopObserving(LoadExistingInBackground);
                });
            });
        }

        /// <summary>
        /// The observer callback is synchronous, so it starts the async rebuild without awaiting
        /// it.
        /// </summary>
        void LoadExistingInBackground(IReadOnlyDictionary<UID128, ISpaceMetadata> spacesDict) => LoadExistingAsync(spacesDict).FireAndForget();
        async Task LoadExistingAsync(IReadOnlyDictionary<UID128, ISpaceMetadata> spacesDict)
        {
            var spaces = spacesDict.Values;
            // Empty-state branch: when no space is an email archive (including an empty
            // dictionary), content and footer are replaced and the method returns early, so the
            // list rendering below never runs.
            if ( spaces.Any(s => s is EmailArchiveSpaceMetadata) == false)
            {
                _modal.SetContent
                (
                    UI.VStack().S().JustifyContent(ItemJustify.Center).AlignCenter().AlignItemsCenter().Children
                    (
                        UI.TextBlock(T.t("You can add email archives (.pst or .mbox files) to make them searchable. Once added, they will appear under Mail.")).Secondary().PB(16).NoWrap(),
                        UI.Button(T.t("Select File")).Primary().OnClickSpinWhile
                        (
                            async () =>
                            {
                                // The native file selector is only called under Electron; in a
                                // browser the same button triggers the desktop app download
                                // instead.
                                if(ElectronBridge.IsRunningOnElectron())
                                {
                                    await API.Desktop.OpenFileSelector(FileSelectorType.PSTMBOXArchive);
                                }
                                else 
                                {
                                    ConnectedApps.TriggerDesktopAppDownload();
                                }
                            }
                        )
                    )
                );

                _modal.SetFooterCommands
                (
                    UI.HStack().WS().JustifyContent(ItemJustify.End).Children
                    (
                        UI.Button(T.t("Close")).OnClick(Close)
                    )
                );

                return;
            }
            
            // The list branch builds one card per archive. OfType repeats the Where filter but
            // also casts, giving typed access to TaskUID, DisplayName and FullPath.
            _modal.SetContent
            (
                UI.VStack()
                    .HS()
                    .ScrollY()
                    .Children
                    (
                        spaces
                        .Where(s => s is EmailArchiveSpaceMetadata)
                        .OfType<EmailArchiveSpaceMetadata>()
                        .Select
                        (
                            e =>
                            {
                                // The status widget follows the archive's background task by its
                                // TaskUID and is embedded in the card rather than shown elsewhere.
                                var status = new DataTaskStatus(e.TaskUID, DataTaskStatus.DataTaskStatusUILocation.Embedded, 8);
                                status.OnUpdate(status =>
                                {
                                    // When the task reports full progress (Progress equal to 1),
                                    // the whole list is rebuilt one second later from the latest
                                    // Spaces value. That rebuild creates fresh status widgets for
                                    // every archive.
                                    if (status.Progress == 1)
                                        H5.Core.dom.window.setTimeout((_) => LoadExistingAsync(SpacesView.Spaces.Value).FireAndForget(), 1000);
                                });

                                // Var hands the created button back through removeBtn so the click
                                // handler can turn that same button into a spinner. The card
                                // itself stays until the list is next rebuilt.
                                Button removeBtn = null;
                                var removeButton = UI
                                    .Button()
                                    .SetIcon(UIcons.cross_circle, "var(--tss-danger-background-color)")
                                    .Var(out removeBtn)
                                    .OnClick(() => 
                                    {
                                        // The disconnect call is not awaited, so the spinner
                                        // appears straight away regardless of how long the request
                                        // takes.
                                        API.DataSources.DisconnectUser(e.TaskUID);
                                        removeBtn.ToSpinner();
                                    })
                                    .Tooltip(T.t("Remove from app"));

                                return UI.Card
                                (
                                    UI.HStack()
                                        .WS()
                                        .AlignItemsCenter()
                                        .Children
                                        (
                                            UI.Icon(UIcons.folder),
                                            UI.TextBlock(e.DisplayName).TextCenter().PL(8.px()).Tooltip(e.FullPath),
                                            UI.Empty().Grow(1).W(1),
                                            status.MaxWidth(250.px()),
                                            removeButton
                                        )
                                )
                                .Compact().NoAnimation();
                            }
                        ).ToArray()
                    )
                );
            // With archives present, the footer offers the same Electron-or-download add behavior
            // as the empty state, next to Close.
            _modal.SetFooterCommands
            (
                UI.HStack().WS().JustifyContent(ItemJustify.End).Children
                (
                    UI.Button(T.t("Add")).SetIcon(UIcons.file_add).Primary().OnClickSpinWhile
                    (
                        async () =>
                        {
                            if (ElectronBridge.IsRunningOnElectron())
                            {
                                await API.Desktop.OpenFileSelector(FileSelectorType.PSTMBOXArchive);
                            }
                            else 
                            {
                                ConnectedApps.TriggerDesktopAppDownload();
                            }
                        }
                    ),
                    UI.Button(T.t("Close")).OnClick(Close)
                )
            );            
        }

        public void Show()
        {
            _modal.Show();
        }
        
        /// <summary>
        /// Close only hides the modal; LightDismiss set in the constructor also lets a click
        /// outside it close it.
        /// </summary>
        void Close() => _modal.Hide();
    }
}
