/*
 * Builds the dialogs that create or rename a saved-search space, where the user gives it a name
 * and picks an emoji icon. It also holds the async helpers that write those changes through the
 * API. Both Show methods build the same text box, icon button, validator and Save/Cancel row. Save
 * reads the current text and icon when clicked and passes them to a helper. The helper calls the
 * API, reloads the spaces view, optionally navigates to the space and only then hides the dialog.
 * Exceptions in the helpers become an error toast plus a console log instead of being rethrown.
 */
using System;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public static class SavedSearchModal
    {
        /// <summary>
        /// The request string is stored exactly as given. onCreate receives the new space's UID
        /// only when creation returns a non-null UID.
        /// </summary>
        public static void ShowAddSavedSearchModal(string savedSearchRequest, Action<UID.UID128> onCreate = null, bool navigateAfter = true)
        {
            var name = UI.TextBox("")
                .Large()
                .H(48)
                .UnlockHeight()
                .SemiBold()
                .WS()
                .SetPlaceholder("Give your search a name".t());

            // This captured local is reassigned by the emoji picker callback and read by Save at
            // click time, so whichever icon was picked last is the one saved.
            var selectedIcon = "ec ec-mag-right";
            var icon = UI.Button("")
                .NoPadding()
                .NoMinSize()
                .H(48)
                .W(48)
                .SetIcon(selectedIcon + " tss-fontsize-xxlarge");

            var validator = UI.Validator();

            // A name that is empty or only whitespace fails validation. Through the OnValidation
            // hook further down, this keeps Save disabled.
            name.Validation(tb => string.IsNullOrWhiteSpace(tb.Text) ? "Missing name".t() : null, validator);

            name.MaxLength = 100;

            icon.OnClick(() => {
                EmojiSelector.ShowAsTooltip(icon.Render(), selected => { 
                    // The display class adds the size class, but selectedIcon keeps only "ec "
                    // plus the selection. Picking a value X therefore stores "ec X".
                    icon.SetIcon("tss-fontsize-xxlarge ec " + selected, "");
                    selectedIcon = "ec " + selected;
                });
            });

            var modal = UI.Modal(UI.TextBlock("Save Search".t()).SemiBold().Medium().TextCenter().WS())
                .HideCloseButton()
                .LightDismiss()
                .PB(16)
                .PT(16);

            var addButton = UI
                .Button("Save".t())
                .Primary()
                .OnClickSpinWhile(async () => {
                    // Values are read into locals before the await. The name is trimmed, so "
                    // Weekly  " is saved as "Weekly".
                    var onCreateFunc = onCreate;
                    var navigateAfterFlag = navigateAfter;
                    var searchName = name.Text.Trim();
                    var iconName = selectedIcon;
                    var request = savedSearchRequest;
                    // Hiding is passed in as a callback, so the dialog closes only after a
                    // successful save and stays open after a failure.
                    await AddSavedSearch(onCreateFunc, navigateAfterFlag, searchName, iconName, request, () => modal.Hide());
                });

            name.OnKeyUp((tb, ke) => {
                // Clicking the rendered button, rather than calling the helper directly, runs the
                // same spinner-wrapped handler as a mouse click. The IsValid check stops Enter
                // from submitting a blank name.
                if (ke.key == "Enter" && validator.IsValid){
                    addButton.Render().click();
                    return;
                }

                if (ke.key == "Escape") {
                    modal.Hide();
                    return;
                }
            });

            validator.OnValidation(v => addButton.IsEnabled = v == ValidationState.Valid);

            // Save starts disabled because the box starts empty and no validation event has fired
            // yet.
            addButton.IsEnabled = false;

            modal.Content(UI.VStack()
                .W(650)
                .PT(32)
                .PL(16)
                .PR(16)
                .Children(
                    UI.HStack()
                    .WS()
                    .AlignItemsCenter()
                    .Children(
                        icon,
                        name.Focus()
                    ).PB(16),
                    UI.HStack()
                    .PT(32)
                    .WS()
                    .JustifyContent(ItemJustify.Start)
                    .AlignItemsCenter()
                    .Children(
                        addButton,
                        UI.Button("Cancel".t()).OnClick(() => modal.Hide()))));

            modal.Show();
        }

        private static async Task AddSavedSearch(Action<UID.UID128> onCreate, bool navigateAfter, string searchName, string selectedIcon, string savedSearchRequest, Action hide)
        {
            try {
                // The space is created from display name, icon and the raw request string in a
                // single call.
                var savedSarchSpaceUID = await API.Spaces.CreateSavedSearchSpace(new Schema.SavedSearchSpaceMetadata {
                    DisplayName = searchName,
                    Icon = selectedIcon, 
                    SavedSearchRequest = savedSearchRequest
                });

                // A null UID signals failure without an exception. Returning here skips the
                // callback, the refresh, navigation and hiding, so the dialog stays open.
                if (savedSarchSpaceUID == null){
                    UI.Toast().Error("Failed to save Saved Search");
                    return;
                }

                onCreate?.Invoke(savedSarchSpaceUID);

                // The spaces view is reloaded before navigation so that its data already contains
                // the new space.
                await Views.SpacesView.LoadDataAsync();

                if (navigateAfter){
                    Router.Navigate(DefaultRoutes.Spaces.ForSavedSearchSpace(savedSarchSpaceUID), true);
                }

                hide();
            }
            catch (Exception e) {
                UI.Toast().Error("Error saving search: " + e.Message);
                console.error(e);
            }
        }

        public static void ShowUpdateSavedSearchModal(Schema.SavedSearchSpaceMetadata currentMetadata, Action onUpdate = null, bool navigateAfter = true)
        {
            var name = UI.TextBox("")
                .Large()
                .H(48)
                .UnlockHeight()
                .SemiBold()
                .SetPlaceholder("Give your search a name".t())
                .SetText(currentMetadata.DisplayName);

            // A space stored without an icon falls back to the same magnifier icon the create
            // dialog uses.
            var selectedIcon = currentMetadata.Icon ?? "ec ec-mag-right";
            var icon = UI.Button("")
                .NoPadding()
                .NoMinSize()
                .H(48)
                .W(48)
                .SetIcon(selectedIcon + " tss-fontsize-xxlarge");

            var validator = UI.Validator();

            name.Validation(tb => string.IsNullOrWhiteSpace(tb.Text) ? "Missing name".t() : null, validator);

            name.MaxLength = 100;

            icon.OnClick(() => {
                EmojiSelector.ShowAsTooltip(icon.Render(), selected => {
                    icon.SetIcon("tss-fontsize-xxlarge ec " + selected, "");
                    selectedIcon = "ec " + selected;
                });
            });

            var modal = UI.Modal(UI.TextBlock("Edit Saved Search".t()).SemiBold().Medium().TextCenter().WS())
                .HideCloseButton()
                .LightDismiss()
                .PB(16)
                .PT(16);

            var addButton = UI
                .Button("Save".t())
                .Primary()
                .OnClickSpinWhile(async () => {
                    // The space is identified by currentMetadata.TaskUID. Name and icon are read
                    // when Save is clicked, not when the dialog opens.
                    await UpdateSavedSearchNameAndIcon(currentMetadata.TaskUID, onUpdate, navigateAfter, name.Text.Trim(), selectedIcon, () => modal.Hide());
                });

            name.OnKeyUp((tb, ke) => {
                // Enter here clicks Save without consulting the validator, unlike the create
                // dialog.
                if (ke.key == "Enter"){
                    addButton.Render().click();
                    return;
                }

                if (ke.key == "Escape") {
                    modal.Hide();
                    return;
                }
           
            });

            validator.OnValidation(v => addButton.IsEnabled = v == ValidationState.Valid);

            // The enabled state is seeded from the existing name because the validator has not run
            // yet. A stored name of "Reports" enables Save immediately.
            addButton.IsEnabled = !string.IsNullOrWhiteSpace(name.Text);

            modal.Content(UI.VStack()
                .W(650)
                .PT(32)
                .PL(16)
                .PR(16)
                .Children(
                    UI.HStack()
                    .WS()
                    .AlignItemsCenter()
                    .Children(
                        icon,
                        name.Focus()
                    ).PB(16),
                    UI.HStack()
                    .PT(32)
                    .WS()
                    .JustifyContent(ItemJustify.Start)
                    .AlignItemsCenter()
                    .Children(
                        addButton,
                        UI.Button("Cancel".t()).OnClick(() => modal.Hide()))));

            modal.Show();
        }

        /// <summary>
        /// Fetches the full stored space, changes only its name and icon, and writes the whole
        /// object back. Other fields such as the saved request keep their server values.
        /// </summary>
        internal static async Task UpdateSavedSearchNameAndIcon(UID.UID128 savedSearchSpaceUID, Action onUpdate, bool navigateAfter, string searchName, string selectedIcon, Action hide)
        {
            try {
                var space = await API.Spaces.GetSavedSearchSpace(savedSearchSpaceUID);
                space.DisplayName = searchName;
                space.Icon = selectedIcon;

                // The update targets the TaskUID of the fetched object, and onUpdate runs only
                // after this call completes without throwing.
                await API.Spaces.UpdateSavedSearchSpace(space.TaskUID, space);
                onUpdate?.Invoke();

                await Views.SpacesView.LoadDataAsync();

                if (navigateAfter)
                {
                    Router.Navigate(DefaultRoutes.Spaces.ForSavedSearchSpace(savedSearchSpaceUID), true);
                }
                // Hiding comes last, so any exception from the fetch, update, refresh or
                // navigation leaves the dialog open with an error toast.
                hide();


            }
            catch (Exception e)
            {
                UI.Toast().Error("Error saving search: " + e.Message);
                console.error(e);
            }
        }

        /// <summary>
        /// Uses the same fetch-modify-save sequence but replaces only the saved request. It takes
        /// no hide callback because no dialog is involved.
        /// </summary>
        internal static async Task UpdateSavedSearchRequest(UID.UID128 savedSearchSpaceUID, Action onUpdate, bool navigateAfter, string savedSearchRequest)
        {
            try
            {
                var space = await API.Spaces.GetSavedSearchSpace(savedSearchSpaceUID);
                space.SavedSearchRequest = savedSearchRequest;

                await API.Spaces.UpdateSavedSearchSpace(space.TaskUID, space);
                onUpdate?.Invoke();

                // The view is reloaded after the update so the spaces list reflects the changed
                // request before any navigation.
                await Views.SpacesView.LoadDataAsync();

                if (navigateAfter)
                {
                    Router.Navigate(DefaultRoutes.Spaces.ForSavedSearchSpace(savedSearchSpaceUID), true);
                }
            }
            catch (Exception e)
            {
                UI.Toast().Error("Failed to add Saved Search : " + e.Message);
                console.error(e);
            }
        }
    }
}
