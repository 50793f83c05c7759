/*
 * Turns a data-source identifier string, or a scheduled task type, into what the interface shows
 * for it: a display name, a logo path and, through SourceBadge, a rendered badge. GetSourceDisplay
 * takes a name and image from user settings first, then workspace settings, then the keyword table
 * in GetSourceImage. It renames AI sources after the currently selected assistant template, and
 * otherwise formats the raw identifier with FormatDisplayName. SourceBadge calls GetSourceDisplay
 * with its default flags and renders the outcome. Identifiers are matched by case-sensitive
 * substring tests in a fixed order, so where a string holds two keywords the earlier test wins.
 * The class keeps no state of its own: settings, the selected template and the host OS are read at
 * each call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using H5;
using Tesserae;
using Mosaik.Schema;

namespace Mosaik.Components
{
    public static class Sources
    {
        /// <param name="includeEmpty">A blank source is listed under the same name as a missing one, instead of with no name.</param>
        public static SourceDisplayData GetSourceDisplay(string source, bool withCustom = true, bool ignoreComputer = false, bool includeEmpty = false)
        {
            // A null source returns early, before any settings lookup, because a null dictionary key
            // would throw.
            if (includeEmpty && string.IsNullOrWhiteSpace(source)) source = null;
            // Without includeEmpty, an empty or whitespace source skips this branch and carries
            // on: it is looked up in the settings tables like any key, GetSourceImage gives it no
            // image, and FormatDisplayName turns "" into an empty name. The caller then gets a
            // blank DisplayName instead of this placeholder, unless a setting or the AI check
            // supplies one.
            if (source == null) {
                // Image and Icon are empty strings rather than null on this path, and SourceImage
                // is left unset, unlike the normal return at the end.
                return new SourceDisplayData { DisplayName = "Unknown DataSource Type", Image = "", Icon = "" };
            }
            // These three start as null and are filled by the layers below. Each later layer runs
            // or applies only when the earlier ones left a gap, except the AI check, which
            // overrides the name.
            string img = null;
            string icon = null;
            string customDisplayName = null;
            // An entry only counts when its DisplayName is non-blank. A user entry with a blank
            // name is skipped entirely, its ImageUrl included, and the workspace table is tried
            // next. Passing withCustom false bypasses both tables, leaving only built-in names and
            // images.
            if (withCustom && App.InterfaceSettings?.UserSourceDisplaySettings != null && App.InterfaceSettings.UserSourceDisplaySettings.TryGetValue(source, out var userDisplaySetting) == true && !string.IsNullOrWhiteSpace(userDisplaySetting.DisplayName))
            {
                customDisplayName = userDisplaySetting.DisplayName;
                // ImageUrl may itself be blank. In that case the built-in lookup below still
                // supplies the image, while the custom name is kept.
                img = userDisplaySetting.ImageUrl;
            }
            else if (withCustom && App.InterfaceSettings?.WorkspaceSourcesDisplaySettings != null && App.InterfaceSettings.WorkspaceSourcesDisplaySettings.TryGetValue(source, out var displaySetting) == true && !string.IsNullOrWhiteSpace(displaySetting.DisplayName))
            {
                // Reached only when no usable user entry exists, so a workspace name never
                // replaces a user name for the same source.
                customDisplayName = displaySetting.DisplayName;
                img = displaySetting.ImageUrl;
            }
            // The icon is never assigned in this method, so this test reduces to "no image yet".
            // The built-in lookup runs only when settings supplied no image.
            if (string.IsNullOrWhiteSpace(img) && string.IsNullOrWhiteSpace(icon))
            {
                // Example: for source "Slack Workspace" with no settings this yields the slack
                // logo path. For an identifier matching no keyword it yields an empty string,
                // which later leaves Image and SourceImage blank.
                img = GetSourceImage(source);
            }
            // Runs after the settings lookup, so for an AI source the selected template's name
            // replaces any custom name from settings. The image is not touched here: a custom
            // image from settings stays, and otherwise GetSourceImage has already run for this
            // identifier.
            if (ChatAIView.IsAISource(source))
            {
                // We check the currently selected one, not stored in setting
                customDisplayName = ChatAIView.SelectedAIAssistantTemplate?.Value?.Name;
                // Only null falls back to "AI Assistant". A template whose Name is empty or
                // whitespace passes through, and the next step then replaces it with the formatted
                // identifier.
                if (customDisplayName == null) customDisplayName = "AI Assistant";
            }
            // Covers every source left without a usable name by settings or the AI check. The
            // identifier itself is formatted, so an identifier with a parenthesised part is shown
            // by that part alone.
            if (string.IsNullOrWhiteSpace(customDisplayName)) {
                customDisplayName = FormatDisplayName(source);
            }
            // Substring match, so any source whose identifier contains "Computer" loses its image
            // here, including a custom image from settings.
            if (ignoreComputer && source.Contains("Computer")) {
                img = "";
            }
            var res = new SourceDisplayData { DisplayName = customDisplayName, Image = img, Icon = icon };
            // SourceImage is blank whenever Image is blank; otherwise it holds the built-in
            // keyword lookup, not img. With a custom ImageUrl from settings, Image therefore holds
            // the custom path and SourceImage the built-in logo, which is empty for identifiers
            // that match no keyword. The ignoreComputer step above blanks both.
            res.SourceImage = string.IsNullOrWhiteSpace(img) ? img : GetSourceImage(source);
            return res;
        }
        /// <summary>
        /// Both branches compute the same result: the text after the first '(' with the last
        /// character dropped, whatever that character is. Identifiers that do not contain exactly
        /// two '(' and do not start with "RSS (" are returned unchanged.
        /// </summary>
        internal static string FormatDisplayName(string displayName)
        {
            // Null and "" both give "", so GetSourceDisplay receives an empty name for an empty
            // identifier.
            if (string.IsNullOrEmpty(displayName))
                return "";
            // Exactly two '(' are required; one, three or more skip this branch. A second '('
            // always follows the first, so the first sits at least two places before the end and
            // the substring length is never negative here. Example: "Computer (Docs (old))" has
            // length 21 and t = 9, so Substring(10, 10) gives "Docs (old)".
            if (displayName.Count(c => c == '(') == 2)
            {
                // Custom local folder path added, show folder name
                var t = displayName.IndexOf('(');
                return displayName.Substring(t + 1, displayName.Length - t - 2);
            }
            else if (displayName.StartsWith("RSS ("))
            {
                // Custom name added (RSS only)
                var t = displayName.IndexOf('(');
                // Reached only with a '(' count other than two. Example: "RSS (Tech News)" has
                // length 15 and t = 4, so Substring(5, 9) gives "Tech News".
                return displayName.Substring(t + 1, displayName.Length - t - 2);
            }
            else
            {
                // This includes an identifier with a single '(' that does not start with "RSS (",
                // which keeps its parentheses.
                return displayName;
            }
        }

        /// <summary>
        /// Uses case-sensitive substring tests and returns false for blank input. The "Box" test
        /// matches any identifier containing that capitalised word; "Dropbox" holds only a
        /// lowercase "box" and needs its own test.
        /// </summary>
        public static bool SupportsOpenInEnclosingFolder(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return false;
            return source.Contains("Dropbox") || source.Contains("Google Drive") || source.Contains("OneDrive") || source.Contains("Box") || source.Contains("SharePoint") || source.Contains("pCloud");
        }
        /// <summary>
        /// Returns a built-in logo path, or "" when the input is blank or nothing matches. Tests
        /// run top to bottom and the first hit wins. For example, "Outlook Email" gets the Outlook
        /// logo and never reaches the generic email test. Inserting a keyword above an existing one
        /// can therefore change the image of identifiers that already display.
        /// </summary>
        internal static string GetSourceImage(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return "";
            // Stays "" for unmatched identifiers; GetSourceDisplay and SourceBadge treat a blank
            // path as no image.
            var img = "";
            if (source.Contains("Slack"))
            {
                img = "./assets/img/icons/logos/slack.svg";
            }
            else if (source.Contains("GitHub"))
            {
                img = "./assets/img/icons/logos/github.svg";
            }
            else if (source.Contains("Dropbox"))
            {
                img = "./assets/img/icons/logos/dropbox.svg";
            }
            else if (source.Contains("Box"))
            {
                // Being case-sensitive, this test is not reached by "Dropbox" identifiers anyway,
                // because they match the test above first.
                img = "./assets/img/icons/logos/box.svg";
            }
            else if (source.Contains("Google Drive"))
            {
                img = "./assets/img/icons/logos/google-drive.svg";
            }
            else if (source.Contains("OneDrive"))
            {
                img = "./assets/img/icons/logos/onedrive.svg";
            }
            else if (source.Contains("SharePoint"))
            {
                img = "./assets/img/icons/logos/sharepoint.svg";
            }
            else if (source.Contains("Teams"))
            {
                img = "./assets/img/icons/logos/microsoft-teams.svg";
            }
            else if (source.Contains("Gmail"))
            {
                img = "./assets/img/icons/logos/gmail.svg";
            }
            else if (source.Contains("Yahoo"))
            {
                img = "./assets/img/icons/logos/yahoo.svg";
            }
            else if (source.Contains("Google Calendar"))
            {
                img = "./assets/img/icons/logos/google-calendar.svg";
            }
            else if (source.Contains("Outlook"))
            {
                img = "./assets/img/icons/logos/outlook.svg";
            }
            else if (source.Contains("Hacker News"))
            {
                img = "./assets/img/icons/logos/hackernews.svg";
            }
            else if (source.Contains("Computer"))
            {
                // Picks the folder icon by host OS: the macOS folder for MacOS and the Windows
                // folder for every other OS value. TryInitFromTaskType makes the same choice for
                // the Computer task type.
                img = Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg";
            }
            else if (source.Contains("Email"))
            {
                img = "./assets/img/icons/email.svg";
            }
            else if (source.Contains("XKCD"))
            {
                img = "./assets/img/icons/logos/xkcd.svg";
            }
            else if (source.Contains("Microsoft Edge"))
            {
                img = "./assets/img/icons/logos/edge.svg";
            }
            else if (source.Contains("Chrome"))
            {
                // "Chromium" does not contain "Chrome", because they differ at the sixth letter,
                // so the order of these two tests does not change either result.
                img = "./assets/img/icons/logos/chrome.svg";
            }
            else if (source.Contains("Chromium"))
            {
                img = "./assets/img/icons/logos/chromium.svg";
            }
            else if (source.Contains("Firefox"))
            {
                img = "./assets/img/icons/logos/firefox.svg";
            }
            else if (source.Contains("Safari"))
            {
                img = "./assets/img/icons/logos/safari.svg";
            }
            else if (source.Contains("Opera"))
            {
                img = "./assets/img/icons/logos/opera.svg";
            }
            else if (source.Contains("Brave"))
            {
                img = "./assets/img/icons/logos/brave.svg";
            }
            else if (source.Contains("Vivaldi"))
            {
                img = "./assets/img/icons/logos/vivaldi.svg";
            }
            else if (source.Contains("Confluence"))
            {
                img = "./assets/img/icons/logos/confluence.svg";
            }
            else if (source.Contains("Jira"))
            {
                img = "./assets/img/icons/logos/jira.svg";
            }
            else if (source.Contains("Notion"))
            {
                img = "./assets/img/icons/logos/notion.svg";
            }
            else if (source.Contains("Twitter"))
            {
                img = "./assets/img/icons/logos/twitter.svg";
            }
            else if (source.Contains("Salesforce"))
            {
                img = "./assets/img/icons/logos/salesforce.svg";
            }
            else if (source.Contains("pCloud"))
            {
                img = "./assets/img/icons/logos/pcloud.svg";
            }
            else if (source.Contains("RSS"))
            {
                // Matches only the capitalised "RSS", as in "RSS (Tech News)"; a lowercase or
                // mixed-case spelling gets no image.
                img = "./assets/img/icons/logos/rss.svg";
            }
            else if (source.Contains("Evernote"))
            {
                img = "./assets/img/icons/logos/evernote.svg";
            }
            else if (source.Contains("HubSpot"))
            {
                img = "./assets/img/icons/logos/hubspot.svg";
            }
            else if (source == "_ClipboardEntry")
            {
                // Unlike every keyword test, the clipboard needs an exact match on the whole
                // identifier.
                img = "./assets/img/icons/clipboard.svg";
            }
            else if (ChatAIView.IsAISource(source))
            {
                // The AI check comes last, so an AI identifier containing any earlier keyword gets
                // that keyword's logo. Otherwise it shows the selected template's image, and falls
                // back to the generic AI icon when no template, value or image is set.
                img = ChatAIView.SelectedAIAssistantTemplate?.Value?.Image ?? "./assets/img/icons/ai.svg";
            }
            return img;
        }
        
        /// <summary>
        /// Maps a scheduled task type to a fixed name and logo path, independent of the
        /// identifier-based lookups above. The result is true exactly for the types that have a
        /// case here; for any other value both outputs stay null and the result is false.
        /// </summary>
        public static bool TryInitFromTaskType(Mosaik.Schema.ScheduledTaskType taskType, out string displayName, out string imgSrc)
        {
            // Both outputs are cleared first, so an unlisted type leaves them null and the final
            // check turns that into false.
            displayName = null;
            imgSrc = null;
            switch (taskType)
            {
                case Mosaik.Schema.ScheduledTaskType.GoogleCalendar:
                    displayName = "Google Calendar";
                    imgSrc = "./assets/img/icons/logos/google-calendar.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftOutlookCalendar:
                    displayName = "Microsoft Outlook Calendar";
                    imgSrc = "./assets/img/icons/logos/outlook.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleDrive:
                    displayName = "Google Drive";
                    imgSrc = "./assets/img/icons/logos/google-drive.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleMail:
                    displayName = "Gmail";
                    imgSrc = "./assets/img/icons/logos/gmail.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.YahooMail:
                    displayName = "Yahoo Mail";
                    imgSrc = "./assets/img/icons/logos/yahoo.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftSharePoint:
                    displayName = "Microsoft SharePoint";
                    imgSrc = "./assets/img/icons/logos/sharepoint.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftOneDrive:
                    displayName = "Microsoft OneDrive";
                    imgSrc = "./assets/img/icons/logos/onedrive.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftTeams:
                    displayName = "Microsoft Teams";
                    imgSrc = "./assets/img/icons/logos/microsoft-teams.svg";
                    break;
                // These two types share one case and produce identical output.
                case Mosaik.Schema.ScheduledTaskType.Outlook:
                case Mosaik.Schema.ScheduledTaskType.MicrosoftOutlook:
                    displayName = "Microsoft Outlook";
                    imgSrc = "./assets/img/icons/logos/outlook.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.AtlassianJira:
                    displayName = "Jira";
                    imgSrc = "./assets/img/icons/logos/jira.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.AtlassianConfluence:
                    displayName = "Confluence";
                    imgSrc = "./assets/img/icons/logos/confluence.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Zendesk:
                    displayName = "Zendesk";
                    imgSrc = "./assets/img/icons/logos/zendesk.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GitHub:
                    displayName = "GitHub";
                    imgSrc = "./assets/img/icons/logos/github.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Slack:
                    displayName = "Slack";
                    imgSrc = "./assets/img/icons/logos/slack.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.DropboxBusiness:
                    displayName = "Dropbox for Business";
                    imgSrc = "./assets/img/icons/logos/dropbox.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Dropbox:
                    displayName = "Dropbox";
                    imgSrc = "./assets/img/icons/logos/dropbox.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Email:
                    displayName = "Email";
                    imgSrc = "./assets/img/icons/email.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Ftp:
                    displayName = "FTP";
                    imgSrc = "./assets/img/icons/ftp.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.RssFeed:
                    displayName = "Rss Feed";
                    imgSrc = "./assets/img/icons/logos/rss.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Computer:
                    displayName = "Computer";
                    imgSrc = Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Clipboard:
                    displayName = "Clipboard";
                    imgSrc = "./assets/img/icons/clipboard.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.XKCD:
                    displayName = "XKCD";
                    imgSrc = "./assets/img/icons/logos/xkcd.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.HackerNews:
                    displayName = "Hacker News";
                    imgSrc = "./assets/img/icons/logos/hackernews.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleSearch:
                    displayName = "Google Search";
                    imgSrc = "./assets/img/icons/logos/google.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleMaps:
                    displayName = "Google Maps";
                    imgSrc = "./assets/img/icons/logos/google-maps.svg";
                    break;
                // Several types share a logo file: both Bing entries, Microsoft Academic and Azure
                // Storage use the Microsoft logo, and all three Edge channels use the Edge logo.
                case Mosaik.Schema.ScheduledTaskType.BingSearch:
                    displayName = "Bing";
                    imgSrc = "./assets/img/icons/logos/microsoft.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.NoteStudio:
                    displayName = "Notes";
                    imgSrc = "./assets/img/icons/logos/notes.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.BingMaps:
                    displayName = "Bing Maps";
                    imgSrc = "./assets/img/icons/logos/microsoft.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.HereMaps:
                    displayName = "Here Maps";
                    imgSrc = "./assets/img/icons/logos/here-maps.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.YahooSearch:
                    displayName = "Yahoo Search";
                    imgSrc = "./assets/img/icons/logos/yahoo.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.DuckDuckGo:
                    displayName = "DuckDuckGo";
                    imgSrc = "./assets/img/icons/logos/duckduckgo.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.StackOverflow:
                    displayName = "StackOverflow";
                    imgSrc = "./assets/img/icons/logos/stackoverflow.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.LinkedIn:
                    displayName = "LinkedIn";
                    imgSrc = "./assets/img/icons/logos/linkedin.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.TwitterSearch:
                    displayName = "Twitter Search";
                    imgSrc = "./assets/img/icons/logos/twitter.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.YouTube:
                    displayName = "YouTube";
                    imgSrc = "./assets/img/icons/logos/youtube.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Wikipedia:
                    displayName = "Wikipedia";
                    imgSrc = "./assets/img/icons/logos/wikipedia.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.PubMed:
                    displayName = "PubMed";
                    imgSrc = "./assets/img/icons/logos/pubmed.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftAcademic:
                    displayName = "Microsoft Academic";
                    imgSrc = "./assets/img/icons/logos/microsoft.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.SemanticScholar:
                    displayName = "Semantic Scholar";
                    imgSrc = "./assets/img/icons/logos/semantic-scholar.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleScholar:
                    displayName = "Google Scholar";
                    imgSrc = "./assets/img/icons/logos/google-scholar.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.arXiv:
                    displayName = "arXiv";
                    imgSrc = "./assets/img/icons/logos/arxiv.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.ChatGPT:
                    displayName = "ChatGPT";
                    imgSrc = "./assets/img/icons/logos/chatgpt.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.LLama:
                    displayName = "LLama";
                    imgSrc = "./assets/img/icons/logos/llama.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Giphy:
                    displayName = "Giphy";
                    imgSrc = "./assets/img/icons/logos/giphy.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Emoji:
                    displayName = "Emoji";
                    imgSrc = "./assets/img/icons/emoji.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Unsplash:
                    displayName = "Unsplash";
                    imgSrc = "./assets/img/icons/logos/unsplash.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GrepApp:
                    displayName = "Grep.App";
                    imgSrc = "./assets/img/icons/logos/grepapp.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Iconfinder:
                    displayName = "Iconfinder";
                    imgSrc = "./assets/img/icons/logos/iconfinder.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.WolframAlpha:
                    displayName = "WolframAlpha";
                    imgSrc = "./assets/img/icons/logos/wolframalpha.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftEdge:
                    displayName = "Microsoft Edge";
                    imgSrc = "./assets/img/icons/logos/edge.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftEdgeBeta:
                    displayName = "Microsoft Edge Beta";
                    imgSrc = "./assets/img/icons/logos/edge.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.MicrosoftEdgeDev:
                    displayName = "Microsoft Edge Dev";
                    imgSrc = "./assets/img/icons/logos/edge.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleChrome:
                    displayName = "Google Chrome";
                    imgSrc = "./assets/img/icons/logos/chrome.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.GoogleChromeBeta:
                    displayName = "Google Chrome Beta";
                    imgSrc = "./assets/img/icons/logos/chrome.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Opera:
                    displayName = "Opera";
                    imgSrc = "./assets/img/icons/logos/opera.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Vivaldi:
                    displayName = "Vivaldi";
                    imgSrc = "./assets/img/icons/logos/vivaldi.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Brave:
                    displayName = "Brave";
                    imgSrc = "./assets/img/icons/logos/brave.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Firefox:
                    displayName = "Firefox";
                    imgSrc = "./assets/img/icons/logos/firefox.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Safari:
                    displayName = "Safari";
                    imgSrc = "./assets/img/icons/logos/safari.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.OutlookPst:
                    displayName = "Outlook Archive (*.pst)";
                    imgSrc = "./assets/img/icons/logos/outlook.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Notion:
                    displayName = "Notion";
                    imgSrc = "./assets/img/icons/logos/notion.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.TwitterPosts:
                    displayName = "Twitter";
                    imgSrc = "./assets/img/icons/logos/twitter.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Salesforce:
                    displayName = "Salesforce";
                    imgSrc = "./assets/img/icons/logos/salesforce.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.pCloud:
                    displayName = "pCloud";
                    imgSrc = "./assets/img/icons/logos/pcloud.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Evernote:
                    displayName = "Evernote";
                    imgSrc = "./assets/img/icons/logos/evernote.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.HubSpot:
                    displayName = "HubSpot";
                    imgSrc = "./assets/img/icons/logos/hubspot.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Box:
                    displayName = "Box";
                    imgSrc = "./assets/img/icons/logos/box.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.WebPageScraper:
                    displayName = "Web Crawler";
                    imgSrc = "./assets/img/icons/website.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.S3Bucket:
                    displayName = "AWS S3";
                    imgSrc = "./assets/img/icons/logos/aws.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.BlobStorage:
                    displayName = "Azure Storage";
                    imgSrc = "./assets/img/icons/logos/microsoft.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.PopMail:
                    displayName = "Pop3";
                    imgSrc = "./assets/img/icons/email.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.Airtable:
                    displayName = "Airtable";
                    imgSrc = "./assets/img/icons/logos/airtable.svg";
                    break;
                case Mosaik.Schema.ScheduledTaskType.OutlookDesktop:
                    displayName = "Outlook Desktop";
                    imgSrc = "./assets/img/icons/logos/outlook.svg";
                    break;
            }
            // Every case above assigns a non-blank name, so this is true for each listed type and
            // false only when no case matched.
            return !string.IsNullOrWhiteSpace(displayName);
        }

        /// <summary>
        /// Renders a source identifier as a bare logo, a logo with its name, or plain text. It
        /// always uses GetSourceDisplay's defaults: custom settings on, Computer images kept, and
        /// blank identifiers not turned into the unknown placeholder.
        /// </summary>
        public static IComponent SourceBadge(string src, bool keepName = false, TextSize textSize = TextSize.Tiny, TextWeight textWeight = TextWeight.SemiBold)
        {
            // Null becomes "", so the TrimEnd fallback below has a string to work on and
            // GetSourceDisplay does not return the unknown-source placeholder.
            if (src == null)
                src = "";
            var display = GetSourceDisplay(src);
            // GetSourceDisplay builds a new object on every path, so display is not null here. The
            // raw identifier, with trailing '/' and '\' removed, is used only when the resolved
            // name is blank, for example the "" that comes back for an empty identifier.
            var displayName = !string.IsNullOrWhiteSpace(display?.DisplayName) ? display.DisplayName : src.TrimEnd(new char[] {'\\', '/'});
            // Only Image decides between a logo and text; the badge does not read Icon or
            // SourceImage.
            if (!string.IsNullOrWhiteSpace(display.Image))
            {
                // Either set custom or the default img (default impl both)
                var img = UI.Image(display.Image).AlignCenter();
                // The source-badge-icon class is added to the image's rendered element before
                // either branch below returns it.
                img.Render().classList.add("source-badge-icon");
                if (keepName) {
                    // textSize and textWeight are joined into the class list here, and this is the
                    // only layout that uses them.
                    var textElem = UI.Div(UI._("source-badge " + textSize + " " + textWeight, text: displayName));
                    var div = UI.Div(UI._("source-badge-container"), img.Render(), textElem);
                    return UI.Raw(div);
                } else {
                    return img;
                }
            }
            // Text-only badge for sources with no image. It uses fixed tiny semibold classes
            // whatever textSize and textWeight were passed, and it ignores keepName because the
            // name is the whole badge.
            var el = UI.Div(UI._("tss-fontweight-semibold tss-fontsize-tiny source-badge", text: displayName));
            return UI.Raw(el);
        }
    }
}
