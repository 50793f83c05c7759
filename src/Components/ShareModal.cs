/*
 * Shows a modal for sharing an item: it lists who can access the item, lets the user add people or
 * access groups, switch each member between Viewer and Editor, remove one member, or remove all
 * shared access. Every change to the item goes through async callbacks passed in by the caller;
 * the modal only updates its own view after a callback returns. The member list is held in a
 * SettableObservable of nodes and rendered by a Defer, so assigning a new array rebuilds every
 * row. Admin status is read from a HashSet built once from the admins passed in. User-facing
 * wording comes from a ShareModalStrings subclass, so the same dialog serves notes and spaces.
 */
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
    using UID = global::UID.UID128;
    /// <summary>
    /// Static entry points for the share dialog, plus the string sets that adapt its wording to the
    /// kind of item being shared.
    /// </summary>
    public static class ShareModal
    {
        /// <summary>
        /// Opens the share dialog with note wording by passing a ShareNoteModalString to
        /// ShowShareModal; all other arguments are forwarded unchanged.
        /// </summary>
        public static void ShowNoteShareModal(
            string name, string icon, 
            ReadOnlyArray<Node> initialUsers, ReadOnlyArray<UID> admins,
            Func<UserOrGroupPicker.SelectedItem[], Task> onAddUsers,
            Func<UID, Task> onRemoveAccess, Func<UID, Task> onRemoveNoteAdmin, 
            Func<UID, Task> onGrantNoteAdmin, Func<Task> onMakeNotePrivate)
            => ShowShareModal(name, icon, initialUsers, admins, onAddUsers, onRemoveAccess, onRemoveNoteAdmin, onGrantNoteAdmin, onMakeNotePrivate, new ShareNoteModalString());

        /// <summary>
        /// Builds and shows the dialog. The name and icon go into the header, initialMembers seeds
        /// the list, and admins marks which members start as Editor. Each callback performs the
        /// real change and should throw on failure, because the modal reverts its controls or shows
        /// an error only when an exception escapes.
        /// </summary>
        public static void ShowShareModal(
            string name, string icon,
            ReadOnlyArray<Node> initialMembers, ReadOnlyArray<UID> admins, 
            Func<UserOrGroupPicker.SelectedItem[], Task> onAddUsers, 
            Func<UID, Task> onRemoveAccess, Func<UID, Task> onRemoveAdmin, 
            Func<UID, Task> onGrantAdmin, Func<Task> onMakePrivate,
            ShareModalStrings text)
        {
            // Initialize modal shell
            var modal = UI.Modal(UI.HStack().PL(16).Children(
                        UI.TextBlock("Share ").SemiBold().Large().TextCenter(),
                        UI.Icon(icon, TextSize.XXLarge).PR(4),
                        UI.TextBlock(name).SemiBold().Large().TextCenter()).WS()
                    ).HideCloseButton().LightDismiss().PT(16).PB(8)
                .O<Modal>(modal =>
                {
                    // The footer button that removes all sharing. The member-list renderer below
                    // collapses it when the list is empty and shows it again when there is more
                    // than one member.
                    var makePrivateButton = UI.Button("").SetText(T.t("Remove access"))
                        .Tooltip(T.t("Remove all shared access from this item"))
                        .SetIcon(UIcons.Trash)
                        .OnClickSpinWhile(async () =>
                        {
                            // Waits for the user's answer; Cancel or a light dismiss leaves the
                            // item and the modal unchanged.
                            var response = await UI.Dialog(UI.TextBlock(T.t("All other users will lose access.")),
                                UI.TextBlock(text.MakePrivate).SemiBold().Danger(), true)
                                .OkCancelAsync(b => b.SetText(T.t("Remove access")), null);
                            // Only an explicit Ok continues to the callback.
                            if (response == Dialog.Response.Ok)
                            {
                                // The modal is hidden only after onMakePrivate completes, so a
                                // failed call leaves the dialog open with an error toast instead.
                                try
                                {
                                    // Awaited so that success and failure can be told apart below.
                                    await onMakePrivate();
                                    // Hide everything
                                    modal.Hide();
                                    // The name is interpolated before T.t runs, so the text passed
                                    // for translation already contains the item name.
                                    UI.Toast().Information(T.t($"\"{name}\" is now private"));
                                }
                                catch
                                {
                                    // Any exception from onMakePrivate ends up here; the member
                                    // list is not changed.
                                    UI.Toast().Error(text.FailedMakePrivate);
                                }
                            }
                        }).MarginLeft(UnitSize.Auto());
                    

                    // Build users & groups container
                    var adminsSet = new HashSet<UID>(admins);
                    // Sort key is a tier digit followed by the UID text, so admins come first,
                    // then access groups, then people. For example, admin A gets "0A" and group G
                    // gets "1G", so A is listed before G; within a tier the order follows the UID
                    // string.
                    var members = new SettableObservable<Node[]>(initialMembers.OrderBy(node =>
                    {
                        if (adminsSet.Contains(node.UID)) return "0" + (string)node.UID; // Admins first
                        if (node.Type == "_AccessGroup") return "1" + (string)node.UID; // Access groups next
                        return "2" + (string)node.UID; // People last
                    }).ToArray());

                    // The picker is created before the renderer so that the remove handlers can
                    // refresh its ignore list.
                    var userOrGroupPicker = new UserOrGroupPicker().W(100).Grow();

                    // Runs again every time members.Value is assigned, rebuilding every row from
                    // the current array.
                    var defer = UI.Defer(members, currentMembers =>
                    {
                        // With no members there is nothing to remove, so the Remove access button
                        // is collapsed and nothing is rendered.
                        if (currentMembers.Length == 0)
                        {
                            makePrivateButton.Collapse();
                            return UI.Empty().AsTask();
                        }
                        else
                        {
                            // With exactly one member the button keeps whatever visibility it
                            // already had.
                            if (currentMembers.Length > 1)
                            {
                                makePrivateButton.Show();
                            }
                            var membersSlider = UI.VStack().Children(
                                currentMembers.Select(memberNode =>
                                {
                                    // Taken from the set built when the dialog opened, so it does
                                    // not track later Viewer/Editor changes.
                                    var isAdmin = adminsSet.Contains(memberNode.UID);

                                    UserOrGroupPicker.SelectedItem item;
                                    IComponent avatar;
                                    // Only user nodes and access-group nodes can be shown; any
                                    // other node type throws and stops the rendering of the list.
                                    switch (memberNode.Type)
                                    {
                                        // A user row shows a 24px photo and the user's label, and
                                        // the email appears as the tooltip.
                                        case _UserRenderer.UserNodeTypeStatic:
                                            avatar = UI.Empty();
                                            var photo = UI.Image(_UserRenderer.GetUserPhotoUrl(memberNode.UID));
                                            var label = Labels.Get(memberNode, _UserRenderer.LabelFieldStatic);
                                            var email = memberNode.GetString("Email");
                                            var name = UI.TextBlock(label).SemiBold().Ellipsis().PL(8);
                                            var button = UI.Button("").Class("contacts-picker-contact")
                                                .ReplaceContent(UI.HStack().Children(photo.W(24).H(24), name))
                                                .SkipTab()
                                                .Tooltip(UI.TextBlock(email), false);
                                            // The user item also carries the email, unlike the
                                            // group item below.
                                            item = new UserOrGroupPicker.SelectedUserItem(button, memberNode, email, label);
                                            break;

                                        // A group row gets an extra icon button that opens a
                                        // preview of the group node.
                                        case _AccessGroupRenderer.AccessGroupNodeTypeStatic:
                                            avatar = UI.Button("").SetIcon("fi-rr-users search-box-transparent-icon search-box-font-icon")
                                              .OnClick(() => NodePreview.For(memberNode))
                                              .Tooltip(T.t("View Team"))
                                              .W(36).H(36);

                                            // The group picture is requested at 24px, the same
                                            // size as a user photo, so rows line up.
                                            var groupPic = _AccessGroupRenderer.GetGroupProfilePic(memberNode.UID, 24.px(), 24.px());
                                            var desc = memberNode.GetString("Description");
                                            var title = memberNode.GetString("Name");
                                            name = UI.TextBlock(title).SemiBold().Ellipsis().PL(8);
                                            button = UI.Button("").Class("contacts-picker-contact")
                                                .ReplaceContent(UI.HStack().Children(groupPic.W(24).H(24), name))
                                                .SkipTab();
                                            // A tooltip is attached only when the group has a
                                            // description that is not blank.
                                            if (!string.IsNullOrWhiteSpace(desc))
                                                button.Tooltip(UI.TextBlock(desc), false);
                                            item = new UserOrGroupPicker.SelectedItem(button, memberNode, title);
                                            break;

                                        default: throw new InvalidOperationException();
                                    }

                                    // The two entries are kept as variables so each failure
                                    // handler can select the other entry again.
                                    var viwerDropdownItem = UI.DropdownItem(T.t("Viewer"), "");
                                    var editorDropdownItem = UI.DropdownItem(T.t("Editor"), "");
                                    var memberType = UI.Dropdown();
                                    memberType.W(80).Items(
                                        editorDropdownItem.SelectedIf(isAdmin).OnSelected(i1 => Task.Run(async () =>
                                        {
                                            // If granting fails, the dropdown goes back to Viewer
                                            // and a tooltip shows CantGrantEditRights on it.
                                            try
                                            {
                                                await onGrantAdmin(memberNode.UID);
                                            }
                                            catch
                                            {
                                                viwerDropdownItem.Selected();
                                                Tippy.ShowFor(memberType, UI.TextBlock(text.CantGrantEditRights),
                                                    out _);
                                            }
                                        }).FireAndForget()),
                                        viwerDropdownItem.SelectedIf(!isAdmin).OnSelected(i1 =>
                                        {
                                            // Demoting yourself needs confirmation, because you
                                            // cannot make yourself an Editor again afterwards.
                                            if (memberNode.UID == CurrentUser.UID)
                                            {
                                                UI.Dialog(UI.TextBlock(T.t("You won't be able to give yourself editor permissions again.")),
                                                    UI.TextBlock(T.t("Remove your own access?")).SemiBold().Danger(), true)
                                                    .OkCancel(() => Task.Run(async () =>
                                                    {
                                                        // Runs only on Ok; Cancel puts the dropdown back to
                                                        // Editor.
                                                        try
                                                        {
                                                            await onRemoveAdmin(memberNode.UID);
                                                        }
                                                        catch
                                                        {
                                                            // If removal fails, the dropdown goes back to
                                                            // Editor.
                                                            editorDropdownItem.Selected();
                                                            Tippy.ShowFor(memberType, UI.TextBlock(text.CanRemoveEditRights),
                                                                out _);
                                                        }
                                                    }).FireAndForget(),
                                                        () => editorDropdownItem.Selected());
                                            }
                                            else
                                            {
                                                // Other members are demoted at once, with no
                                                // confirmation and no reverting of the dropdown.
                                                onRemoveAdmin(memberNode.UID).FireAndForget();
                                            }
                                        }));

                                    // Removes one member's access; the guard below protects the
                                    // last admin.
                                    var removeButton = UI.Button("").SetIcon(
                                            "fi-rr-cross search-box-transparent-icon search-box-font-icon")
                                        .W(36).H(36)
                                        .Tooltip(T.t("Remove access"),
                                            placement: TooltipPlacement.Left)
                                        .OnClick(() => Task.Run(async () =>
                                        {
                                            // Removal is allowed for a non-admin, or when the set
                                            // holds more than one admin. With admins {A, B},
                                            // removing A goes ahead; with admins {A}, removing A
                                            // shows a tooltip instead.
                                            if (!isAdmin || adminsSet.Count > 1)
                                            {
                                                // Awaited first, so a failed call leaves the list
                                                // and the picker as they were.
                                                await onRemoveAccess(memberNode.UID);
                                                // Filters the array this render was built from;
                                                // setting members.Value then triggers a full
                                                // re-render.
                                                var remainingMembers = currentMembers.Where(u => u.UID != memberNode.UID).ToArray();
                                                // Takes the removed member off the ignore list so
                                                // the picker can offer them again.
                                                userOrGroupPicker.SetIgnoredNodes(remainingMembers.Select(u => u.UID).ToArray());
                                                members.Value = remainingMembers;
                                            }
                                            else
                                            {
                                                // The tooltip is anchored on the Remove access
                                                // button to point the user to that way out.
                                                Tippy.ShowFor(makePrivateButton, UI.TextBlock(text.MakePrivateOrRemoveLastAdmin), out _);
                                            }
                                        }).FireAndForget());
                                    // Each row puts the member and any group icon on the left and
                                    // the remove button and role dropdown in a 120px block on the
                                    // right.
                                    return UI.HStack().WS().JustifyContent(ItemJustify.Between)
                                    .AlignItemsCenter().PR(8).Children(
                                            UI.HStack().AlignItemsCenter().Children(
                                            item,
                                            avatar.PL(8)),
                                    UI.HStack().W(120).AlignItemsCenter().Children(
                                        removeButton,
                                        memberType));
                                }));
                            // From five members on, the list scrolls inside a 182px-high area
                            // instead of growing the modal.
                            if (currentMembers.Length > 4)
                            {
                                membersSlider.ScrollY().MaxHeight(182.px());
                            }

                            return UI.VStack().Children(
                                    UI.TextBlock(T.t("Accessible By")).SemiBold().PT(24).PB(8),
                                    membersSlider
                                ).AsTask();
                        }
                    });

                    // Existing members are ignored so search does not offer people who already
                    // have access.
                    userOrGroupPicker.SetIgnoredNodes(initialMembers.Select(n => n.UID).ToArray());
                    userOrGroupPicker.Placeholder(T.t("Add people..."));

                    // Sends the picker's selection to onAddUsers. If that throws, the member list
                    // and the selection are left untouched.
                    async Task Add()
                    {
                        // Reads the items picked so far; the same array is sent to the callback
                        // and merged below.
                        var items = userOrGroupPicker.GetItems();
                        await onAddUsers(items);
                        // Search results eventually become inaccurate if not searched again. Resulting in duplicates 
                        // added to  members list, so we ensure there are no duplicates here. 
                        var newMembers = members.Value.Union(items.Select(u => u.Node)).ToArray();
                        // The ignore list is refreshed before the re-render so the new members are
                        // hidden from the next search.
                        userOrGroupPicker.SetIgnoredNodes(newMembers.Select(u => u.UID).ToArray());
                        members.Value = newMembers;
                        // Clears the selection so the next Add does not send the same items again.
                        userOrGroupPicker.Clear();
                    }

                    // The Add button shows a spinner until Add finishes.
                    var addContainer = UI.VStack().Children(
                        UI.HStack().WS().AlignItemsCenter().Children(userOrGroupPicker, UI.Button(T.t("Add")).Primary().OnClickSpinWhile(Add).PL(8)));

                    // The body lays out top to bottom: the add row, the member list, then a footer
                    // with Done on the left and Remove access pushed to the right.
                    modal.Content(UI.VStack().W(650).PT(16).PL(16).PR(16).Children(
                        addContainer, defer,
                        UI.HStack().WS().PT(24).JustifyContent(ItemJustify.Between).AlignItemsCenter().Children(
                            UI.Button("").Primary().SetText(T.t("Done")).OnClick(async () =>
                            {
                                // Done only closes the dialog; every change has already been sent
                                // by its own control.
                                modal.Hide();
                                // Closes tooltips left open by failed actions, since they are not
                                // part of the modal.
                                Tippy.HideAll();
                            }),
                            makePrivateButton
                )));
                })
                .Show();
        }

        /// <summary>
        /// The wording that differs with the kind of item being shared; ShowShareModal reads these
        /// properties instead of fixed text.
        /// </summary>
        public abstract class ShareModalStrings
        {
            public abstract string MakePrivate { get; }
            public abstract string FailedMakePrivate { get; }
            public abstract string CantGrantEditRights { get; }
            public abstract string CanRemoveEditRights { get; }
            public abstract string MakePrivateOrRemoveLastAdmin { get; }
            public abstract string EveryoneSees { get; }
        }

        /// <summary>
        /// Note wording, used by ShowNoteShareModal.
        /// </summary>
        class ShareNoteModalString : ShareModalStrings
        {
            public override string MakePrivate => T.t("Make note private?");
            public override string FailedMakePrivate => T.t("Failed to make note private.");
            public override string CantGrantEditRights => T.t("Can't grant note editor rights");
            public override string CanRemoveEditRights => T.t("Can't remove note editor rights");
            public override string MakePrivateOrRemoveLastAdmin => T.t("Make this note private to remove the last editor");
            public override string EveryoneSees => T.t("Everyone else will see this note.");
        }

        /// <summary>
        /// Space wording; it is internal so other code in the assembly can pass it to
        /// ShowShareModal.
        /// </summary>
        internal class ShareSpaceModalString : ShareModalStrings
        {
            public override string MakePrivate => T.t("Make space private?");
            public override string FailedMakePrivate => T.t("Failed to make space private.");
            public override string CantGrantEditRights => T.t("Can't grant space editor rights");
            public override string CanRemoveEditRights => T.t("Can't remove space editor rights");
            public override string MakePrivateOrRemoveLastAdmin => T.t("Make this Space private to remove the last editor");
            public override string EveryoneSees => T.t("Everyone else will see this space.");
        }
    }
}
