/*
 * Renders one team page and the modals used to create, edit and delete teams. Two constructors
 * feed the shared GroupNode observable: one loads the current user's membership, ownership and
 * join-request state in the background and marks the view as a preview, while the other receives
 * those flags directly. CreateContainer defers on GroupNode and picks a tabbed member/owner view
 * or a join-request card for outsiders. LoadUsersAsync fills the _users, _adminUsers and
 * _usersCount observables that the members tabs and the member-count text re-render from. Owner
 * actions, such as adding users, promoting or demoting admins and removing members, call
 * UserManagement and then reload these lists.
 */
using H5;
using Mosaik.API;
using Mosaik.Components.NodeRendering;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using UID;

using static H5.Core.dom;
using static Mosaik.API.Query;
using static Mosaik.UI;

namespace Mosaik.Components
{
    class Team : IComponent
    {
        /// <summary>
        /// Together with UserIsOwner, decides whether CreateContainer shows the full team view or
        /// the external join view, and which actions GetTeamActions offers.
        /// </summary>
        public bool UserIsMember { get; set; }
        public bool UserIsOwner { get; set; }
        public bool UserRequestedToJoin { get; set; }
        /// <summary>
        /// True only for the node-based constructor; in a preview, the action buttons and the
        /// chevron menu are hidden and the members tab is always the read-only one.
        /// </summary>
        public bool IsPreview { get; set; }

        /// <summary>
        /// Returns an empty string until GroupNode has a value, which the node-based constructor
        /// sets only after its background lookups finish.
        /// </summary>
        public string Name => GroupNode.Value != null ? GroupNode.Value.Name : "";

        System.Func<UID128, Task> _onTeamChanged { get; set; }

        /// <summary>
        /// Starts as null. The container's Defer shows a loading card until this is set, and
        /// re-renders whenever it changes.
        /// </summary>
        public readonly SettableObservable<GroupNode> GroupNode = new SettableObservable<GroupNode>(null);

        /// <summary>
        /// Holds the UIDs of members and admins together, filled by LoadUsersAsync. Both members
        /// tabs re-render from it, and the add-users search excludes its contents.
        /// </summary>
        readonly ObservableList<UID128> _users = new ObservableList<UID128>( System.Array.Empty<UID128>());
        /// <summary>
        /// Holds the admin UIDs only. The admin members tab reads it to choose between a promote
        /// button and a demote button for each row.
        /// </summary>
        readonly ObservableList<UID128> _adminUsers = new ObservableList<UID128>(System.Array.Empty<UID128>());
        /// <summary>
        /// Drives the member-count text in both header views. RefreshMembersCount sets it from the
        /// server count, and LoadUsersAsync sets it from the distinct members plus admins.
        /// </summary>
        readonly SettableObservable<int> _usersCount = new SettableObservable<int>(0);

        readonly IComponent _container;

        readonly Pivot _pivot;

        /// <summary>
        /// Static, so every constructor overwrites it, and CreateView reads whichever renderer the
        /// most recently constructed Team supplied.
        /// </summary>
        static NodeRendererDefinition _customRenderer;

        public Team(Node node, NodeRendererDefinition customRenderer)
        {
            _customRenderer = customRenderer;

            // Runs the three lookups in the background so the constructor returns at once; the
            // container shows "Loading" until GroupNode is set at the end of this task.
            Task.Run(async () =>
            {
                // Starts all three requests before awaiting any of them, so the WhenAll below
                // waits for them together.
                var userAccessGroupsTask = UserManagement.GetUserAccessGroupsAsync(CurrentUser.UID, default);
                var adminAccessGroupsTask = UserManagement.GetAdminAccessGroupsAsync(CurrentUser.UID, default);
                var requestToJoinAccessGroupsTask = 
                    UserManagement.GetRequestToJoinAccessGroupsAsync(CurrentUser.UID, new[] { node.UID });

                var (UserAccessGroups, AdminAccessGroups, RequestToJoinAccessGroups) =
                    await Tesserae.TaskExtensions.WhenAll(
                        userAccessGroupsTask,
                        adminAccessGroupsTask,
                        requestToJoinAccessGroupsTask
                    );

                // This constructor keeps no change callback.
                _onTeamChanged = null;

                // The user and admin lookups return group entries compared by their UID. The
                // join-request lookup is limited to this node and returns UIDs, which are compared
                // directly.
                UserIsMember = UserAccessGroups.Any(t => t.UID.Equals(node.UID));
                UserIsOwner = AdminAccessGroups.Any(t => t.UID.Equals(node.UID));
                UserRequestedToJoin = RequestToJoinAccessGroups.Any(t => t.Equals(node.UID));
                IsPreview = true;

                // Set last, so that the flags above are already in place when the Defer in
                // CreateContainer re-renders for the new value.
                GroupNode.Value = node.As<GroupNode>();

            }).FireAndForget();

            // The pivot must exist before CreateContainer, because CreateView and the action
            // callbacks add tabs to it and select tabs in it.
            _pivot = UI.Pivot();
            _container = CreateContainer();
        }

        public Team
        (
            GroupNode team,
            bool userIsMember,
            bool userIsOwner,
            bool userRequestedToJoin,
            NodeRendererDefinition customRenderer,
            System.Func<UID128, Task> onTeamChanged
        )
        {
            // Here all state is known up front, so GroupNode is set before the container is built
            // and no loading card appears.
            _onTeamChanged = onTeamChanged;

            GroupNode.Value = team;
            UserIsMember = userIsMember;
            UserIsOwner = userIsOwner;
            UserRequestedToJoin = userRequestedToJoin;
            IsPreview = false;

            _customRenderer = customRenderer;

            _pivot = UI.Pivot();
            _container = CreateContainer();
        }

        /// <summary>
        /// Builds the edit modal for an existing team and shows it right away; onSave receives the
        /// team UID returned by the edit call.
        /// </summary>
        public static void ShowEditTeam(GroupNode groupNode, System.Func<UID128, Task> onSave = null) =>
           EditTeamModal(groupNode, onSave).Show();



        /// <summary>
        /// Passing null as the group puts EditTeamModal into create mode.
        /// </summary>
        public static void ShowCreateTeam(System.Func<UID128, Task> onSave = null) =>
            EditTeamModal(null, onSave).Show();

       

        /// <summary>
        /// Builds the create or edit modal without showing it. A null groupNode means create.
        /// noExistingTeams changes only the title and hides the cancel button, so a first team
        /// cannot be skipped with that button.
        /// </summary>
        public static TutorialModal EditTeamModal(
            GroupNode groupNode,
            System.Func<UID128, Task> onSave = null,
            bool noExistingTeams = false
        )
        {
            var create = groupNode == null;

            var image = UI
                .Image("./assets/img/icons/team.svg")
                .Contain()
                .S<Image>();

            var md = UI
                .TutorialModal()
                .Height(600.px())
                .SetTitle(create 
                    ? (noExistingTeams 
                        ? TNT.T.t("Create my first team?") 
                        : TNT.T.t("New Team")) 
                    : TNT.T.t("Edit Team")
                )
                .SetHelpText(TNT.T.t("Teams are a great way to find and share content with other users in a secure place. Documents uploaded to a team are only visible to members."))
                .SetImage(image, 0.px());

            var validator = UI.Validator();

            var saveBtn = UI
                .Button(create ? TNT.T.t("Create") : TNT.T.t("Save"))
                .Primary();

            // Keeps the save button disabled while the validator reports Invalid. The name box
            // below registers a NotEmpty rule with this validator.
            validator.OnValidation(validity => saveBtn.IsEnabled = validity != ValidationState.Invalid);

            // In create mode groupNode is null, so the fields start empty and groupNode is never
            // read.
            var name = UI
                .TextBox(create ? "" : groupNode.Name)
                .SetPlaceholder(TNT.T.t("Give your team a name"))
                .Validation(Validation.NotEmpty, validator)
                .Required();

            var description = UI
                .TextArea(create ? "" : groupNode.Description)
                .Height(150.px())
                .SetPlaceholder(TNT.T.t("What is this team about? (optional)"));

            md.SetContent(UI
                .VStack()
                .S<Stack>()
                .Children(
                    UI.Label(TNT.T.t("Name"))
                        .SetContent(name),
                    UI
                        .Label(TNT.T.t("Description"))
                        .PT(8.px())
                        .SetContent(description)
                )
            );

            // The button spins until this async handler completes; the handler checks validity
            // again on click because the enabled state follows validation events.
            saveBtn.OnClickSpinWhile(async () =>
            {
                if (!validator.IsValid)
                    return;

                // Create sends the trimmed name. Edit sends null for the name when the trimmed
                // text equals the stored name, e.g. stored "Sales" and typed " Sales " trims to
                // "Sales", so null is sent, while the description is always sent trimmed.
                var teamUID = create
                    ? await UserManagement.AddGroupAsync(
                        name.Text.Trim(), 
                        description.Text?.Trim())
                    : await UserManagement.EditGroupAsync(
                        groupNode.UID,
                        groupNode.Name != name.Text.Trim() ? name.Text.Trim() : null, 
                        description.Text?.Trim()
                    );

                // onSave runs fire-and-forget, so the modal hides without waiting for it; a null
                // callback is skipped.
                onSave?.Invoke(teamUID).FireAndForget();

                md.Hide();
            }, create ? TNT.T.t("Creating team...") : TNT.T.t("Saving team..."));

            // The delete button appears only when editing. A successful delete hides this modal
            // through the callback passed to ShowDeleteDialog.
            IComponent customArea = !create
                ? UI.Button("Delete Team")
                    .SetIcon(UIcons.FiTrash)
                    .AlignCenter()
                    .Danger()
                    .OnClick(() =>
                    {
                        ShowDeleteDialog(groupNode, () => md.Hide());
                    })
                    .S<Button>()
                : UI.Raw();
    
            var cancelButton = UI.Button(create ? TNT.T.t("Cancel") : TNT.T.t("Not now"))
                .OnClick(() => md.Hide());

            // With the cancel button collapsed and no light dismiss in create mode, a first team
            // can be left only through the modal's own controls.
            if (create && noExistingTeams)
            {
                cancelButton.Collapse();
            }
            
            
            md.SetFooterCommands(
                UI.HStack()
                    .WS()
                    .AlignItemsCenter()
                    .JustifyContent(ItemJustify.Space)
                    .S<Stack>()
                    .Children(
                        customArea,
                        UI
                            .HStack()
                            .AlignItemsCenter()
                            .Children(
                                cancelButton,
                                saveBtn
                            )
                    )
            );
            
            // Light dismiss is only enabled when editing, so a click outside cannot close a
            // half-filled create form.
            if(!create)
                md.LightDismiss();

            return md;
        }

        /// <summary>
        /// Asks for confirmation and, on OK, deletes the team, runs onDelete, shows a toast and
        /// navigates to the teams route.
        /// </summary>
        static void ShowDeleteDialog(GroupNode gn, System.Action onDelete)
        {
            // The content is bound as inner HTML below, so the team name is passed through
            // EncodeHtml, while the fixed strings carry their own markup.
            var content =
                TNT.T.t($"Are you sure you would like to delete the team \"{EncodeHtml(gn.Name)}\"?") +
                TNT.T.t("<br><br>Careful: Deleting a team cannot be undone.") +
                TNT.T.t("<br><br>Make sure this team is no longer needed.") +
                TNT.T.t("<br><br>Once you continue this group, including the links to files and users will be deleted: ") +
                "<ul>" +
                TNT.T.t("<li>No user will be deleted.</li>") +
                TNT.T.t("<li>Users will lose access to all group files.</li>") +
                "</ul>";

            UI
                .Dialog(
                    title: UI
                        .TextBlock(TNT.T.t($"Delete team \"{gn.Name}\"?"))
                        .TextLeft()
                        .Primary()
                        .SemiBold(),
                    content: UI.TextBlock(content, bindInnerHtml: true))
                .OkCancel(() => 
                { 
                    // The steps run in order, and an exception from DeleteTeam stops the later
                    // ones, so onDelete, the toast and the navigation happen only after a
                    // successful delete.
                    async Task DeleteTeamAsync()
                    {
                        await UserManagement.DeleteTeam(gn.UID);  

                        onDelete?.Invoke(); 

                        UI.Toast().Warning(TNT.T.t("Team deleted"));
                    
                        // Navigates to the teams list, since the page of the deleted team no
                        // longer applies.
                        Router.Navigate("#/teams", true);
                    }

                    DeleteTeamAsync().FireAndForget();
                }, 
                okModifier: b => b
                    .SetText(TNT.T.t("Delete"))
                    .SetIcon(UIcons.FiTrash)
                    .Danger(), 
                cancelModifier: null);
        }

        /// <summary>
        /// Replaces "&amp;" first so that the ampersands of the entities added later are not
        /// encoded again, e.g. "A&amp;B&lt;" becomes "A&amp;amp;B&amp;lt;". A null input gives
        /// null.
        /// </summary>
        static string EncodeHtml(string text) =>
            text?
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#39;");

        /// <summary>
        /// Binds each action from GetTeamActions to its button's click, for the overview's button
        /// row.
        /// </summary>
        Button[] GetTeamActionButtons() =>
            GetTeamActions()
            .Select(p => 
            {
                var (b, onClick) = p;

                return b.OnClick((s, e) => onClick());
            })
            .ToArray();

        (Button button, System.Action onClick)[] GetTeamActions()
        {
            // The checks run in order: preview gives no actions, owner gives four, member gives
            // only upload, and anyone else gets none. An owner who is also a member therefore gets
            // the owner set.
            if (IsPreview)
                return new (Button, System.Action)[] { };

            if (UserIsOwner)
                return new[]
                {
                    (UI
                        .Button("Edit Team")
                        .SetIcon(UIcons.FiSettings)
                    , new System.Action(() =>
                    {
                        // After saving, navigates to the teams route with a teamuid query
                        // parameter so the list reopens on the edited team.
                        ShowEditTeam(GroupNode.Value, async (UID128 teamUID) =>
                        {
                            Router.Navigate(
                                DefaultRoutes
                                    .WithQueryParams(
                                        "#/teams",
                                        new System.Collections.Generic.Dictionary<string, string>()
                                        {
                                            { "teamuid", teamUID }
                                        }),
                                true);
                        });
                    })),

                    (UI
                        .Button(TNT.T.t("Add Users"))
                        .SetIcon(UIcons.FiUserAdd)
                        , new System.Action(() => AddMembersModal().Show())
                    
                    ),
                    
                    (UI
                        .Button(TNT.T.t("Upload Files"))
                        .SetIcon(UIcons.FiCloudUpload)
                        , new System.Action(() => new UploadModal().ShowForGroup(GroupNode.Value, () => 
                            _pivot.Select("files"))) 
                    ),

                    (UI
                        .Button(TNT.T.t("Notify Users"))
                        .SetIcon(UIcons.FiEnvelope)
                        , new System.Action(() => Task.Run(async () =>
                        {
                            // The notify modal is reached through a delegate that exists only
                            // after the admin package is loaded, so the package is loaded the
                            // first time this action is used.
                            if(FrontEnd.Admin.AdminBridge.ShowNotifyGroupModal == null)
                            {
                                await FrontEnd.Admin.AdminBridge.LoadAdminPackage();                                
                            }

                            FrontEnd.Admin.AdminBridge.ShowNotifyGroupModal(GroupNode.Value);

                        }).FireAndForget())
                    )

                };


            if(UserIsMember)
                return new[]
                {
                    (UI
                        .Button(TNT.T.t("Upload Files"))
                        .SetIcon(UIcons.FiCloudUpload)
                        , new System.Action(() => new UploadModal()
                            .ShowForGroup(GroupNode.Value, () => _pivot.Select("files")))
                    )
                };

            return new (Button, System.Action)[] { };
        }

        /// <summary>
        /// Returns a Defer bound to GroupNode, so the whole view is rebuilt each time GroupNode
        /// changes, e.g. when the preview constructor finishes loading.
        /// </summary>
        IComponent CreateContainer()
        {
            return UI.Defer<GroupNode>(GroupNode, gn =>
            {
                if (gn == null)
                    return CenteredCardWithBackground(UI.TextBlock("Loading")).AsTask();

                // Only members and owners get the tabbed view. CreateTitleBar throws for anyone
                // else, so this check must stay ahead of CreateView.
                if (UserIsMember || UserIsOwner)
                {
                    var (TeamHeaderArea, TabsArea) = CreateView(gn);

                    return UI
                        .Stack(Stack.Orientation.Vertical)
                        .S<Stack>()
                        .P(16)
                        .Children(
                            TeamHeaderArea.PB(16),
                            TabsArea
                        )
                        .AsTask();
                }
                else
                {
                    // Users who are neither members nor owners see the card from which they can
                    // ask to join.
                    return CenteredCardWithBackground(CreateExternalGroupView(gn)).AsTask();
                }
            });
        }

        (IComponent Header, IComponent Body) CreateView(GroupNode gn)
        {
            // Starts a background count request. Until it returns, the header shows the current
            // _usersCount, which starts at 0.
            RefreshMembersCount();

            // The tab ids "files" and "members" are the ones that the upload callbacks and
            // AddMembersModal pass to Select.
            _pivot
                .Pivot("overview",
                    UI.PivotTitle(TNT.T.t("Overview")),
                    () => CreateOverview(gn),
                    showCount: false)
                .Pivot("members",
                    UI.PivotTitle(TNT.T.t("Members")),
                    () => !IsPreview && UserIsOwner
                        ? CreateMembersTabForAdmin(gn)
                        : CreateMembersTab(gn),
                    showCount: false)
                .Pivot("files",
                    UI.PivotTitle(TNT.T.t("Files")),
                    () => CreateFilesSearchArea(gn.UID),
                    showCount: false)
                .Pivot("emails",
                    UI.PivotTitle(TNT.T.t("Emails")),
                    () => CreateEmailsSearchArea(gn.UID),
                    showCount: false);

            // When a custom renderer is given, its tabs after the first are appended as extra
            // pivots named by their titles, and each renders the group as a Node in the teams
            // location.
            if (_customRenderer != null)
            {
                var content = _customRenderer.ContentView as TabsContent;

                foreach (var tabContent in content.Tabs.Skip(1))
                {
                    var node = GroupNode.Value.As<Node>();

                    _pivot.Pivot(tabContent.Title,
                        UI.PivotTitle(tabContent.Title),
                        () => tabContent.Content.Render(node, RenderingLocationOption.TeamsService, null),
                        showCount: false);
                }
            }

            // The pivot grows to fill the remaining height; the 100px height acts as its base size
            // within the vertical stack.
            return (CreateTitleBar(gn), _pivot.Grow(1).Height(100.px()));
        }

        void RefreshMembersCount()
        {
            // The result is written into _usersCount from a background task; the Defer views bound
            // to it update when it arrives.
            Task.Run(async ()=> {

                _usersCount.Value = await UserManagement.GetGroupMemberCountAsync(GroupNode.Value.UID);

            }).FireAndForget();
        }

        /// <summary>
        /// Builds the card for a non-member: profile picture, display name, member count and a
        /// request-to-join button.
        /// </summary>
        Stack CreateExternalGroupView(GroupNode gn)
        {
            var icon = Components.Nodes._AccessGroupRenderer
                   .GetGroupProfilePic(gn.UID, 100.px(), 100.px());

            var userStateButton = UI
                .Button("");

            RefreshMembersCount();

            // A user who has already requested gets a disabled button with the sent label;
            // otherwise the button sends the request when clicked.
            if (UserRequestedToJoin)
            {
                    userStateButton
                    .Disabled(true)
                    .SetIcon("fal fa-paper-plane")
                    .NoBackground()
                    .SetText($"Request to Join send")
                    .Width(200.px());
            }
            else
            {
                userStateButton
                .SetIcon("fal fa-check")
                .Success()
                .SetText($"Request to Join")
                .Width(200.px())
                .OnClick(() =>
                {
                    void OnClick()
                    {
                        Task.Run(async () =>
                        {
                            try
                            {
                                // The flag and the button style change only after the request
                                // succeeds; on failure an error toast is shown and the button
                                // stays clickable.
                                await UserManagement.RequestToJoinAccessGroupAsync(gn.UID);

                                UserRequestedToJoin = true;

                                userStateButton
                                    .Disabled(true)
                                    .SetIcon("fal fa-paper-plane")
                                    .NoBackground()
                                    .SetText($"Request to Join send");

                                userStateButton.IsSuccess = false;
                            }
                            catch
                            {
                                UI.Toast().Error(TNT.T.t("Error requesting to join team"));
                            }

                        }).FireAndForget();
                    }

                    OnClick();
                });
            }

            // Groups whose names start with "CN=" get no join button. ToTeamDisplayName shows such
            // names as AD groups.
            if (gn.Name.StartsWith("CN="))
                userStateButton.Collapse();

            return UI
                .HStack()
                .Children(
                    icon,
                    UI
                        .VStack()
                        .PL(16.px())
                        .Children(
                            UI.TextBlock(ToTeamDisplayName(gn.Name)).Large().Bold(),
                            UI.HStack()
                                .AlignItemsCenter()
                                .Children(
                                    UI.Defer<int>(_usersCount,
                                        currentUsersCount => UI.TextBlock(
                                                currentUsersCount < 1
                                                    ? TNT.T.t("No members")
                                                    : currentUsersCount < 2
                                                        ? TNT.T.t("1 member")
                                                        : TNT.T.t($"{currentUsersCount} members"))
                                            .Small()
                                            .P(8.px())
                                            .NoWrap()
                                            .Secondary()
                                            .AlignCenter()
                                            .AsTask()),
                                    userStateButton
                                )
                        )
                )
                .AlignItemsCenter();
        }

        /// <summary>
        /// For "CN=" names, keeps the text between "CN=" and the first comma, e.g.
        /// "CN=Sales,OU=Groups" gives "Sales (AD Group)". An empty part, as in "CN=,OU=Groups",
        /// falls through and returns the name unchanged. Other names are returned as they are.
        /// </summary>
        public static string ToTeamDisplayName(string teamName)
        {
            if (teamName.StartsWith("CN="))
            {
                // Split with a limit of 2 cuts only at the first comma, so a name with no comma
                // yields the whole string here.
                var cn = teamName.Split(new[] { ',' }, 2).First().Substring("CN=".Length);
                
                if(!string.IsNullOrEmpty(cn))
                    return TNT.T.t($"{cn} (AD Group)");
            }


            return teamName;
        }

        /// <summary>
        /// Builds the member/owner header: profile picture, display name, an actions menu when not
        /// in preview, the member count and a role badge.
        /// </summary>
        Stack CreateTitleBar(GroupNode gn)
        {
            var icon = Components.Nodes._AccessGroupRenderer
                   .GetGroupProfilePic(gn.UID, 100.px(), 100.px());

            var userTypeShowcase = UI.Button("");

            // The owner check comes first, so an owner who is also a member is shown as "Admin".
            if (UserIsOwner)
                userTypeShowcase
                    .NoHover()
                    .NoBackground()
                    .SetIcon(UIcons.FiPx)
                    .SetText("Admin");
             else if (UserIsMember)
                userTypeShowcase
                    .NoHover()
                    .NoBackground()
                    .SetIcon(UIcons.FiPeople)
                    .SetText("Member"); 
            else
                throw new System.InvalidOperationException("Should only be called as member or admin");

            // In a preview the chevron menu is replaced by an empty element.
            var showButtons = !IsPreview && (UserIsOwner || UserIsMember);

            return UI
                .HStack()
                .Children(
                    icon,
                    UI
                        .VStack()
                        .PL(16.px())
                        .Children
                        (
                            UI
                                .HStack()
                                .AlignItemsCenter()
                                .Children(
                                    UI.TextBlock(ToTeamDisplayName(gn.Name)).Large().Bold(),
                                    showButtons
                                        ? UI.Button("")
                                            .SetIcon(UIcons.FiChevronDown)
                                            .OnClick((b, __) =>
                                            {
                                                // The menu is rebuilt from GetTeamActions on every
                                                // click, so it reflects the flags as they are at
                                                // that moment.
                                                var cm = UI.ContextMenu();

                                                foreach (var t in GetTeamActions())
                                                {
                                                    var (b2, onClick) = t;

                                                    cm.Add(UI
                                                        .ContextMenuItem(b2)
                                                        .OnClick(onClick: (s, e) => onClick()));
                                                }

                                                cm.ShowFor(b);
                                            })
                                        : UI.Raw()
                                ),
                            UI.HStack()
                                .AlignItemsCenter()
                                .Children(
                                    UI.Defer<int>(_usersCount,
                                        currentUsersCount => UI.TextBlock(
                                                currentUsersCount == 1
                                                    ? "1 member"
                                                    : $"{currentUsersCount} members")
                                            .Small()
                                            .Secondary()
                                            .AlignCenter()
                                            .AsTask()),
                                    userTypeShowcase
                                )
                        )
                )
                .AlignItemsCenter();
        }

        /// <summary>
        /// Builds the modal for adding users to the team; its content is deferred until the current
        /// member list has loaded.
        /// </summary>
        public TutorialModal AddMembersModal()
        {
            var md = UI
                .TutorialModal();

            var doneButton = UI
                .Button("Done")
                .Primary()
                .OnClick(() =>
                {
                    md.Hide();
                });

            // Reloads the member lists when the modal closes, so the members tabs and the count
            // include the users added.
            md.OnHide(md2 => 
            {
                Task.Run(async () => await LoadUsersAsync(GroupNode.Value.UID)).FireAndForget();
            });
            md
                .SetTitle(TNT.T.t("Add users"))
                .SetHelpText(TNT.T.t("Invite other users to your team to get started."))
                .SetImageSrc("./assets/img/icons/contacts.svg")
                .SetFooterCommands(doneButton)
                .ContentPadding("0")
                .SetContent(UI
                    .Defer(async () =>
                    {
                        await LoadUsersAsync(GroupNode.Value.UID);

                        // The list of existing members and admins is captured once when the modal
                        // opens, so those users are excluded from the search results.
                        var alreadySelected = _users.Value.ToArray();

                        var searchArea = UI
                            .SearchArea(true)
                            .OnSearch(sr => sr
                                .SetBeforeTypesFacet("_User")
                                .WithExcludeUIDs(alreadySelected)
                            )
                            .Renderer(r => r                                
                                    .WithoutRanking()
                                    .WithCustomizedRenderer((hit, component) =>
                                    {
                                        // Each search hit is replaced by a row holding the
                                        // rendered hit and an add button.
                                        return new ReplacedResult(UI
                                            .HStack()
                                                .WS()
                                                .P(10)
                                                .Children(
                                                    component
                                                        .W(10)
                                                        .Grow(1),
                                                    
                                                    UI
                                                        .Button("")
                                                        .SetIcon(UIcons.FiUserAdd, "var(--tss-success-background-color)")
                                                        .OnClickSpinWhile(async () =>
                                                        {
                                                            // The rendered hit is looked up in the global table
                                                            // and faded out before the add request is sent,
                                                            // because users added in this session stay in the
                                                            // captured exclusion list until the modal reopens.
                                                            if(SearchRenderer.GlobalRenderedHits.TryGetValue(hit.Node.UID, out var hitCheck))
                                                            {
                                                               var val = hitCheck.Deref();
                                                               if(val != null)
                                                               {
                                                                    val.FadeThenCollapseAnimated(false);
                                                               }
                                                            }

                                                            await UserManagement.AddUsersToGroupAsync(
                                                                GroupNode.Value.UID,
                                                                new[] { hit.Node.UID });
                                                            
                                                        })
                                                ),
                                            component);
                                    })
                                    .WithNoResultsMessage(sr => Mosaik.UI
                                        .CenteredCardWithBackground(UI
                                        .TextBlock(TNT.T.t("It seems like you added everyone to this team already!"))
                                    ))
                                )
                        ;

                        // Switches the page to the members tab behind the modal, so the new
                        // members appear there once it closes.
                        _pivot.Select("members");

                        return searchArea.S<SearchArea>();


                    })
                );

            return md;
        }

        /// <summary>
        /// The search targets files the group owns together with the attachments of those files,
        /// and presets the content-type facet to the file types.
        /// </summary>
        IComponent CreateFilesSearchArea(UID128 groupUID)
        {
            return UI
                .SearchArea(true)
                .AppendToHeader(
                    UI.Button("")
                        .SetIcon(UIcons.FiCloudUpload)
                        .OnClick(() => new UploadModal().ShowForGroup(GroupNode.Value, () => _pivot.Select("files")))
                        .Tooltip(TNT.T.t("Upload Files"))

                )
                .OnSearch(sr =>
                {
                    sr.WithTargetQuery(
                        StartAt(groupUID)
                            .Out("_FileEntry", "_Owns")
                            .TakeAll()
                    
                            .Union(

                                StartAt(groupUID)
                                    .Out("_FileEntry", "_Owns")
                                    .Out("_FileEntry", "_HasAttachment")
                                    .TakeAll()
                            )
                    )
                    .SetValueFacet("_FileEntry.ContentType", allowMultiple: false, updateHits: true, updateFacetCounts:true, FileExtensions.FileTypeToContentType(FilesType.File));
                });
        }

        /// <summary>
        /// Targets only the files the group owns directly, with the content-type facet preset to
        /// emails.
        /// </summary>
        IComponent CreateEmailsSearchArea(UID128 groupUID)
        {
            return UI
                .SearchArea(true)
                .OnSearch(sr =>
                {
                    sr.WithTargetQuery(
                        StartAt(groupUID)
                            .Out("_FileEntry", "_Owns")                            
                            .TakeAll())
                    .SetValueFacet("_FileEntry.ContentType", allowMultiple: false, updateHits: true, updateFacetCounts: true, FileExtensions.FileTypeToContentType(FilesType.Email));
                });
        }

        /// <summary>
        /// Lays out the description (only when it is not blank), the team admins loaded on demand,
        /// a flexible spacer and, outside preview, the action buttons.
        /// </summary>
        IComponent CreateOverview(GroupNode gn)
        {
            var content = UI
                .VStack()
                .S<Stack>()
                .Children(
                    !string.IsNullOrWhiteSpace(gn.Description)
                        ? UI.HorizontalSeparator(UI.TextBlock("Description").Secondary().SemiBold().XSmall()).Left().PT(8.px())
                        : UI.Raw(),
                    !string.IsNullOrWhiteSpace(gn.Description)
                        ? UI.TextBlock(gn.Description).PaddingBottom(32.px())
                        : UI.Raw(),

                    UI.HorizontalSeparator(UI.TextBlock("Team Admins").Secondary().SemiBold().XSmall()).Left().PT(8.px()),
                    UI.Defer(async () =>
                    {
                        // An empty or null admin list shows a fallback text instead of the
                        // three-column list.
                        var admins = await UserManagement.GetGroupAdminMembersAsync(gn.UID);

                        if (admins != null && admins.Any())
                        {
                            return UI.ItemsList(
                                admins.Select(u =>
                                {
                                    return Team.CreateTeamMemberRow(u);
                                })
                                .ToArray(),
                                new[]
                                {
                                    33.percent(),
                                    33.percent(),
                                    33.percent()
                                });
                        }

                        return UI.TextBlock("None (This team was probably created using the API - try adding a team admin there!)");
                    }).PB(32.px()),
                    UI.Raw().H(10).Grow(1),
                    IsPreview
                        ? UI.Empty()
                        : UI.ItemsList(
                            GetTeamActionButtons(),
                            percentWidth: new[]
                            {
                                25.percent(),
                                25.percent(),
                                25.percent(),
                                25.percent()
                            })
                    );

            return content;
        }

        /// <summary>
        /// Starts a load and returns a Defer on _users and _adminUsers, so the list re-renders
        /// whenever either changes, including after each reload that follows a promote, demote or
        /// removal.
        /// </summary>
        IComponent CreateMembersTabForAdmin(GroupNode gn)
        {
            LoadUsersAsync(gn.UID).FireAndForget();

            return UI.Defer<IReadOnlyList<UID128>, IReadOnlyList<UID128>>(_users, _adminUsers, (users, adminUsers) =>
            {
                // An empty member list shows an empty-state card instead of the search area.
                if (users.Any())
                {
                    return UI
                        .SearchArea(true)
                        .AppendToHeader(
                            UI.Button("")
                                .SetIcon(UIcons.FiUserAdd)
                                .OnClick(() => AddMembersModal().Show())
                                .Tooltip(TNT.T.t("Add Members"))

                        )
                        .Renderer(r =>
                        {
                            r.WithCustomizedRenderer((searchHit, renderedSearchHit) =>
                            {
                                var st = UI
                                    .HStack()
                                    .WS()
                                    .AlignItemsCenter();

                                var removeFromTeam = UI
                                    .Button("")
                                    .SetIcon(UIcons.FiDelete, "var(--tss-danger-background-color)")
                                    .Tooltip(TNT.T.t("Remove this from the team"));

                                // The current user's own row gets only an explanatory tooltip and
                                // no click handler, so nobody can remove themselves here.
                                if (CurrentUser.UID == searchHit.Node.UID)
                                {
                                    removeFromTeam.Tooltip("Only other team admins can remove you from the team. If you're the only admin, add another user and ask him to remove you.");
                                }
                                else
                                {
                                    removeFromTeam.OnClickSpinWhile(async () =>
                                    {
                                        var yes = await UI
                                        .Dialog($"Remove \"{searchHit.Node.GetString(Schema.Property._User.FullName)}\" from this team?", showCloseIcon: true)
                                        .Content(UI.TextBlock($"The user '{searchHit.Node.GetString(Schema.Property._User.FullName)}' will lose access too all content shared within the team."))
                                        .OkCancelAsync();

                                        if (yes == Tesserae.Dialog.Response.Ok)
                                        {
                                            // After the removal, a background reload refreshes
                                            // _users, which re-renders this tab without the
                                            // removed user.
                                            await UserManagement.RemoveUserFromGroupAsync(gn.UID, searchHit.Node.UID);

                                            LoadUsersAsync(gn.UID).FireAndForget();
                                        }
                                    });
                                }

                                Button adminSwitch;

                                // A user in _adminUsers gets a demote button; other users get a
                                // promote button.
                                if (adminUsers.Contains(searchHit.Node.UID))
                                {
                                    adminSwitch = UI
                                        .Button("")
                                        .Tooltip(TNT.T.t("Remove team admin role"));

                                    // As with removal, the current user's own admin role cannot be
                                    // changed from this row.
                                    if (CurrentUser.UID == searchHit.Node.UID)
                                    {
                                        adminSwitch.SetIcon(UIcons.FiPx, "var(--tss-secondary-background-color)")
                                            .Tooltip(TNT.T.t("Only other team admins can remove you from the team. If you're the only admin, add another user and ask him to remove you."));
                                    }
                                    else
                                    {
                                        adminSwitch.SetIcon(UIcons.FiPx, "var(--tss-danger-background-color)")
                                            .OnClickSpinWhile(async () =>
                                            {
                                                var yes = await UI
                                                    .Dialog($"Remove team admin rights for \"{searchHit.Node.GetString(Schema.Property._User.FullName)}\"?", showCloseIcon: true)
                                                    .Content(UI.TextBlock($"The user '{searchHit.Node.GetString(Schema.Property._User.FullName)}' will still be a member of this team."))
                                                    .OkCancelAsync();

                                                if (yes == Tesserae.Dialog.Response.Ok)
                                                {
                                                    await UserManagement.DemoteAdmin(gn.UID, searchHit.Node.UID);

                                                    LoadUsersAsync(gn.UID).FireAndForget();
                                                }
                                            });
                                    }
                                }
                                else
                                {
                                    adminSwitch = UI
                                        .Button("")
                                        .SetIcon(UIcons.FiPx, "var(--tss-primary-background-color)")
                                        .Tooltip(TNT.T.t("Make user admin"));

                                    if (CurrentUser.UID == searchHit.Node.UID)
                                    {
                                        adminSwitch.Tooltip("Only other team admins can remove you from the team. If you're the only admin, add another user and ask him to remove you.");
                                    }
                                    else
                                    {
                                        adminSwitch.OnClickSpinWhile(async () =>
                                        {
                                            var yes = await UI
                                                .Dialog($"Give \"{searchHit.Node.GetString(Schema.Property._User.FullName)}\" admin rights for this team?", showCloseIcon: true)
                                                .Content(UI.TextBlock($"The user '{searchHit.Node.GetString(Schema.Property._User.FullName)}' will be able to manage this team."))
                                                .OkCancelAsync();

                                            if (yes == Tesserae.Dialog.Response.Ok)
                                            {
                                                await UserManagement.PromoteToAdmin(gn.UID, searchHit.Node.UID);

                                                LoadUsersAsync(gn.UID).FireAndForget();
                                            }
                                        });
                                    }
                                }

                                // The rendered hit shrinks to a 10px base and grows, leaving room
                                // for the two fixed buttons on the right.
                                st.Children(
                                    renderedSearchHit.W(10.px()).Grow(1),
                                    adminSwitch,
                                    removeFromTeam);

                                return new ReplacedResult(st, renderedSearchHit);

                            }, true);
                        })
                        .OnSearch(sr =>
                        {
                            // Limits the search to the loaded member UIDs and to user nodes.
                            sr.WithTargetUIDs(users.ToArray())
                              .SetBeforeTypesFacet("_User");
                        })
                        .AsTask<IComponent>();
                }
                else
                {
                    return Mosaik.UI.CenteredCardWithBackground(UI
                        .TextBlock(TNT.T.t("It's quite empty here, add more members to start!")))
                        .AsTask();
                }
            })
           .S<IDefer>();
        }

        /// <summary>
        /// The read-only members list: the same Defer-on-_users pattern as the admin tab, with no
        /// per-row controls.
        /// </summary>
        IComponent CreateMembersTab(GroupNode gn)
        {
            LoadUsersAsync(gn.UID).FireAndForget();

            return UI
                .Defer(_users, users =>
                {
                    if (users.Any())
                    {
                        return UI
                            .SearchArea(true)
                            .OnSearch(sr => sr
                                .WithTargetUIDs(users.ToArray())
                                .SetBeforeTypesFacet("_User")
                            )
                            .AsTask<IComponent>();
                    }
                    else
                    {
                        return Mosaik.UI.CenteredCardWithBackground(UI
                            .TextBlock(TNT.T.t("It's quite empty here!")))
                            .AsTask();
                    }
                })
                .S<IDefer>();
        }

        /// <summary>
        /// Builds a card with a round 32px photo and the user's name, falling back to the user name
        /// and then the email when a field is null.
        /// </summary>
        static IComponent CreateTeamMemberRow(UserResult user)
        {
            var icon = UI.Raw();

            icon.Content(
                UI.Image(Components.Nodes._UserRenderer.GetUserPhotoUrl(user.UID))
                 .W(32.px())
                 .H(32.px())
                 .Cover()
                 .Circle());

            return UI.Card(
                UI
                    .HStack()
                    .WS()
                    .AlignItemsCenter()
                    .S<Stack>()
                    .Children(icon,
                        UI
                            .TextBlock(user.FullName ?? user.UserName ?? user.Email)
                            .SemiBold()
                            .Primary()
                            .Ellipsis()
                            .PL(8.px())))
                .NoAnimation();
        }

        /// <summary>
        /// Loads admins and members through graph queries one after the other, then rebuilds the
        /// three observables. Admins are merged into _users because the two queries follow
        /// different edges, so an admin may not also appear among the members.
        /// </summary>
        async Task LoadUsersAsync(UID128 groupUID)
        {
            var admins = await StartAt(groupUID).Out("_User", "_HasAdmin").TakeAll().GetUIDsAsync();
            var users = await StartAt(groupUID).Out("_User", "_HasMember").TakeAll().GetUIDsAsync();

            _users.Clear();
            _users.AddRange(users.UIDs.Union(admins.UIDs));

            _adminUsers.Clear();
            _adminUsers.AddRange(admins.UIDs);

            // Counts each person once, e.g. members {A,B} and admins {B,C} give 3.
            _usersCount.Value = users.UIDs.Concat(admins.UIDs).Distinct().Count();
        }

        /// <summary>
        /// Renders the container built in the constructor, which is the Defer that follows
        /// GroupNode.
        /// </summary>
        public HTMLElement Render()
        {
            return _container.Render();
        }
    }
}
