/*
 * Builds the hash-based route strings the web client navigates to: fixed constants grouped into
 * nested static classes by area, plus helpers that append query parameters to them.
 * RouteQueryString reads one parameter back out of the current hash, so a view can read values
 * such as uid or chatUID that these helpers put there. QueryToast and QueryModal produce
 * name/value tuples that WithQueryParams joins after a route. Apart from whatever
 * SearchRequest.ToURIQuery does, only the ShowNewSpace name and toast messages are
 * percent-encoded; every other value goes in as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using H5;
using H5.Core;
using Mosaik.Schema;
using UID;
using static H5.Core.dom;

namespace Mosaik
{
    /// <summary>
    /// Reads query values from the part of the location hash after '?'. Hash routes such as
    /// "#/spaces/app?uid=..." carry their parameters inside the fragment, and location.search does
    /// not see the fragment.
    /// </summary>
    public static class RouteQueryString
    {
        public static string TryToGet(string name)
        {
            // A null hash counts as empty here, so the Contains test below cannot fail on it.
            var href = (window.location.hash ?? "");
            // Returns null when the hash has no '?'. It also returns null when the name is absent,
            // because URLSearchParams.get gives null then. Only the text between the first '?' and
            // any second '?' is parsed. Example: for the hash "#/spaces/space?uid=a&folder=b", the
            // name "folder" yields "b", with the value percent-decoded by URLSearchParams.
            return href.Contains("?") ? new URLSearchParams(window.location.hash.Split('?')[1]).get(name) : null;
        }
    }

    /// <summary>
    /// All routes here are C# consts, so referencing code gets the value copied in at build time,
    /// and a changed value needs those callers rebuilt.
    /// </summary>
    public static class DefaultRoutes
    {
        public const string Home = "#/";
        /// <summary>
        /// A second spelling of the home route; Root below aliases Home, not this one.
        /// </summary>
        public const string Home2 = "#/home";
        public const string Root = Home;
        public const string Empty = "#/empty";

        [Obsolete("Use DefaultRoutes.SignIn route instead")] // .5.14.x
        public const string Login = "#/login";
        public const string SignIn = "#/sign-in";

        public const string Abbreviations = "#/abbreviations";
        public const string Inboxes = "#/inboxes";
        public const string Embeddings = "#/embeddings";
        public const string FileUpload = "#/file-upload";
        public const string Browse = "#/browse"; // spaces
        public const string Recent = "#/recent";
        public const string Search = "#/search";
        public const string Teams = "#/teams"; // renamed to orgs
        public const string Users = "#/users";
        public const string GraphExplorerView = "#/graph";

        public const string Suggestions = "#/suggestions";

        public const string DesktopWelcome = "#/desktop/welcome";
        public const string DesktopSearchBox = "#/desktop/search-box";
        public const string SendEmail = "#/desktop/send-email";

        public const string SendEmailInApp = "#/send-email";

        /// <summary>
        /// Internal, so code outside this assembly builds node routes through Node instead of
        /// joining strings itself.
        /// </summary>
        internal const string NodeBase = "#/node/";

        /// <summary>
        /// Appends the output of ToURIQuery straight after "#/search" with no separator added here,
        /// so the final route depends on that method's format.
        /// </summary>
        public static string SearchFor(SearchRequest searchRequest) => Search + searchRequest.ToURIQuery();

        /// <summary>
        /// Puts the uid's string form after "#/node/" without encoding it, e.g. a uid printing as U
        /// gives "#/node/U".
        /// </summary>
        public static string Node(UID128 uid) => $"{NodeBase}{uid}";

        public static class Calendar
        {
            public const string Base = "#/calendar";
            /// <summary>
            /// Uses the literal "#/calendar", the same text as Base, with the uid as its only
            /// parameter and no encoding.
            /// </summary>
            public static string ForApp(UID128 uid) => $"#/calendar?uid={uid}";
        }

        public static class ChatAI
        {
            public const string Base = "#/chat-ai";
            /// <summary>
            /// Always writes all three parameters, with pending in the bool's string form. The
            /// other overload calls this one whenever pendingMessageUID is set, passing pending as
            /// true and that id as messageUID, so in that case its own messageUID and
            /// scrollIntoView are dropped.
            /// </summary>
            public static string OpenChat(UID128 chatUID, bool pending, UID128 messageUID) => $"{Base}?chatUID={chatUID}&pending={pending}&messageUID={messageUID}";
            /// <summary>Opens a chat, optionally at one of its messages; scrollIntoView=false is passed on only when set. With
            /// pendingMessageUID the chat opens waiting for that message's answer. pinToTop is accepted, but the chat list
            /// has no pinned chats, so it changes nothing.</summary>
            public static string OpenChat(UID128 chatUID, UID128 messageUID = null, bool scrollIntoView = true, UID128 pendingMessageUID = null, bool pinToTop = false)
                => !UID128.IsNull(pendingMessageUID) ? OpenChat(chatUID, true, pendingMessageUID) : $"{Base}?chatUID={chatUID}" + (UID128.IsNull(messageUID) ? "" : $"&messageUID={messageUID}") + (scrollIntoView ? "" : "&scrollIntoView=false");
        }

        public static class Spaces
        {
            public const string Base = "#/spaces";
            public const string Root = Base;
            /// <summary>
            /// Alias of ConnectApps. C# lets a const refer to one declared later in the class, so
            /// both hold "#/spaces/connect-apps".
            /// </summary>
            public const string AppsConnect = ConnectApps;
            public const string Apps = "#/spaces/apps";
            public const string Feeds = "#/spaces/feeds";
            public const string ConnectApps = "#/spaces/connect-apps";
            public const string ConfigureApps = "#/spaces/configure-apps";
            public const string App = "#/spaces/app";
            public const string Space = "#/spaces/space";
            public const string NewSpace = "#/spaces/new";
            public const string SavedSearchSpace = "#/spaces/saved-search";
            public const string LocalFolder = "#/spaces/folder";
            public const string EmailArchive = "#/spaces/email-archive";
            /// <summary>
            /// Has the same shape as a ForLocalFolderSpace result, with its uid fixed in the
            /// string.
            /// </summary>
            public const string ComputerRootFolder = "#/spaces/folder?uid=4jf9cbfctmgAi9cxrVk2Te";

            /// <summary>
            /// Only the name is percent-encoded. The uids go in as their string forms joined by
            /// '|', e.g. name "My docs" with candidates A and B gives
            /// "#/spaces/new?name=My%20docs&amp;uids=A|B". An empty array leaves "uids=" with no
            /// value.
            /// </summary>
            public static string ShowNewSpace(string name, UID128[] candidates)
                => $"{NewSpace}?name={Script.EncodeURIComponent(name)}&uids=" + string.Join("|", candidates.Select(u => $"{u}"));
            /// <summary>
            /// folder is added only when UID128.IsNull reports folderUID unset, so ForApp(a) is
            /// "#/spaces/app?uid=a" and ForApp(a, f) appends "&amp;folder=f".
            /// </summary>
            public static string ForApp(UID128 appUID, UID128 folderUID = null)
                => $"{App}?uid={appUID}" + (UID128.IsNull(folderUID) ? "" : $"&folder={folderUID}");

            public static string ForSavedSearchSpace(UID128 spaceUID)
                => $"{SavedSearchSpace}?uid={spaceUID}";
            
            /// <summary>
            /// rootFolder and folder are each optional and tested on their own, so a folder can be
            /// given without a root. Whichever are present always appear in the order uid,
            /// rootFolder, folder.
            /// </summary>
            public static string ForUserSpace(UID128 spaceUID, UID128 rootFolderUID = null, UID128 folderUID = null)
                => $"{Space}?uid={spaceUID}" + (UID128.IsNull(rootFolderUID) ? "" : $"&rootFolder={rootFolderUID}") + (UID128.IsNull(folderUID) ? "" : $"&folder={folderUID}");

            public static string ForLocalFolderSpace(UID128 rootFolderUID, UID128 folderUID = null)
                => $"{LocalFolder}?uid={rootFolderUID}" + (UID128.IsNull(folderUID) ? "" : $"&folder={folderUID}");

            /// <summary>
            /// Here uid carries the task id, and the root is required and named root. The other
            /// space helpers make the root optional or call it rootFolder.
            /// </summary>
            public static string ForEmailArchiveSpace(UID128 taskUID, UID128 rootFolderUID, UID128 folderUID = null)
                => $"{EmailArchive}?uid={taskUID}&root={rootFolderUID}" + (UID128.IsNull(folderUID) ? "" : $"&folder={folderUID}");
        }

        public static class Preferences
        {
            public const string Base = "#/preferences";

            public const string ID_General = "general";
            public const string ID_Account = "account";
            public const string ID_User = "user";
            public const string ID_Themes = "themes";
            public const string ID_CommandBar = "command-bar";
            public const string ID_Shortcuts = "shortcuts";
            public const string ID_Data = "data";
            public const string ID_Home = "home";
            public const string ID_AIAssistant = "ai-assistant";
            public const string ID_AISearch = "ai-search";
            public const string ID_Calendar = "calendar";
            public const string ID_Notes = "notes";
            public const string ID_Clipboard = "clipboard";
            public const string ID_Contacts = "contacts";
            public const string ID_FileTypesToIndex = "file-types-to-index";
            public const string ID_FileAgeToIndex = "file-age-to-index";
            public const string ID_FileAISettings = "file-ai-settings";
            public const string ID_FileIndexingSchedule = "file-indexing-schedule";
            public const string ID_FileIndexingMonitoring = "file-indexing-monitoring";
            public const string ID_Storage = "storage";
            public const string ID_UserSearchSettings = "user-search-settings";
            public const string ID_Languages = "languages";
            public const string ID_Troubleshooting = "troubleshooting";
            public const string ID_ConnectedApps = "connected-apps";
            public const string ID_AvailableApps = "available-apps";
            public const string ID_About = "about";

            /// <summary>
            /// Pairs with the ID_ constants above, e.g. Open(ID_Themes) is
            /// "#/preferences?id=themes". The id is inserted unencoded.
            /// </summary>
            public static string Open(string id) => $"{Base}?id={id}";
        }

        public static class Admin
        {
            public const string Base = "#/admin";
            public const string Shell = "#/admin/shell";
            public const string Shell2 = "#/admin/code"; // .5.14.x
            public const string Endpoints = "#/admin/endpoints";
            public const string CustomIndexes = "#/admin/custom-indexes";
            public const string Tasks = "#/admin/tasks";
            public const string Home = "#/admin/home";
            public const string InitialSetup = "#/admin/initial-setup";
            /// <summary>
            /// Listed with the admin routes but outside the "#/admin" prefix, so a test for that
            /// prefix does not match it.
            /// </summary>
            public const string OOBE = "#/oobe";
            public const string Logs = "#/admin/logs";
            public const string Monitoring = "#/admin/monitoring";
            public const string Obsolete = "#/admin/obsolete";
            public const string Search = "#/admin/search";
            public const string SingleSignOn = "#/admin/sso";
            public const string Audit = "#/admin/audit";
            public const string Languages = "#/admin/languages";
            public const string AccessControl = "#/admin/access-control";
            public const string Users = "#/admin/users";
            public const string AllowedApps = "#/admin/allowed-apps";
            public const string WorkspaceIntegrations = "#/admin/workspace-integrations";
            public const string AI_Assistant = "#/admin/ai-integrations";
            public const string ApiIntegrations = "#/admin/api-integrations";

            public static class Data
            {
                public const string Base = "#/admin/data";
                public const string Nodes = "#/admin/data/nodes";
            }
            
            public static class Settings
            {
                public const string Base = "#/admin/settings";
                public const string Subscription = "#/admin/settings/subscriptions";
                public const string Profile = "#/admin/settings/profile";
                public const string About = "#/admin/settings/about";
                public const string Interface = "#/admin/settings/interface";
                public const string Indexes = "#/admin/settings/indexes";
                public const string FileIndexing = "#/admin/settings/file-indexing";
                public const string Backup = "#/admin/settings/backup";
                public const string Audit = "#/admin/settings/audit";
                public const string Network = "#/admin/settings/network";
                public const string Tokens = "#/admin/settings/tokens";

                public static class Accounts
                {
                    public const string DataSources = "/#/settings/accounts/data-sources";
                }

                public static class NLP
                {
                    public const string Base = "#/admin/settings/nlp";
                    public const string Pipelines = "#/admin/settings/nlp/pipelines";
                    public const string Models = "#/admin/settings/nlp/models";
                    public const string Entitites = "#/admin/settings/nlp/entities";
                }

                public static class Search
                {
                    public const string Synonyms = "#/admin/settings/search/synonyms";
                    public const string RelatedFacets = "#/admin/settings/search/related-facets";
                    public const string Hidden = "#/admin/settings/search/hidden";
                    public const string SearchHistory = "#/admin/settings/search/search-history";
                    public const string SearchTimeStamp = "#/admin/settings/search/search-timestamp";
                    public const string InferencingForFacets = "#/admin/settings/search/inferencing-for-facets";
                }
            }
        }

        public static class Clipboard
        {
            public const string Base = "#/clipboard";
            /// <summary>
            /// These two routes already hold a query, so WithQueryParams on them would add a second
            /// '?'.
            /// </summary>
            public const string Images = "#/clipboard?filter=images";
            public const string Text = "#/clipboard?filter=text";
        }

        public static class Contacts
        {
            public const string Base = "#/contacts";
            public const string Organizations = "#/contacts/organizations";
            public const string People = "#/contacts/people";
        }

        public static class Data
        {
            public const string Base = "#/data";
            public const string Nodes = "#/data/nodes";

            public static class Import
            {
                public static class Csv
                {
                    public const string Edges = "#/data/import/csv/edges";
                    public const string Nodes = "#/data/import/csv/nodes";
                }
            }
        }

        public static class Notes
        {
            public const string Base = "#/notes";
            public const string New = "#/notes/new";
        }

        public static class Workspaces
        {
            public const string Base = "#/workspaces";
            public const string ConnectApp = "#/workspaces/connect-app";
            /// <summary>
            /// Already carries step=token in its query.
            /// </summary>
            public const string ConnectAppEnterToken = "#/workspaces/connect-app?step=token";
        }

        /// <summary>Routes inside the app itself (the main views, as opposed to preferences and admin pages).</summary>
        public static class App
        {
            /// <summary>The app route for a path, e.g. Open("/") is the home view "#/".</summary>
            public static string Open(string path) => "#" + (string.IsNullOrEmpty(path) ? "/" : path.StartsWith("/") ? path : "/" + path);
        }

        /// <summary>
        /// Joins the pairs as key=value with '&amp;' after a single '?', and encodes neither keys
        /// nor values. A null or empty dictionary returns url unchanged. Pair order follows the
        /// dictionary's enumeration.
        /// </summary>
        public static string WithQueryParams(string url, Dictionary<string,string> queryParams) =>
            url + (queryParams != null && queryParams.Any() ? "?" + string.Join("&", queryParams.Select(kv=>$"{kv.Key}={kv.Value}")) : "");


        /// <summary>
        /// Tuple form that takes QueryToast and QueryModal results directly, e.g. ("#/notes",
        /// ("a","1"), ("b","2")) gives "#/notes?a=1&amp;b=2". As above, the '?' is added whatever
        /// url holds, so url is expected to have no query yet.
        /// </summary>
        public static string WithQueryParams(string url, params (string, string)[] queryParams) =>
            url + (queryParams != null && queryParams.Any() ? "?" + string.Join("&", queryParams.Select(kv => $"{kv.Item1}={kv.Item2}")) : "");
    }


    /// <summary>
    /// Builds a "toast" pair whose value is a one-letter kind (i, e, s or w), a ';', then the
    /// message. Semicolons are removed from the message so the first ';' stays the only separator.
    /// The message is also percent-encoded, since WithQueryParams adds no encoding.
    /// </summary>
    public static class QueryToast
    {
        /// <summary>
        /// Example: Information("Saved; ok") strips the ';' to get "Saved ok", then encodes it,
        /// giving ("toast", "i;Saved%20ok").
        /// </summary>
        public static (string name, string msg) Information(string message) => ("toast", $"i;{es5.encodeURIComponent(message.Replace(";", ""))}");
        public static (string name, string msg) Error(string message) => ("toast", $"e;{es5.encodeURIComponent(message.Replace(";", ""))}");
        public static (string name, string msg) Success(string message) => ("toast", $"s;{es5.encodeURIComponent(message.Replace(";", ""))}");
        public static (string name, string msg) Warning(string message) => ("toast", $"w;{es5.encodeURIComponent(message.Replace(";", ""))}");
    }

    public static class QueryModal
    {
        /// <summary>
        /// Returns two pairs, knwnerr and msg, for WithQueryParams. Unlike QueryToast, neither
        /// value is encoded here, so both go into the query as given.
        /// </summary>
        public static (string name, string msg)[] Error(string errEnumString, string message) => new[]
        {
            ("knwnerr", errEnumString),
            ("msg", message)
        };
    }
}
