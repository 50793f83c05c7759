/*
 * Builds the modal dialogs for creating a user space and for changing an existing space's name and
 * icon, each with a name box, an emoji icon picker and a primary button. Both keep the chosen icon
 * in a local variable that the picker callback overwrites and the save path reads at click time.
 * Creating goes through SaveNewSpace, which creates the space on the server, runs the caller's
 * callback, reloads the spaces list, optionally navigates or opens the upload dialog, then hides
 * the modal. Editing goes through UpdateSpace, which changes the passed metadata in place and
 * sends it without waiting for the result.
 */
using System;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.FrontEnd.Components;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Components
{
    public class SpaceEditorModal
    {
        /// <summary>
        /// Shows the create dialog. onCreate runs after the server has assigned the new space's
        /// UID. onCancel runs when the modal closes, unless creation succeeded first. navigateAfter
        /// and uploadAfter choose what happens once the space exists; both can be true.
        /// </summary>
        public static void NewSpaceModal(Func<UserDefinedSpaceMetadata, Task> onCreate = null, Action onCancel = null,
            bool navigateAfter = true, string initialName = null, bool uploadAfter = false)
        {
            // initialName pre-fills the box, so a caller can offer a suggested name that the user
            // still confirms.
            var name = SimpleModal.BigTextBox(T.t("My space"),initialName);
            string selectedIcon = "ec ec-open-file-folder";

            // The starting icon must match the default stored in selectedIcon, so a user who never
            // opens the picker saves the icon that is shown.
            var icon = SimpleModal.BigIconSelect(selectedIcon);
            var validator = UI.Validator();

            // Whitespace-only names fail validation, and the validator's state drives the Create
            // button's enabled flag through the handler below.
            name.Validation(tb => string.IsNullOrWhiteSpace(tb.Text) ? T.t("Give your space a name") : null, validator);
            name.MaxLength = 100;

            icon.OnClick(() =>
            {
                // The picker is anchored to the icon's rendered element, and the chosen emoji is
                // written back both to the visible icon and to the captured selectedIcon variable.
                EmojiSelector.ShowAsTooltip(icon.Render(), selected =>  
                {
                    // this needs to be outside the render scope
                    icon.SetIcon("tss-fontsize-xxlarge ec " + selected.ToString(),"",false);
                    // Only "ec " plus the emoji class is stored; the size class used for display
                    // is not saved with the space.
                    selectedIcon = "ec " + selected.ToString();
                });
            });

            var modal = SimpleModal.Modal(SimpleModal.Header("Create a new Space".t()));

            // The name is trimmed and selectedIcon is read when the button is clicked, not when
            // the button is built, so later edits and picks are included.
            var btnCreate = UI.Button("Create".t())
                              .Primary()
                              .OnClickSpinWhile(() => SaveNewSpace(onCreate,navigateAfter, uploadAfter, name.Text.Trim(), selectedIcon,
                                       () =>
                                       {
                                           // Clearing the captured onCancel makes the OnHide
                                           // handler below a no-op, so a successful create never
                                           // runs the caller's cancel action.
                                           onCancel = null; // we don't want to clear the daemon monitor thing
                                           modal.Hide();
                                       }));

            name.OnKeyUp((_, ke) =>
            {
                if (ke.key == "Enter")
                {
                    if (!validator.IsValid) return;
                    // Raising the button's own click sends Enter through the same spinner and save
                    // path as a mouse click.
                    btnCreate.RaiseOnClick(new MouseEvent(null));
                }
                else if (ke.key == "Escape") modal.Hide();
            });

            validator.OnValidation(v => btnCreate.IsEnabled = v == ValidationState.Valid);
            // Runs validation once up front, so an empty initial name starts with Create disabled.
            validator.Revalidate();

            modal.Content(SimpleModal.ContentStack()
                                     .Children(UI.HStack()
                                                 .WS()
                                                 .AlignItemsCenter()
                                                 .Children(icon,
                                                           name),
                                               UI.HStack()
                                                 .PT(48)
                                                 .WS()
                                                 .JustifyContent(ItemJustify.Between)
                                                 .AlignItemsCenter()
                                                 .Children(btnCreate,
                                                           UI.Button("Cancel".t()).OnClick(() => modal.Hide()))));

            // Fires on every kind of close, including Cancel, Escape and the hide after a
            // successful save; the last case is suppressed by the null assignment above.
            modal.OnHide(_ => onCancel?.Invoke());
            modal.Show();
        }		
        /// <summary>
        /// Shows the edit dialog for an existing space, pre-filled with its current name and icon.
        /// </summary>
        public static void EditSpaceModal(UserDefinedSpaceMetadata space,  ReadOnlyArray<SpaceContent> spaceContent)
        {
            var name = SimpleModal.BigTextBox("My awesome space".t(),space.DisplayName);
            var validator = UI.Validator();

            name.Validation(tb => string.IsNullOrWhiteSpace(tb.Text) ? T.t("Give your space a name") : null, validator);
            name.MaxLength = 100;

            var icon = SimpleModal.BigIconSelect(space.Icon);

            string selectedIcon = space.Icon;

            icon.OnClick(() =>
            {
                EmojiSelector.ShowAsTooltip(icon.Render(), selected =>  
                {
                    // this needs to be outside the render scope
                    icon.SetIcon("tss-fontsize-xxlarge ec " + selected.ToString(),"",false);
                    selectedIcon = "ec " + selected.ToString();
                });
            });

            var modal = SimpleModal.Modal(SimpleModal.Header("Change your Space".t()));
            
            name.OnKeyUp((_, ke) =>
            {
                if (ke.key == "Enter")
                {
                    if (!validator.IsValid) return;
                    // Enter saves without the button spinner and passes the name as typed, while
                    // the Save button trims it first.
                    UpdateSpace(space, name.Text, selectedIcon,() => modal.Hide()).FireAndForget();
                }
                else if (ke.key == "Escape") modal.Hide();
            });

            var btnSave = UI.Button("Save".t())
                              .Primary()
                              .OnClickSpinWhile(async () =>
                                       {
                                           await UpdateSpace(space, name.Text.Trim(), selectedIcon, () => modal.Hide());
                                       });
            validator.OnValidation(v => btnSave.IsEnabled = v == ValidationState.Valid);

            // No initial revalidation runs here, so the starting enabled state is taken directly
            // from whether the stored name is blank.
            btnSave.IsEnabled = !string.IsNullOrWhiteSpace(space.DisplayName);

            modal.Content(SimpleModal.ContentStack()
                                     .Children(UI.HStack()
                                                 .WS()
                                                 .AlignItemsCenter()
                                                 .Children(icon,
                                                           name),
                                               UI.HStack()
                                                 .PT(48)
                                                 .WS()
                                                 .JustifyContent(ItemJustify.Between)
                                                 .AlignItemsCenter()
                                                 .Children(btnSave,
                                                           UI.Button("Cancel".t()).OnClick(() => modal.Hide()))));

            modal.Show();
        }

        /// <summary>
        /// If CreateSpace throws, nothing after it runs, so the modal is not hidden and no signal
        /// is logged.
        /// </summary>
        private static async Task SaveNewSpace(Func<UserDefinedSpaceMetadata, Task> onCreate,
                                               bool navigateAfter,
                                               bool uploadAfter,
                                               string spaceName,
                                               string selectedIcon,
                                               Action hide)
        {
            var userSpace = new UserDefinedSpaceMetadata()
                            {
                                Description = null,
                                Icon = selectedIcon,
                                DisplayName = spaceName
                            };

            UID128 spaceUID = await Spaces.CreateSpace(userSpace);
            // The UID returned by the server is copied onto the metadata before onCreate sees it,
            // so callbacks get a complete object.
            userSpace.TaskUID = spaceUID;

            if (onCreate != null)
            {
                await onCreate(userSpace);
            }

            // Reloads the spaces list after onCreate finishes, so the new space is present before
            // any navigation to it.
            await SpacesView.LoadDataAsync();

            if (navigateAfter)  Router.Navigate(DefaultRoutes.Spaces.ForUserSpace(spaceUID));
            // The upload dialog's completion callback navigates to the new space. With
            // navigateAfter also true, navigation happens once now and again after the upload.
            if (uploadAfter)  new UploadModal().ShowForSpace(spaceUID,userSpace, () => Router.Navigate(DefaultRoutes.Spaces.ForUserSpace(spaceUID)));

            hide();
            Aggregated.UserSignals.LogUserSignal(Signals.NSpaceStarted);
        }

        private static async Task UpdateSpace(UserDefinedSpaceMetadata space,
                                               string newName,
                                               string newIcon,
                                               Action hide)
        {
            // Changes the caller's metadata object in place, so the new values show there whether
            // or not the server call later succeeds.
            space.DisplayName = newName;
            space.Icon = newIcon;

            // The update is not awaited, so the modal hides immediately and the Save spinner stops
            // without waiting for the server.
            Spaces.UpdateSpace(space.TaskUID,space).FireAndForget();
            hide();
        }		
    }
}
