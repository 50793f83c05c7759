/*
 * A tutorial-style modal wraps UploadModalContent for general uploads and for uploads scoped to a
 * team group or a user-defined space. Each Show variant first re-initialises the content for its
 * target, then sets the title and help text, and then shows the modal. The content reports each
 * upload through a callback that turns off light dismiss and records that something was uploaded.
 * Pressing Done invokes the content's OnClose only after such an upload. Files dropped from
 * outside can be forwarded into the content.
 */
using H5;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using Tesserae;
using static TNT.T;
using static H5.Core.dom;

namespace Mosaik.Components
{
    public class UploadModal
    {
        readonly TutorialModal _modal;
        UploadModalContent _content;

        /// <summary>
        /// This flag stays true for the life of the instance once any upload has been reported.
        /// </summary>
        bool _uploadedAny = false;

        public UploadModal()
        {
            // The lambda reads _modal when it runs, which is after the constructor has assigned
            // the field below.
            _content = new UploadModalContent(() =>
            {
                _modal.NoLightDismiss();
                _uploadedAny = true;
            });

            _modal = UI.TutorialModal();

            var done = UI.Button(t("Done")).Primary().OnClick(() =>
            {
                _modal.Hide();

                if (_uploadedAny)
                {
                    _content.OnClose?.Invoke();
                }
            });

            _modal.SetTitle(_content.Title)
                .SetHelpText(_content.HelpText)
                .SetImage(_content.ImageRendered, 0.px())
                .SetFooterCommands(done)
                .ContentPadding("0px")
                .SetContent(_content.Content)
                .H(600.px()).W(900.px());
        }

        public void Show()
        {
            // Init runs before the title is read, so the title and help text reflect the content's
            // general state.
            _content.Init();

            _modal.SetTitle(_content.Title).SetHelpText(_content.HelpText);

            this._modal.Show();
        }

        internal void ShowForGroup(GroupNode group, Action onClose)
        {
            _content.InitForGroup(group);

            // Title and help text are replaced here; Show restores the general wording for later
            // displays.
            _modal.SetTitle(t($"Upload files to team {Team.ToTeamDisplayName(group.Name)}")).
                SetHelpText(t("Files uploaded to a team can only be seen by you and other team members."));

            // The group's onClose is only invoked if an upload happened before Done is pressed.
            _content.OnClose = onClose;
           
            this._modal.Show();
        }

        internal void ShowForSpace(UID.UID128 spaceUID, UserDefinedSpaceMetadata space, Action onClose)
        {
            // The space is initialised before the title is read, and the title is taken from the
            // space's DisplayName.
            _content.InitForSpace(spaceUID, space);

            _modal.SetTitle(t($"Upload files to space {space.DisplayName}")).
                SetHelpText(t("Files uploaded to a space are aways public."));

            _content.OnClose = onClose;

            this._modal.Show();
        }

        public void AddFileDropItems(List<File> fileDropItems)
        {
            _content.AddItems(fileDropItems);
        }
    }
}
