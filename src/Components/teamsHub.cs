/*
 * Shows a teams page. It loads every access group along with the current user's memberships, admin
 * rights and pending join requests, wraps each group in a Team, and shows them as a searchable
 * list split into the user's teams and other teams, with the selected team beside it. The
 * constructor starts LoadAsync without awaiting it. The deferred view is rebuilt from the
 * observable team list each time that list changes. A shared settable observable carries the
 * selection: list cards write to it, the right pane renders from it, and, when not embedded, the
 * route query follows it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Mosaik.Schema;
using Mosaik.API;
using Mosaik.Components.Nodes;
using Tesserae;
using static H5.Core.dom;
using UID;
using TNT;

namespace Mosaik.Components
{
    public class TeamsHub : IComponent
    {
        /// <summary>
        /// Deferred component bound to _teams, and Render delegates to it.
        /// </summary>
        private readonly IComponent _container;
        private readonly bool _embedded;
        private readonly ObservableList<Team> _teams;
        /// <summary>
        /// Null means nothing is selected, and the right pane then renders empty.
        /// </summary>
        private readonly SettableObservable<Team> _selectedTeam = new SettableObservable<Team>(null);
        /// <summary>
        /// Static, so the renderer built on the first load is reused by every TeamsHub instance.
        /// </summary>
        private static Components.NodeRendering.NodeRendererDefinition _customTeamRenderer;
        /// <summary>
        /// Set only at the end of LoadAsync, so CreateView can tell "not loaded yet" apart from
        /// "loaded but no teams".
        /// </summary>
        private bool _loadedTeamsOnce;

        /// <summary>
        /// Top level page.
        /// </summary>
        public TeamsHub(bool embedded = false, UID128 selectedTeamUID = null, bool withTitle = true)
            : this(false, selectedTeamUID, false, embedded, withTitle)
        {
        }

        /// <summary>
        /// The page with the team teamuid selected; with createTeam the new-team form opens at once; with
        /// overrideAccess the team opens even when the user is neither its member nor its admin (otherwise
        /// such a team is only listed).
        /// </summary>
        public TeamsHub(bool createTeam, UID128 teamuid, bool overrideAccess, bool embedded = false, bool withTitle = true)
        {
            var selectedTeamUID = teamuid;
            _overrideAccess = overrideAccess;
            _embedded = embedded;

            _teams = new ObservableList<Team>();
            // The lambda captures the constructor's selectedTeamUID, so each rebuild of the view
            // applies that initial selection again when the team is present and accessible.
            _container = UI.Defer(_teams, (IReadOnlyList<Team> memberOf) => CreateView(memberOf, selectedTeamUID, withTitle).AsTask()).S();
            // Not awaited, so the first render takes the loading branch of CreateView.
            LoadAsync().FireAndForget();
            // Opens the create form straight away, without waiting for the team list to load.
            if (createTeam) ShowNewTeam();
        }

        private readonly bool _overrideAccess;

        /// <summary>
        /// Create view for the list of teams
        /// </summary>
        private IComponent CreateView(IReadOnlyList<Team> teams, UID128 selectedTeamUID = null, bool withTitle = true)
        {
            //While loading, display a loading message
            if (!_loadedTeamsOnce) 
            {
                return UI.BackgroundArea(
                    UI.Card(
                        UI.TextBlock(T.t("Loading...")
                        )));
            } 

            else if (teams.Any())
            {
                if (selectedTeamUID != null)
                {
                    // Without overrideAccess, a team the user neither belongs to nor administers
                    // stays in the list but is not opened.
                    if (teams.Any(t => t.GroupNode.Value.UID == selectedTeamUID && (_overrideAccess || t.UserIsMember || t.UserIsOwner)))
                        _selectedTeam.Value = teams.First(t => t.GroupNode.Value.UID == selectedTeamUID);
                }

                // Embedded hubs leave the address alone. Otherwise each selection change rewrites
                // it as #/teams?teamuid=<uid> through Router.Replace, whereas ShowNewTeam uses
                // Router.Navigate.
                if(!_embedded)
                    _selectedTeam.Observe(t =>
                    {
                        if (_selectedTeam.Value != null && _selectedTeam.Value.GroupNode.Value.UID != null)
                        {
                            // Runs the route update as a separate fire-and-forget task instead of
                            // inside the observer callback.
                            Task.Run(() =>
                            {
                                Router.Replace($"#/teams"
                                .WithQueryParams(
                                    new Dictionary<string, string>{
                                        { "teamuid", _selectedTeam.Value.GroupNode.Value.UID }
                                    })
                                );
                            }).FireAndForget();
                        }
                        
                    });

                // The left pane is a fixed 300px column holding the list and the new-team button.
                // The right pane re-renders whenever _selectedTeam changes.
                var container = UI.SplitView()
                    .LeftIsSmaller(300.px())
                    .NotResizable()
                    .S()
                    .Left(
                        UI.VStack()
                            .S()
                            .Children(
                                TeamsList(teams, T.t("It's quite empty here, create a new team to start!")),
                                UI.Button(T.t("New Team")).SetIcon(UIcons.Add, size: TextSize.Small).Primary().OnClick(() => ShowNewTeam())
                            )
                    )
                    .Right(
                        UI.Defer(_selectedTeam, (Team team) => team != null ? team.S().AsTask() : UI.Raw().AsTask()).S());

                if (withTitle)
                {
                    // Wraps the split view in a hub section titled Teams, passing "#/teams" and
                    // "#/" as its routes.
                    return Mosaik.UI.HubStack(T.t("Teams"),"#/teams", "#/")
                    .Section(
                        container
                    );
                }
                return container;
            } 

            //Create a new team if none exists
            else {
                // Reached only after loading finds no teams at all. The creation form is shown
                // inline, and its callback reloads with the new group selected; changing _teams
                // then rebuilds the view into the list branch.
                var createTeam = Team.EditTeamModal(null, async (createdGroupUID) =>
                {
                    await LoadAsync(createdGroupUID);
                });

                return UI.BackgroundArea(createTeam.ShowEmbedded());
            }
        }

        /// <summary>
        /// Create a Team
        /// </summary>
        private void ShowNewTeam()
        {
            // After creation, the list is reloaded with the new uid selected before navigating.
            // This order matters because the add-members modal at the end is opened on whatever
            // _selectedTeam holds after that reload.
            Team.ShowCreateTeam(async (createdGroupUID) =>
            {
                await LoadAsync(createdGroupUID);
                Router.Navigate($"#/teams"
                    .WithQueryParams(
                        new Dictionary<string, string>{
                            { "teamuid", createdGroupUID }
                        })
                    );

                _selectedTeam.Value.AddMembersModal().Show();

            });
        }

        /// <summary>
        /// Lefthand sidebar component
        /// A list of teams displayed in a searchable group
        /// Grouped into teams you belong to and other teams
        /// </summary>
        private IComponent TeamsList(IReadOnlyList<Team> teams, String noResultsMessage)
        {

            // The list starts at 100px high and grows to fill the left column; an empty list shows
            // noResultsMessage in a centered card.
            return UI.Stack()
            .Children(
                        UI.SearchableGroupedList(teams
                                .Select(t => new SearchableTeam(t, _selectedTeam)).ToArray(),
                            (String group) => UI.HorizontalSeparator(UI.TextBlock(group).SemiBold().Secondary().XSmall().Left()).PT(8)
                        ).Height(100.px())
                            .WithNoResultsMessage(() => UI.CenteredCardWithBackground(UI.TextBlock(noResultsMessage)))
                            .Grow()
                );
        }

        /// <summary>
        /// Specific card from the display of several teams
        /// </summary>
        internal class SearchableTeam : ISearchableGroupedItem
        {
            /// <summary>
            /// Evaluates both flags, since | does not short-circuit. An owner or member lands in
            /// "My Teams"; every other team lands in "Other Teams".
            /// </summary>
            public string Group => (_team.UserIsOwner |_team.UserIsMember) ? "My Teams" : "Other Teams";

            private readonly Team _team;
            private readonly Card _rendered;

            public SearchableTeam(Team team, SettableObservable<Team> selectedTeam)
            {
                _team = team;
                
                // The card is built once per wrapper, and Render returns this same instance every
                // time.
                _rendered = UI.Card(UI.HStack().WS().JustifyContent(ItemJustify.Left).AlignItemsCenter().Children(
                UI.HStack().WS().Children(
                    //Profile Pic
                    _AccessGroupRenderer.GetGroupProfilePic(team.GroupNode.Value.UID, 32.px(), 32.px()),

                    //Name
                    UI.TextBlock(Team.ToTeamDisplayName(team.Name)).AlignCenter().PL(8).Ellipsis().Grow(1).W(200.px())
                    ),
                team.UserIsOwner? UI.Icon(UIcons.Shield, size: TextSize.Small).Tooltip(T.t("You are admin of this team")) : UI.Raw())
                )
                .Grow(1).W(200.px());

                //Set background color to selected team
                selectedTeam.Observe(currentlySelectedTeam =>
                    _rendered.BackgroundColor(currentlySelectedTeam == _team ?
                        "var(--tss-default-background-hover-color)" :
                        "")
                );

                // Writing to the shared observable both highlights this card and swaps the right
                // pane to this team.
                _rendered.OnClick(() =>
               {
                   selectedTeam.Value = _team;
               });
            }

            /// <summary>
            /// Case-insensitive substring match. For example, "DATA" matches a team named "Big data
            /// crew".
            /// </summary>
            public bool IsMatch(string searchTerm) => _team.Name.ToLower().Contains(searchTerm.ToLower());

            public IComponent Render() => _rendered;
        }

        #region Database Requests

        private async Task LoadAsync(UID128 selectTeam = null)
        {
            // The three queries run concurrently. The join-request query runs afterwards because
            // it needs every group UID from the first result.
            var (teams, userTeams, userAdminTeams) = await Tesserae.TaskExtensions.WhenAll(
                UserManagement.ListAccessGroupsAsync(),
                UserManagement.GetUserAccessGroupsAsync(CurrentUser.UID),
                UserManagement.GetAdminAccessGroupsAsync(CurrentUser.UID));
            
            var userRequestToJoinTeams = 
                await UserManagement.GetRequestToJoinAccessGroupsAsync(CurrentUser.UID, teams.Select(t => t.UID).ToArray());

            // Hash sets keep the per-team membership, admin and request checks constant-time.
            var alreadyMember = new HashSet<UID128>(userTeams.Select(t => t.UID));
            var alreadyOwner = new HashSet<UID128>(userAdminTeams.Select(t => t.UID));
            var alreadyRequestedAccess = new HashSet<UID128>(userRequestToJoinTeams);

            Team selectedTeam = null;

            if (_customTeamRenderer == null)
            {
                _customTeamRenderer = _AccessGroupRenderer.GetCustomRenderer();
            }

            // Replaces the list contents in place, so the observers of _teams see the new set.
            // Each Team receives a callback that reloads with its own uid selected.
            _teams.Clear();
            _teams.AddRange(teams.Select(t => {
                var team = new Team(t,
                    alreadyMember.Contains(t.UID),
                    alreadyOwner.Contains(t.UID),
                    alreadyRequestedAccess.Contains(t.UID),
                    _customTeamRenderer, async teamUID => 
                {
                    await LoadAsync(teamUID);
                });

                // Matched by UID. When selectTeam is null or missing from the results,
                // selectedTeam stays null.
                if(selectTeam != null && t.UID.Equals(selectTeam))
                {
                    selectedTeam = team;
                }

                return team;
            }));

            // Always assigned, so a reload without a matching uid clears any previous selection.
            _selectedTeam.Value = selectedTeam;

            // Marks the first load as done, which lets CreateView stop showing the loading card.
            _loadedTeamsOnce = true;
        }
        #endregion

        #region Render
        /// <summary>
        /// Renders the deferred container, which tracks the current _teams contents.
        /// </summary>
        public HTMLElement Render() => _container.Render();
        #endregion
    }
}
