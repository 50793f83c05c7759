/*
 * Builds the app card shown for one data connector or widget type, wrapping a
 * UserDataConnectorTask together with the display name, icon and description used to draw it.
 * Either constructor fixes TaskType and looks up display data. Render then builds the card once,
 * choosing connect and disconnect callbacks from the type, and caches it in _container so every
 * later render reuses it. SourceShortcut lays the card out from the task's AuthState, running its
 * async callbacks in the background behind a spinner. SwitchToCompact and SwitchToSpace only take
 * effect if called before the first Render, and ChangeToAllowableAppToggle replaces the cached
 * card with one that toggles the type in the saved apps allow list.
 */
using H5;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.Schema;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tesserae;
using Tesserae.HTML;
using TNT;
using static H5.Core.dom;

namespace Mosaik.Components
{
    /// <summary>
    /// Is both an ISearchableTask and an IComponent, so the same object can be listed, searched and
    /// rendered. Its display properties stay settable after construction, so AlternativeName can
    /// rename it.
    /// </summary>
    public sealed class UserDataConnectorTaskComponent : ISearchableTask, IComponent
    {
        // The connectors offered directly from the sidebar's mail and calendar menus.
        public const ScheduledTaskType GMAIL = ScheduledTaskType.GmailTask;
        public const ScheduledTaskType YAHOO_MAIL = ScheduledTaskType.YahooImapTask;
        public const ScheduledTaskType OUTLOOK_MAIL = ScheduledTaskType.MicrosoftOutlookTask;
        public const ScheduledTaskType OTHER_EMAIL = ScheduledTaskType.ImapTask;
        public const ScheduledTaskType PST_ARCHIVE = ScheduledTaskType.EmailArchive;
        public const ScheduledTaskType OUTLOOK_MAIL_D = ScheduledTaskType.Outlook;
        public const ScheduledTaskType GOOGLE_CALENDAR = ScheduledTaskType.GoogleCalendarTask;
        public const ScheduledTaskType OUTLOOK_CALENDAR = ScheduledTaskType.MicrosoftOutlookCalendarTask;

        /// <summary>
        /// The wrapped task. It is shared, not copied, when passed to the second constructor, so
        /// AuthState changes made here, such as the one in Render, are visible to whoever else
        /// holds it.
        /// </summary>
        public readonly UserDataConnectorTask Task;

        public string DisplayName { get; set; }
        public string ImageSrc { get; set; }
        public string Description { get; set; }
        public ScheduledTaskType TaskType { get; set; }
        /// <summary>
        /// Only read when the card is drawn in the Disconnected state, where it switches the button
        /// text from "Connect" to "Connect new acccount".
        /// </summary>
        public bool IsConnectAgain { get; set; }

        /// <summary>
        /// Lazily built card. Once set, Render returns it as is, so changes to the display
        /// properties or the layout flags made after the first Render are not picked up.
        /// </summary>
        private IComponent _container;
        /// <summary>
        /// Layout flags read only inside SourceShortcut. Compact wins over space if both are set.
        /// </summary>
        private bool _isCompact = false;
        private bool _isSpace = false;

        /// <summary>
        /// Builds a fresh, disconnected task for a type that has no server-side task yet. The
        /// switch sets IsCuriosityAuth to true for the first group of types and false for the
        /// second. The third group leaves it at whatever the new task holds. Any type missing from
        /// all three groups throws ArgumentOutOfRangeException, so a new enum member has to be
        /// added to one group before this constructor can be used with it.
        /// </summary>
        public UserDataConnectorTaskComponent(ScheduledTaskType type)
        {
            Task = new UserDataConnectorTask();

            switch (type)
            {
                case ScheduledTaskType.GoogleDriveTask:
                case ScheduledTaskType.GoogleCalendarTask:
                case ScheduledTaskType.GmailTask:
                case ScheduledTaskType.YahooImapTask:
                case ScheduledTaskType.MicrosoftSharePointTask:
                case ScheduledTaskType.MicrosoftOneDriveTask:
                case ScheduledTaskType.MicrosoftTeamsTask:
                case ScheduledTaskType.MicrosoftOutlookTask:
                case ScheduledTaskType.MicrosoftOutlookCalendarTask:
                case ScheduledTaskType.JiraTask:
                case ScheduledTaskType.ConfluenceTask:
                case ScheduledTaskType.NotionTask:
                case ScheduledTaskType.TwitterTask:
                case ScheduledTaskType.SalesforceTask:
                case ScheduledTaskType.PCloudPersonalTask:
                case ScheduledTaskType.EvernoteTask:
                case ScheduledTaskType.HubSpotTask:
                case ScheduledTaskType.BoxTask:
                case ScheduledTaskType.ZenDeskTask:
                case ScheduledTaskType.GitHubTask:
                case ScheduledTaskType.SlackTask:
                case ScheduledTaskType.DropboxBusinessTask:
                    Task.IsCuriosityAuth = true;
                    break;
                case ScheduledTaskType.JsonFileTask:
                case ScheduledTaskType.COG:
                case ScheduledTaskType.CsvFileTask:
                case ScheduledTaskType.XmlFileTask:
                case ScheduledTaskType.CalendarFileTask:
                case ScheduledTaskType.PersonalAuth:
                case ScheduledTaskType.ExcelFileTask:
                case ScheduledTaskType.LinkCollectionTask:
                case ScheduledTaskType.GenericOAuth2Task:
                case ScheduledTaskType.GenericBasicAuthTask:
                case ScheduledTaskType.ImapTask:
                case ScheduledTaskType.RssFeedTask:
                case ScheduledTaskType.IFTTT:
                case ScheduledTaskType.SoundCloudTask:
                case ScheduledTaskType.DisplayTextTask:
                case ScheduledTaskType.DisplayBulletListTask:
                case ScheduledTaskType.ImagesTask:
                case ScheduledTaskType.SingleLineDisplayTask:
                case ScheduledTaskType.TwoLineDisplayTask:
                case ScheduledTaskType.SinglePlaceDisplayTask:
                case ScheduledTaskType.PlaceListTask:
                case ScheduledTaskType.ColorPaletteGeneratorTask:
                case ScheduledTaskType.ColorSchemeGeneratorTask:
                case ScheduledTaskType.LoremIpsumGeneratorTask:
                case ScheduledTaskType.RollDiceTask:
                case ScheduledTaskType.CreateGuidTask:
                case ScheduledTaskType.CreatePasswordTask:
                case ScheduledTaskType.FlipACoinTask:
                case ScheduledTaskType.MultipleTodosTask:
                case ScheduledTaskType.GoogleSheetsTask:
                case ScheduledTaskType.MicrosoftExcelTask:
                case ScheduledTaskType.GoogleAnalyticsTask:
                case ScheduledTaskType.HolidaysTask:
                case ScheduledTaskType.SelectTask:
                case ScheduledTaskType.SliderTask:
                case ScheduledTaskType.ToggleTask:
                case ScheduledTaskType.CheckTask:
                case ScheduledTaskType.CounterTask:
                case ScheduledTaskType.GoogleDocsTask:
                case ScheduledTaskType.MicrosoftOneNoteTask:
                case ScheduledTaskType.YouTubeTask:
                case ScheduledTaskType.IRCTask:
                case ScheduledTaskType.SpotifyTask:
                case ScheduledTaskType.VimeoTask:
                case ScheduledTaskType.ImageCarouselTask:
                case ScheduledTaskType.ImageGridTask:
                case ScheduledTaskType.NumberRollerTask:
                case ScheduledTaskType.WebhookTask:
                case ScheduledTaskType.ColorGridTask:
                case ScheduledTaskType.EchartsTask:
                case ScheduledTaskType.TimerTask:
                    Task.IsCuriosityAuth = false;
                    break;
                case ScheduledTaskType.Invalid:
                case ScheduledTaskType.BasicAuth:
                case ScheduledTaskType.NoAuth:
                case ScheduledTaskType.NoSearch:
                case ScheduledTaskType.CustomAuth:
                // The types of ConnectedApps.PlaceholderTasks, which build a card for each.
                case ScheduledTaskType.EmailArchive: case ScheduledTaskType.GoogleDrive: case ScheduledTaskType.ObsidianDataTask: case ScheduledTaskType.Notion: case ScheduledTaskType.Safari: case ScheduledTaskType.Dropbox:
                case ScheduledTaskType.IMessages: case ScheduledTaskType.RssTask: case ScheduledTaskType.ServiceNow: case ScheduledTaskType.TeamsDataTask: case ScheduledTaskType.SlackDataTask: case ScheduledTaskType.OneDriveDataConnector:
                case ScheduledTaskType.Gmail: case ScheduledTaskType.EvernoteDataTask: case ScheduledTaskType.Zendesk: case ScheduledTaskType.Airtable: case ScheduledTaskType.Trello: case ScheduledTaskType.LinearDataTask:
                case ScheduledTaskType.GoogleCalendar: case ScheduledTaskType.AnythingLLMDesktopTask: case ScheduledTaskType.OutlookCalendar: case ScheduledTaskType.PerplexityCalendar: case ScheduledTaskType.GmailCalendar: case ScheduledTaskType.OneNote:
                case ScheduledTaskType.Loom: case ScheduledTaskType.Asana: case ScheduledTaskType.GitLab: case ScheduledTaskType.Bitbucket: case ScheduledTaskType.Figma: case ScheduledTaskType.RoamResearch: case ScheduledTaskType.ClickUp: case ScheduledTaskType.Quip:
                case ScheduledTaskType.DropboxPaper: case ScheduledTaskType.ClaudeDesktopTask: case ScheduledTaskType.ChatGPTDesktopTask: case ScheduledTaskType.OpenWebUITask: case ScheduledTaskType.Lamina: case ScheduledTaskType.Zoom: case ScheduledTaskType.TanaDesktopApp:
                case ScheduledTaskType.LmStudioTask: case ScheduledTaskType.CherryStudio: case ScheduledTaskType.LocalLlamaTask: case ScheduledTaskType.Pipedrive: case ScheduledTaskType.Intercom: case ScheduledTaskType.Websecretary: case ScheduledTaskType.CoachingCenter: case ScheduledTaskType.Zotero:
                    // Types listed here are accepted but leave IsCuriosityAuth untouched.
                    break; //nothing
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // The type is stored on the task by its enum name, which is the form the second
            // constructor parses back through MaybeGetTaskType.
            Task.TaskTypeName = type.ToString();
            Task.AuthState = AuthState.Disconnected;

            TaskType = type;
            // On success only the name and icon are set. Description stays null, and the card
            // hides it because it checks with IsNullOrWhiteSpace.
            if (Sources.TryInitFromTaskType(TaskType, out string displayName, out string icon))
            {
                DisplayName = displayName;
                ImageSrc = icon;
            }
            else
            {
                // Fallback when the type has no registered display data. The empty image source
                // still produces an image element in the card.
                DisplayName = "Unknown DataSource Type";
                ImageSrc = "";
                Description = "";
            }
        }

        /// <summary>
        /// Wraps an existing task, typically one loaded from the server. The task's TaskTypeName
        /// must parse to a known ScheduledTaskType, otherwise an ArgumentException naming the task
        /// parameter is thrown. Unlike the other constructor, this one does not run the type
        /// switch, so IsCuriosityAuth and AuthState are kept as the task already has them.
        /// </summary>
        public UserDataConnectorTaskComponent(UserDataConnectorTask task)
        {
            Task = task;

            var maybeType = UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName);
            if (maybeType is null) throw new ArgumentException("unknown task type", nameof(task));

            TaskType = maybeType.Value;
            if (Sources.TryInitFromTaskType(TaskType, out string displayName, out string icon))
            {
                DisplayName = displayName;
                ImageSrc = icon;
                // Explicitly cleared, so the card shows no description line for registered types.
                Description = null;
            }
            else
            {
                // A type with no registered display data shows the name and image the server gave the task.
                DisplayName = task.DisplayName ?? "Unknown DataSource Type";
                ImageSrc = task.Image ?? "";
                Description = "";
            }
        }

        /// <summary>
        /// Overrides the name and icon after construction and returns the same instance, so a call
        /// can be chained where an ISearchableTask is expected. It only affects the card if called
        /// before the first Render.
        /// </summary>
        internal ISearchableTask AlternativeName(string displayName, string icon)
        {
            DisplayName = displayName;
            ImageSrc = icon;
            return this;
        }

        /// <summary>
        /// Builds the visual card. onClickAsync runs when the card or its action button is used.
        /// onDisconnect, when not null, adds a disconnect button in the Expirred and Broken states.
        /// The compact and space variants return before either callback is wired and only navigate.
        /// </summary>
        private IComponent SourceShortcut(Func<Task> onClickAsync, Func<Task> onDisconnect)
        {
            var onClick = new Action(() =>
            {
                // Navigates to the browse page while the task has no UID yet, which is the case
                // for tasks built from a bare type, and otherwise to the space for this app's UID.
                Router.Navigate(UID.UID128.IsNull(Task.TaskUID) ? "#/browse" : DefaultRoutes.Spaces.ForApp(Task.TaskUID));
            });

            if (_isCompact)
            {
                return UI.CircleButton(ImageSrc, onClick)
                        .Tooltip(DisplayName);
            }

            if (_isSpace)
            {
                return Mosaik.Views.SpacesView.SpaceButton(
                    ImageSrc, DisplayName, onClick);
            }

            // Stays false unless a state case turns it on. A state not handled by any case below
            // therefore yields a card whose body click does nothing and whose tools area is empty.
            var enableFullCardClick = false;
            var btn = UI.Button("");
            // The action button inside the card. It is shared by all state cases and by
            // onClickMethod, which shows the spinner on it while the callback runs.
            var statusBtn = UI.Button("");
            IComponent img = UI.Empty();
            IComponent status = UI.Empty();
            IComponent tools = UI.Empty();

            // Runs onClickAsync on a background task so the click handler returns at once. The
            // finally block removes the spinner even when the callback throws. With a null
            // callback a click does nothing at all.
            Action onClickMethod = () =>
            {
                if (onClickAsync != null)
                {
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        statusBtn.ToSpinner();
                        try
                        {
                            await onClickAsync();
                        }
                        finally
                        {
                            statusBtn.UndoSpinner();
                        }
                    }).FireAndForget();
                }
            };

            switch (Task.AuthState)
            {
                case AuthState.Connected:
                    // The live status widget needs the task UID, so a connected task without one
                    // shows an empty status area.
                    if (Task.TaskUID != null)
                    {
                        status = new DataTaskStatus(Task.TaskUID, DataTaskStatus.DataTaskStatusUILocation.Embedded, 8, false, true)
                            .WS().PR(8);
                    }
                    btn.RemoveTooltip();

                    // Simple-connect types get an explicit action button wired to onClickMethod.
                    // The full-card click is turned off so that a click on that button does not
                    // also run the callback a second time through the card's own handler.
                    if (UserDataConnectorTaskHelper.IsSimpleConnect(TaskType))
                    {
                        tools = statusBtn.SetText("Disconnect".t()).NoWrap()
                            .Foreground("var(--tss-danger-background-color)").NoBorder()
                            .Class("app-card-btn")
                            .OnClick(() =>
                            {
                                onClickMethod();
                            });

                        enableFullCardClick = false;
                    }
                    else
                    {
                        // Unlike the branch above, this button gets no handler of its own. A click
                        // on it reaches the card's handler, which runs the callback because
                        // enableFullCardClick is true here.
                        tools = statusBtn.SetText("Configure".t()).NoBorder().NoWrap()
                            .SetIcon(UIcons.Configure)
                            .Class("app-card-btn");

                        enableFullCardClick = true;
                    }

                    break;
                case AuthState.Expirred:
                    img = UI.Image("./assets/img/icons/error.svg")
                        .Contain()
                        .Class("app-card-warning-img")
                        .Tooltip("Authorization expired. Authorize again to keep it synchronized.".t());

                    enableFullCardClick = true;
                    // The tooltip is marked interactive, so the pointer can move into it without
                    // it closing.
                    btn.Tooltip(
                        tooltip: CreateExpiredTooltip(),
                        interactive: true);

                    var disconnnectBtn = UI.Button("")
                        .SetIcon(UIcons.Leave, "var(--tss-danger-background-color)").NoWrap().NoBorder()
                        .Class("app-card-btn")
                        .Tooltip("Disconnect");
                    
                    if (onDisconnect != null)
                    {
                        disconnnectBtn
                            .OnClick((b, e) =>
                            {
                                // The disconnect button sits inside the clickable card. Stopping
                                // propagation keeps the card's handler, which would start the
                                // reconnect callback, from also firing.
                                e.stopPropagation();
                                e.preventDefault();
                                // Uses the same background-and-spinner pattern as onClickMethod,
                                // but the spinner goes on this button rather than on the shared
                                // status button.
                                System.Threading.Tasks.Task.Run(async () =>
                                {
                                    disconnnectBtn.ToSpinner();
                                    try
                                    {
                                        await onDisconnect();
                                    }
                                    finally
                                    {
                                        disconnnectBtn.UndoSpinner();
                                    }
                                }).FireAndForget();
                            });
                    }

                    // Without a disconnect callback, the slot is filled with an empty component so
                    // the Reconnect button keeps its position on the right.
                    tools = UI.HStack().Children(
                        onDisconnect is null ? UI.Empty() : disconnnectBtn,
                        statusBtn.SetText("Reconnect".t()).NoWrap()
                            .Primary().NoBorder()
                            .Class("app-card-btn"));

                    break;
                case AuthState.Disconnected:
                    // A disconnected card connects from anywhere on its surface. The Connect
                    // button has no handler of its own and relies on the card's handler.
                    enableFullCardClick = true;

                    btn.Tooltip(
                       tooltip: CreateConnectTooltip(),
                       interactive: true,
                       ignoreToast: true);
                       

                    // The text choice between "Connect" and "Connect new acccount" depends only on
                    // IsConnectAgain.
                    tools = statusBtn.SetText((IsConnectAgain) ? "Connect new acccount".t() : "Connect".t()).NoWrap()
                        .Success().NoBorder()
                        .Class("app-card-btn")
                        .Class("app-card-connect");
                    break;
                // Same layout as the Expirred case, differing in the warning and tooltip texts and
                // in using its own disconnect button instance, disconnnectBtn2.
                case AuthState.Broken:
                    img = UI.Image("./assets/img/icons/error.svg")
                        .Contain()
                        .Class("app-card-warning-img")
                        .Tooltip("Please update the configuration for this app.".t());

                    enableFullCardClick = true;
                    btn.Tooltip(
                        tooltip: CreateErrorTooltip(),
                        interactive: true);

                    var disconnnectBtn2 = UI.Button("")
                        .SetIcon(UIcons.Leave, "var(--tss-danger-background-color)").NoWrap().NoBorder()
                        .Class("app-card-btn")
                        .Tooltip("Disconnect");

                    if (onDisconnect != null)
                    {
                        disconnnectBtn2
                            .OnClick((b, e) =>
                            {
                                e.stopPropagation();
                                e.preventDefault();
                                System.Threading.Tasks.Task.Run(async () =>
                                {
                                    disconnnectBtn2.ToSpinner();
                                    try
                                    {
                                        await onDisconnect();
                                    }
                                    finally
                                    {
                                        disconnnectBtn2.UndoSpinner();
                                    }
                                }).FireAndForget();
                            });

                    }

                    tools = UI.HStack().Children(
                        onDisconnect is null ? UI.Empty() : disconnnectBtn2,
                        statusBtn.SetText("Reconnect".t()).NoWrap()
                            .Primary().NoBorder()
                            .Class("app-card-btn"));

                    break;
                // While a disconnect is in progress the full-card click stays off. The status
                // button's content is replaced by a spinner and a label, but a click on it still
                // runs onClickMethod.
                case AuthState.Disconnecting:
                    btn.Tooltip(
                       tooltip: CreateDisconnectingTooltip(),
                       interactive: true);

                    tools = statusBtn.NoBorder().NoBackground().NoWrap()
                        .ReplaceContent(UI.HStack().Children(
                            UI.Spinner(),
                            UI.TextBlock("Disconnecting...".t()).PL(8).Danger()))
                        .OnClick(() =>
                        {
                            onClickMethod();
                        });

                    break;

            }

            // Layout: the icon on the left, then a column holding the name, the optional
            // description and the warning image, and below them the status area, which grows to
            // fill the width, with the tools pushed to the right.
            var container = UI.HStack().S()
                .Children(
                    UI.Image(ImageSrc)
                        .Contain()
                        .Class("app-card-img"),

                    UI.VStack().W(10).Grow(1)
                        .HS().JustifyContent(ItemJustify.Start)
                        .PT(10).PL(4)
                        .Children(
                            UI.HStack().WS().AlignItemsCenter()
                                .Children(
                                    UI.VStack().W(10).Grow(1)
                                        .Children(
                                            UI.TextBlock(DisplayName).SemiBold().NoWrap().Ellipsis(),

                                            UI.If(!string.IsNullOrWhiteSpace(Description),
                                                UI.TextBlock(Description).Secondary())
                                        ),
                                    img),

                            UI.HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.End)
                            .Children(
                                status.W(10.px()).Grow(1),
                                tools
                            )
                        )
                );

            // One handler for the whole card, gated by the flag set in the state switch. It reads
            // the flag when clicked, but the flag is settled before the card is returned.
            btn.OnClick(() =>
            {
                if (enableFullCardClick)
                {
                    onClickMethod();
                }
            });

            // ReplaceContent swaps out the empty text the button was created with for the built
            // layout.
            return btn
                .TextLeft()
                .Class("app-card").ReplaceContent(container);
        }

        private static IComponent CreateDisconnectingTooltip()
        {
            return UI.TextBlock("Removing this app, this might take a few moments...".t());
        }

        private static IComponent CreateErrorTooltip()
        {
            return UI.TextBlock("Sorry, there is an error with this app. Click to reconnect and try again.".t());
        }

        /// <summary>
        /// The tooltip lists the type's benefits as returned by
        /// UserDataConnectorTaskHelper.GetBenefits, under a title that includes DisplayName.
        /// </summary>
        private IComponent CreateConnectTooltip()
        {
            return UI.VStack().Class("app-benefits").Children(
                UI.TextBlock($"Connect {DisplayName} for:".t()).Class("app-benefits-title"),
                UserDataConnectorTaskHelper.GetBenefits(TaskType));
        }

        private static IComponent Benefit(UIcons icon, string text)
        {
            return UI.HStack().Class("app-benefit").AlignItemsCenter().NoWrap().Children(
                UI.Icon(icon).Class("app-benefit-ico"),
                UI.TextBlock(text).Class("app-benefit-text"));
        }

        internal static IComponent CreateExpiredTooltip()
        {
            return UI.TextBlock("You need to re-authorize Curiosity to access your account".t());
        }

        private static IComponent CreateTheDamnGoogleSignInButton()
        {
           return UI.HStack().WS().NoWrap().Children(
                UI.Image("./assets/img/icons/logos/google.svg")
                    .W(18).H(18).Contain(),
                UI.TextBlock("Sign In with Google".t()).NoWrap().PL(16));
        }

        /// <summary>
        /// Only effective before the first Render, because Render caches the built card. It returns
        /// this for chaining.
        /// </summary>
        public UserDataConnectorTaskComponent SwitchToCompact()
        {
            _isCompact = true;
            return this;
        }

        /// <summary>
        /// Like SwitchToCompact, but it selects the space-button layout and returns the instance as
        /// an IComponent.
        /// </summary>
        internal IComponent SwitchToSpace()
        {
            _isSpace = true;
            return this;
        }

        /// <summary>
        /// Matches a task type name against a fixed list with exact, case-sensitive string
        /// comparison. Any other name, null included, returns false. The list is kept separately
        /// from the constructor's enum switch, so it has to be edited on its own when types are
        /// added.
        /// </summary>
        public static bool IsUserDataTask(string taskType)
        {
            switch (taskType)
            {
                case "GoogleDriveTask":
                case "GoogleCalendarTask":
                case "GmailTask":
                case "YahooImapTask":
                case "MicrosoftSharePointTask":
                case "MicrosoftOneDriveTask":
                case "MicrosoftTeamsTask":
                case "MicrosoftOutlookTask":
                case "MicrosoftOutlookCalendarTask":
                case "JiraTask":
                case "ConfluenceTask":
                case "NotionTask":
                case "TwitterTask":
                case "SalesforceTask":
                case "PCloudPersonalTask":
                case "EvernoteTask":
                case "HubSpotTask":
                case "BoxTask":
                case "ZenDeskTask":
                case "GitHubTask":
                case "SlackTask":
                case "DropboxBusinessTask":
                case "DropboxPersonalTask":
                case "ImapTask":
                case "NotesTask":
                case "FtpTask":
                case "XKCDTask":
                case "HackerNewsTask":
                case "GoogleSearchProviderTask":
                case "GoogleMapsSearchProviderTask":
                case "BingSearchProviderTask":
                case "BingMapsSearchProviderTask":
                case "HereMapsSearchProviderTask":
                case "YahooSearchProviderTask":
                case "DuckDuckGoSearchProviderTask":
                case "StackOverflowSearchProviderTask":
                case "LinkedInSearchProviderTask":
                case "TwitterSearchProviderTask":
                case "YouTubeSearchProviderTask":
                case "WikipediaSearchProviderTask":
                case "PubMedSearchProviderTask":
                case "MicrosoftAcademicSearchProviderTask":
                case "SemanticScholarSearchProviderTask":
                case "GoogleScholarSearchProviderTask":
                case "arXivSearchProviderTask":
                case "GrepAppSearchProviderTask":
                case "GiphySearchProviderTask":
                case "EmojiSearchProviderTask":
                case "ChatGPTTask":
                case "LlamaTask":
                case "UnsplashSearchProviderTask":
                case "IconfinderSearchProviderTask":
                case "WolframAlphaSearchProviderTask":
                case "EdgeBrowserProviderTask":
                case "EdgeBetaBrowserProviderTask":
                case "EdgeDevBrowserProviderTask":
                case "ChromeBrowserProviderTask":
                case "FirefoxBrowserProviderTask":
                case "SafariBrowserProviderTask":
                case "ChromeBetaBrowserProviderTask":
                case "OperaBrowserProviderTask":
                case "VivaldiBrowserProviderTask":
                case "BraveBrowserProviderTask":
                case "OutlookDesktopTask":
                    return true;
             
                default:
                    return false;
            }

        }

        /// <summary>
        /// Builds the card on the first call and caches it. The callbacks are chosen from the type:
        /// ShowConnectAsync always handles clicks, while the disconnect path differs by branch.
        /// IRCTask and PersonalAuth throw NotSupportedException here rather than in the
        /// constructor, so such a component can be created but not shown.
        /// </summary>
        public HTMLElement Render()
        {
            if (_container == null)
            {
                switch (TaskType)
                {
                    case ScheduledTaskType.IRCTask:
                        throw new NotSupportedException();

                    case ScheduledTaskType.PersonalAuth:
                        throw new NotSupportedException();

                    case ScheduledTaskType.COG:
                    case ScheduledTaskType.IFTTT:
                    case ScheduledTaskType.WebhookTask:
                        // These types are treated as always connected: the shared task's state is
                        // overwritten, so the card shows the Connected layout. No disconnect
                        // callback is passed.
                        Task.AuthState = AuthState.Connected;
                        _container = SourceShortcut(() => UserDataConnectorTaskHelper.ShowConnectAsync(Task), null);
                        break;

                    default:
                        // The order of checks matters. A simple-connect type that also has
                        // settings fails this test and falls into the settings branch, so it gets
                        // no disconnect button.
                        if (UserDataConnectorTaskHelper.IsSimpleConnect(TaskType) &&
                                !UserDataConnectorTaskHelper.TaskHasSettings(TaskType))
                        {
                            _container = SourceShortcut(
                                () => UserDataConnectorTaskHelper.ShowConnectAsync(Task),
                                async () => {
                                    // Simple disconnect goes by type, not by UID. If the call
                                    // throws, the analytics event is skipped and the exception
                                    // surfaces from the background task, while the button's
                                    // finally block still removes the spinner.
                                    await API.DataSources.SimpleDisconnect(TaskType);
                                    Analytics.Track(Analytics.EventType.DataConnectionDeleted, new { name = TaskType.ToString() });
                                });
                        }
                        else if (UserDataConnectorTaskHelper.TaskHasSettings(TaskType))
                        {
                            // Types with settings pass a null disconnect callback, so their
                            // Expirred and Broken cards show only the Reconnect button.
                            _container = SourceShortcut(
                                () => UserDataConnectorTaskHelper.ShowConnectAsync(Task), null);
                        }
                        else
                        {
                            _container = SourceShortcut(
                                () => UserDataConnectorTaskHelper.ShowConnectAsync(Task),
                                async () => {
                                   try
                                   {
                                        // This branch disconnects by the task's UID. A failure is
                                        // reported to the user with a toast naming the app, and in
                                        // that case no analytics event is sent.
                                        await API.DataSources.DisconnectUser(Task.TaskUID);
                                        Analytics.Track(Analytics.EventType.DataConnectionDeleted, new { name = TaskType.ToString() });
                                    }
                                   catch (Exception)
                                   {
                                        UI.Toast().Error($"Failed to remove {DisplayName}".t());
                                    }
                                });

                        }

                        break;
                }
            }

            // Delegates to whichever card is cached, including one set by
            // ChangeToAllowableAppToggle.
            return _container.Render();
        }

        /// <summary>
        /// Replaces the cached card with one that shows and toggles whether this type is in the
        /// apps allow list. Called before the first Render, it makes Render show the toggle card
        /// instead. Called later, it replaces the card for later Render calls but does not touch
        /// the element already rendered.
        /// </summary>
        public void ChangeToAllowableAppToggle()
        {
            var btn = UI.Button("");
            var statusBtn = UI.Button("")
                  .Class("app-card-btn").NoWrap().NoBorder();
            // A null AppsAllowList is treated as every app being allowed, so the initial value is
            // true and only a non-null list can make it false.
            var isAllowed = new SettableObservable<bool>(true, null);
            
            if (App.InterfaceSettings.AppsAllowList != null)
            {
                isAllowed.Value =
                    App.InterfaceSettings.AppsAllowList.Contains(TaskType);
            }

            var container = UI.HStack().S()
                .Children(
                    UI.Image(ImageSrc)
                        .Contain()
                        .Class("app-card-img"),

                    UI.VStack().W(10).Grow(1)
                        .HS().JustifyContent(ItemJustify.Start)
                        .PT(10).PL(4)
                        .Children(
                            UI.HStack().WS().AlignItemsCenter()
                                .Children(
                                    UI.VStack().W(10).Grow(1)
                                        .Children(
                                            UI.TextBlock(DisplayName).SemiBold().NoWrap().Ellipsis(),

                                            UI.If(!string.IsNullOrWhiteSpace(Description),
                                                UI.TextBlock(Description).Secondary())
                                        )),

                            UI.HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.End)
                            .Children(
                                UI.Defer<bool>(isAllowed, (allowed) =>
                                {
                                    if (allowed)
                                    {
                                        return statusBtn.SetText("Allowed".t())
                                            .Foreground("var(--tss-success-background-color)")
                                            .SetIcon(UIcons.ToggleOn).AsTask();
                                    }
                                    else
                                    {
                                        return statusBtn.SetText("Disallowed".t())
                                            .Foreground("var(--tss-danger-background-color)")
                                            .SetIcon(UIcons.ToggleOff).Class("app-card-btn")
                                            .AsTask();
                                    }
                                })
                            )
                        )
                );


            // Reads the saved options, flips this type in the stored "AppsAllowList" value, saves,
            // reloads the UI settings, and then sets isAllowed from the reloaded list. The
            // displayed state therefore follows what the server returns rather than a local guess.
            Action EnableDisable = () =>
            {
                System.Threading.Tasks.Task.Run(async () =>
                  {
                      statusBtn.ToSpinner();
                      try
                      {

                          var prefs = await API.UI.GetOptions();
                          // If the options have no "AppsAllowList" entry at all, nothing is
                          // changed and a generic error toast is shown.
                          if (prefs.TryGet("AppsAllowList", out var effectedUserSettings))
                          {

                              // An empty stored value means every enum value is allowed, so it
                              // expands to the full list before one type is removed. Otherwise the
                              // value is split on ';', empty parts are dropped, and parts that do
                              // not parse as a ScheduledTaskType are silently discarded. For
                              // example, "GmailTask;;BadName;Zotero" yields GmailTask and Zotero.
                              ScheduledTaskType[] allowedTaskTypes = string.IsNullOrEmpty(effectedUserSettings.Value) ?
                              Enum.GetValues(typeof(ScheduledTaskType)).Cast<ScheduledTaskType>().ToArray() :
                              effectedUserSettings.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v =>
                              {
                                  if (Enum.TryParse<ScheduledTaskType>(v, out var parsed)) { return (ScheduledTaskType?)parsed; }
                                  return null;
                              }).Where(v => v.HasValue).Select(v => v.Value).ToArray();

                              // The toggle direction comes from the current isAllowed value. If
                              // the type is allowed, every occurrence is removed. For example,
                              // with the list [GmailTask, Zotero] and the type Zotero, it becomes
                              // [GmailTask]. Starting from an empty stored value, removing one
                              // type leaves all the other enum values.
                              if (isAllowed.Value)
                              {
                                  allowedTaskTypes = allowedTaskTypes.Where(t => t != TaskType).Distinct()
                                  .ToArray();
                              }
                              else
                              {
                                  // If the type is disallowed, it is appended, and Distinct guards
                                  // against a duplicate if it was already stored.
                                  allowedTaskTypes = allowedTaskTypes.Append(TaskType)
                                  .Distinct().ToArray();
                              }

                              // The list is stored back as enum names joined with ';', the same
                              // format parsed above. When every type is removed, this writes an
                              // empty string, which the next toggle reads as "all allowed".
                              effectedUserSettings.Value = string.Join(";", allowedTaskTypes.Select(e => e.ToString()));
                              await API.UI.SaveOptions(prefs);
                              await App.RefreshUISettings(false, false, false);
                              if (App.InterfaceSettings.AppsAllowList != null)
                              {
                                  isAllowed.Value = App.InterfaceSettings.AppsAllowList.Contains(TaskType);
                              }
                              else
                              {
                                  // After the refresh, a null allow list again means every app is
                                  // allowed.
                                  isAllowed.Value = true;
                              }
                          }
                          else
                          {
                              UI.Toast().Error("Sorry, there was an error");
                          }
                      }
                      finally
                      {
                          // Runs even if saving or refreshing throws, so the button never stays
                          // stuck on the spinner.
                          statusBtn.UndoSpinner();
                      }
                  })
                  .FireAndForget();
            };

            // Clicking anywhere on the card toggles the type. Assigning _container here is what
            // makes Render return this card.
            _container = btn.TextLeft()
                .OnClick(() => EnableDisable())
                .Class("app-card").ReplaceContent(container);
        }

       
    }
}
