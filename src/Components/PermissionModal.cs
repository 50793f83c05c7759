/*
 * Builds and shows a modal for editing who can access some data: a picker adds users or groups,
 * each listed row can be removed, and a button replaces the whole list with the public access
 * group. A SettableObservable holds the current member nodes. Every change first awaits the
 * caller's onChange with the new UID array, then updates the picker's ignored nodes and the
 * observable, which makes the deferred list rebuild. The list builder also shows or collapses the
 * make-public button, depending on whether the public group is the only member.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Schema;
using Mosaik.Helpers;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Components.Nodes;
using Tesserae;
using TNT;
using UID;
#nullable enable

namespace Mosaik.Components
{
    //This modal should be opened for UIDs which the given user has permissions to see, this class does not explicitly grant sharing permissions to the the current user
    public static class PermissionModal
    {
        /// <summary>
        /// An empty array counts as public, and so does any array that contains the public group
        /// UID, even alongside other members.
        /// </summary>
        public static bool IsPublic(ReadOnlyArray<UID128> member) => member.Length == 0 || member.Any(m => m == _AccessGroupRenderer.Public);
        /// <summary>
        /// Same rule applied to nodes. It is used after a removal to decide whether the remaining
        /// list must become the public group alone.
        /// </summary>
        public static bool IsPublic(Node[] newUsers) => newUsers.Length == 0 || newUsers.Select(m => m.UID).Any(m => m == _AccessGroupRenderer.Public);
        /// <summary>
        /// Entry point that supplies the note-sharing texts. onChange receives the complete new
        /// member UID array, not only what was added or removed.
        /// </summary>
        public static void ShowPermissionModal(ReadOnlyArray<Node> initialMembers, Func<ReadOnlyArray<UID128>, Task> onChange) => ShowPermissionModal(initialMembers, onChange, new ShareNoteModalString());

        private static void ShowPermissionModal(ReadOnlyArray<Node> initialMembers, Func<ReadOnlyArray<UID128>, Task> onChange, PermissionModalStrings text)
        {
            // Node built here to stand for the public group whenever the list is replaced by it.
            // Its "_AccessGroup" type lets the row builder render it like any other group.
            var publicAccessGroupNode = new Node(_AccessGroupRenderer.Public, "_AccessGroup", T.t("Public"), T.t("Public data, visible to any user"));
            var modal = UI.Modal(UI.TextBlock(T.t("Configure Permissions")).SemiBold()).HideCloseButton().LightDismiss().PT(16).PB(8);
            // The sort key puts "1" before group UIDs and "2" before others, so groups come first
            // and then sort by UID text. For example, group "zz" becomes "1zz" and sorts ahead of
            // user "aa", which becomes "2aa". Only the initial list is sorted; later assignments
            // keep the order they are built in.
            var members = new SettableObservable<Node[]>(initialMembers.OrderBy(node =>
            {
                if (node.Type == "_AccessGroup") //having teams at the top improves the UX IMO
                    return 1 + (string) node.UID;
                return 2 + (string) node.UID;
            }).ToArray());
            var userOrGroupPicker = new UserOrGroupPicker().W(100).Grow(1);
            var makePublicButton = UI.Button(T.t("Make Public")).SetIcon(UIcons.ShareOff).Tooltip(T.t("Remove all access restrictions")).MarginLeft(UnitSize.Auto()).OnClickSpinWhile(async () =>
            {
                // Only the confirming responses change anything; No and Cancel leave the members
                // as they are.
                var response = await UI.Dialog(UI.TextBlock(T.t("All users will have access to this data.")), UI.TextBlock(text.MakePublic).SemiBold()).OkCancelAsync(b => b.SetText(T.t("Continue")));
                switch (response)
                {
                    case Dialog.Response.No:
                    case Dialog.Response.Cancel:
                        break;
                    case Dialog.Response.Yes:
                    case Dialog.Response.Ok:
                    case Dialog.Response.Custom1:
                        // onChange is awaited before any local state changes, so if it throws, the
                        // picker and the list keep their previous state and only an error toast
                        // appears.
                        try
                        {
                            var newMembers = new[] { publicAccessGroupNode };
                            var newUsers = newMembers.Select(n => n.UID).ToArray();
                            await onChange(newUsers);
                            userOrGroupPicker.SetIgnoredNodes(newUsers);
                            members.Value = newMembers;
                        }
                        catch (Exception ex)
                        {
                            UI.Toast().Error(text.FailedMakePublic);
                        }
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }

            });

            // The Defer calls this again for each new members value. The remove handlers below
            // capture the array passed in for that build.
            Func<Node[], Task<IComponent>> membersListBuilder = currentMembers =>
            {
                // An empty list renders nothing and leaves the make-public button as it was.
                if (currentMembers.Length == 0) return Task.FromResult(UI.Raw() as IComponent);

                // The button is hidden only when the public group is the single member, that is,
                // when the data is already public.
                if (currentMembers.Length == 1 && currentMembers.First().UID == _AccessGroupRenderer.Public)
                {
                    makePublicButton.Collapse();
                }
                else
                {
                    makePublicButton.Show();
                }

                var memberList = UI.VStack().Children(currentMembers.Select(memberNode =>
                    {
                        UserOrGroupPicker.SelectedItem seletedItem;
                        IComponent downsides;

                        // Only "_User" and "_AccessGroup" nodes can be rendered; any other type
                        // throws while the list is being built.
                        switch (memberNode.Type)
                        {
                            case "_User":
                                var profilePic = _UserRenderer.GetUserPhotoUrl(memberNode.UID);
                                var name = Labels.Get(memberNode, _UserRenderer.LabelFieldStatic);
                                var email = memberNode.GetString("Email");
                                var userContent = UI.HStack().Children(
                                    UI.Image(profilePic).W(24).H(24),
                                    UI.TextBlock(name).SemiBold().PL(8).Ellipsis()
                                );
                                var userButton = UI.Button("").Class("contacts-picker-contact").ReplaceContent(userContent).SkipTab().Tooltip(UI.TextBlock(email))!;
                                seletedItem = new UserOrGroupPicker.SelectedUserItem(userButton, memberNode, email, name);
                                downsides = UI.Empty();
                                break;
                            case "_AccessGroup":
                                var groupPic = _AccessGroupRenderer.GetGroupProfilePic(memberNode.UID, 24.px(), 24.px());
                                var description = memberNode.GetString("Description");
                                var teamName = memberNode.GetString("Name");
                                var groupContent = UI.HStack().Children(
                                    groupPic.W(24).H(24),
                                    UI.TextBlock(teamName).SemiBold().PL(8).Ellipsis()
                                );
                                var groupButton = UI.Button("").Class("contacts-picker-contact").ReplaceContent(groupContent).SkipTab();
                                if (!string.IsNullOrWhiteSpace(description))
                                {
                                    groupButton.Tooltip(UI.TextBlock(description));
                                }

                                seletedItem = new UserOrGroupPicker.SelectedItem(groupButton, memberNode, teamName);
                                // The public group gets no button for viewing the team.
                                if (memberNode.UID != _AccessGroupRenderer.Public)
                                {
                                    downsides = UI.Button("").SetIcon("fi-rr-users search-box-transparent-icon search-box-font-icon")
                                        .OnClick(() => NodePreview.For(memberNode))
                                        .Tooltip(T.t("View Team"))
                                        .W(36).H(36);
                                }
                                else
                                {
                                    downsides = UI.Empty();
                                }

                                break;
                            default: throw new InvalidOperationException();
                        }

                        IComponent protections;
                        // The public entry gets no remove button, so the list leaves the public
                        // state only when someone is added.
                        if (memberNode.UID != _AccessGroupRenderer.Public)
                        {
                            protections = UI.Button("").SetIcon(UIcons.Unlock).W(36).H(36).Tooltip(T.t("Remove access"), TooltipPlacement.Left).OnClickSpinWhile(async () =>
                            {
                                // Removes the member by UID from the captured list. If the result
                                // is empty or still holds the public group, it becomes the public
                                // node alone. For example, removing the only user from [U] gives
                                // [], which becomes [Public].
                                var newMembers = currentMembers.Where(u => u.UID != memberNode.UID).ToArray();
                                if (IsPublic(newMembers))
                                {
                                    newMembers = new[] { publicAccessGroupNode };
                                }
                                var newUsers = newMembers.Select(n => n.UID).ToArray();
                                await onChange(newUsers);
                                userOrGroupPicker.SetIgnoredNodes(newUsers);
                                members.Value = newMembers;
                            });
                        }
                        else
                        {
                            protections = UI.Empty();
                        }

                        return UI.HStack().WS().PR(8).JustifyContent(ItemJustify.Between).AlignItemsCenter().Children(UI.HStack().AlignItemsCenter().Children(seletedItem, downsides.PL(8)), UI.HStack().AlignItemsCenter().W(120).Children(protections));
                    })
                );
                // Above four rows, the list stops growing and scrolls inside 182px.
                if (currentMembers.Length > 4)
                {
                    memberList.ScrollY().MaxHeight(182.px());
                }

                return UI.VStack().Children(
                    UI.TextBlock(T.t("People with Access")).SemiBold().PT(24).PB(8),
                    memberList
                ).AsTask();
            };

            // Current members are excluded from the picker's results so they cannot be added a
            // second time.
            userOrGroupPicker.SetIgnoredNodes(initialMembers.Select(n => n.UID).ToArray());
            userOrGroupPicker.Placeholder(T.t("Add people..."));
            var rawSearch = UI.VStack().Children(UI.HStack().WS().AlignItemsCenter().Children(
                userOrGroupPicker,
                UI.Button(T.t("Add")).Primary().OnClickSpinWhile(async () =>
                {
                    var selection = userOrGroupPicker.GetItems();
                    if (selection.Any())
                    {
                        // Drops the public group, because adding anyone restricts access, then
                        // appends the picked nodes; Union also discards duplicates. For example,
                        // [Public] with picks A and B gives [A, B].
                        var ignores = members.Value.Where(m => m.UID != _AccessGroupRenderer.Public).Union(selection.Select(u => u.Node)).ToArray();
                        var newUsers = ignores.Select(n => n.UID).ToArray();
                        await onChange(newUsers);
                        userOrGroupPicker.SetIgnoredNodes(newUsers);
                        members.Value = ignores;
                        // The selection is cleared only after onChange and the state updates
                        // succeed. If onChange throws, the picks stay in the picker.
                        userOrGroupPicker.Clear();
                    }
                }).PL(8)
            ));

            var defer = UI.Defer(members, membersListBuilder);
            modal.Content(UI.VStack().W(650).PT(16).PL(16).PR(16).Children(
                rawSearch,
                defer,
                UI.HStack().PT(24).WS().JustifyContent(ItemJustify.Between).AlignItemsCenter().Children(
                    UI.Button("").Primary().SetText(T.t("Done")).OnClick(async () =>
                    {
                        // Closes all open tooltips as well, so none remain on screen after the
                        // modal is gone.
                        modal.Hide();
                        Tesserae.Tippy.HideAll();
                    }),
                    makePublicButton
                )));
            modal.Show();
        }

        /// <summary>
        /// Texts that differ per use of the modal: the confirmation heading and the failure toast.
        /// </summary>
        abstract class PermissionModalStrings
        {
            public abstract string FailedMakePublic { get; }
            public abstract string MakePublic { get; }
        }

        /// <summary>
        /// Only implementation in this class; the public overload passes it in.
        /// </summary>
        class ShareNoteModalString : PermissionModalStrings
        {
            public override string MakePublic => T.t("Make public?");
            public override string FailedMakePublic => T.t("Failed to make private.");
        }
    }
}
