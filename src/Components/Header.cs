/*
 * Builds the clickable header of a node card, and holds the text helpers for a node's source. The
 * main constructor derives a default link from the node's UID and builds the title through
 * CreateDefaultNodeTitle. Unless a handler is passed, it installs a click handler that reads HRef,
 * RenderedHit and FromSearchQuery only when it fires, so those can be set after construction.
 * Merge runs the app-wide header customization hook once and then returns the title with the
 * header class. The static helpers map a source name to menu labels by substring tests, where the
 * first matching test decides.
 */
using System;
using System.Collections.Generic;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;
using UID;
using static Mosaik.UI;

namespace Mosaik.Components
{
    public class Header
    {
        /// <summary>
        /// Ensures Merge invokes the settings hook at most once per header, so repeated merges
        /// don't apply the customization twice.
        /// </summary>
        bool _hasBeenCustomized = false;

        public Header(INodeStyle renderer, Mosaik.Schema.Node node, IComponent customTitle = null, string href = null, bool showTimestamp = false, Action onClick = null)
        {
            // Kept as a local so the click handler can compare it with HRef and tell whether the
            // header still points at the node's own route.
            var defaultHRef = DefaultRoutes.Node(node.UID);
            // The default handler runs on click, so it sees whatever RenderedHit, FromSearchQuery
            // and HRef hold at that moment, not at construction.
            onClick = onClick ?? (() =>
                {
                    Parameters p = null;

                    // Highlighter parameters are passed only when the hit, its owner and the
                    // owner's current highlighter all exist; otherwise the preview opens with null
                    // parameters.
                    if (RenderedHit != null && RenderedHit.Owner != null && RenderedHit.Owner.CurrentHighlighter != null)
                    {
                        p = new Parameters(new Dictionary<string, string>() { ["highlighter"] = RenderedHit.Owner.CurrentHighlighter.source });
                    }

                    // The node's own route opens an in-place preview instead of navigating; any
                    // other link leaves the current view.
                    if (HRef == defaultHRef)
                    {
                        NodePreview.For(node, p, null, RenderedHit);
                    }
                    else
                    {
                        // A link starting with '#' is an in-app route for the router; anything
                        // else, such as a full URL, opens in a new window through the Electron
                        // bridge.
                        if (HRef.StartsWith("#"))
                        {
                            Router.Navigate(HRef);
                        }
                        else
                        {
                            ElectronBridge.OpenNewWindow(HRef);
                        }
                    }

                    // Runs after either branch above; the click counts as a search click-through
                    // only when the header was given a plausible search query UID.
                    if (UID128.LooksValid(FromSearchQuery))
                    {
                        RegisterView(node.UID, FromSearchQuery);
                    }
                });

            Node = node;
            OnClick = onClick;
            // A null, empty or whitespace href falls back to the node's default route, which makes
            // a click open the preview.
            HRef = string.IsNullOrWhiteSpace(href) ? defaultHRef : href;
            Title = CreateDefaultNodeTitle(renderer, node, customTitle, showTimestamp);
        }

        public Header WithSubtitle(string subtitle)
        {
            Subtitle = subtitle;
            return this;
        }

        public IComponent Title { get; set; }

        public string Subtitle { get; set; }

        public Schema.Node Node { get; }

        /// <summary>
        /// Write-only from outside; the default click handler is its only reader.
        /// </summary>
        public UID128 FromSearchQuery { private get; set; }

        /// <summary>
        /// Anyone may replace the handler, but only this assembly can read it.
        /// </summary>
        public Action OnClick { internal get; set; }

        public string HRef { get; }

        public Helpers.RenderedSearchResult RenderedHit { get; set; }

        internal static void RegisterView(UID128 nodeUID, UID128 fromSearchQuery)
        {
            // The request is not awaited, so the click never waits on the network.
            REQ.New("search", "clickedthrough", nodeUID, fromSearchQuery).PostAsync().FireAndForget();
            Analytics.Track(Analytics.EventType.SearchResultClicked);
        }

        /// <summary>
        /// A given customTitle is used as is; without one, the node's label becomes an ellipsized,
        /// semi-bold text block, followed by a right-aligned humanized timestamp when showTimestamp
        /// is set.
        /// </summary>
        public static IComponent CreateDefaultNodeTitle(INodeStyle renderer, Mosaik.Schema.Node node, IComponent customTitle = null, bool showTimestamp = false)
        {
            // A missing label becomes an empty string so the replacements below have text to work
            // on; a custom style then supplies its own label instead.
            var title = Labels.Get(node, renderer.LabelField) ?? "";

            if (renderer is INodeCustomStyle customRenderer)
            {
                title = customRenderer.GetLabel(node);
            }

            // Line breaks become spaces, e.g. a label "Q3\nReport" shows as "Q3 Report", keeping
            // the ellipsized title on one line.
            title = title.Replace("\n", " ").Replace("\r", " "); // Never NEVER line breaks in titles!!!

            IComponent titleComponent;

            if (customTitle is TextBlock tb)
            {
                titleComponent = tb;
            }
            else if (customTitle != null)
            {
                titleComponent = customTitle;
            }
            else
            {
                if (showTimestamp)
                {
                    // The auto left margin pushes the timestamp to the right edge of the row,
                    // leaving the title on the left.
                    titleComponent = Tesserae.UI.HStack()
                  .Children(
                      Tesserae.UI.TextBlock(title).Ellipsis().TextLeft().SemiBold(),
                      Tesserae.UI.TextBlock(node.Timestamp.Humanize()).PL(8).MarginLeft(UnitSize.Auto()).Tiny().Secondary()
                   );
                }
                else
                {
                    titleComponent = Tesserae.UI.TextBlock(title).Ellipsis().TextLeft().SemiBold();
                }
            }

            var shouldUseTextSelectionStyle = true;

            if (customTitle != null)
            {
                // We do not want to select card titles because it has odd UI
                // However, if child cards (like message, note) want to do it...
                var el = customTitle.Render();
                // The custom title is rendered here just to read its CSS classes; message and note
                // titles keep their own selection behaviour and skip the header title class.
                if (el.classList.contains("rendered-search-result-message"))
                {
                    shouldUseTextSelectionStyle = false;
                }

                if (el.classList.contains("note-title"))
                {
                    shouldUseTextSelectionStyle = false;
                }
            }

            titleComponent.WS();

            if (shouldUseTextSelectionStyle)
            {
                titleComponent.Class("node-card-header-title");
            }

            // Outside Electron the title text is made selectable.
            if (!ElectronBridge.IsRunningOnElectron())
            {
                titleComponent.Class("tss-textblock-selectable");
            }

            return titleComponent;
        }

        public static bool IsEmail(Node node)
        {
            // Only file entries are checked, by mapping their ContentType MIME type to a file
            // type; every other node type gives false.
            if (node.Type == "_FileEntry")
            {
                var fileType = Helpers.FileExtensions.MimeTypeToFileType(node.GetString("ContentType"));

                if (fileType == FilesType.Email)
                {
                    return true;
                }
            }

            return false;
        }

        internal static bool CanBeOpenedOnOfficeDesktop(string source)
        {
            // Case-sensitive substring tests, so a source named "SharePoint Online" also matches.
            return (source.Contains("OneDrive") || source.Contains("SharePoint")) || source.Contains("Computer");
        }

        internal static string GetRevealText()
        {
            // Any OS value without its own case gets the folder wording, the same as Linux.
            return ElectronBridge.OS switch
            {
                OS.Windows => "Reveal in Explorer".t(),
                OS.MacOS => "Reveal in Finder".t(),
                OS.Linux => "Reveal in Folder".t(),
                _ => "Reveal in Folder".t(),
            };
        }

        internal static string GetOpenInText(string source)
        {
            // Tests run top to bottom and the first substring match wins; a null or unmatched
            // source keeps the generic label, and Computer sources get the OS-specific reveal
            // wording.
            var openIn = "Open in source".t();
            if (source == null) return openIn;
            if (source.Contains("Computer"))
            {
                openIn = Header.GetRevealText();
            }
            else if (source.Contains("Outlook")) openIn = "Open in Outlook".t();
            else if (source.Contains("Gmail")) openIn = "Open in Gmail".t();
            else if (source.Contains("Dropbox")) openIn = "Open in Dropbox".t();
            else if (source.Contains("OneDrive")) openIn = "Open in OneDrive".t();
            else if (source.Contains("Box")) openIn = "Open in Box".t();
            else if (source.Contains("SharePoint")) openIn = "Open in SharePoint".t();
            else if (source.Contains("Slack")) openIn = "Open in Slack".t();
            else if (source.Contains("Teams")) openIn = "Open in Teams".t();
            else if (source.Contains("Notion")) openIn = "Open in Notion".t();
            else if (source.Contains("Google Drive")) openIn = "Open in Google Drive".t();
            else if (source.Contains("pCloud")) openIn = "Open in pCloud".t();

            return openIn;
        }

        internal static bool IsOpenableAppSource(string source)
        {
            // Same list as GetOpenInText, except that a source containing "Outlook Archive" fails
            // the Outlook test; "Outlook Archive" alone matches nothing below and returns false.
            if (source == null) return false;
            if (source.Contains("Computer"))
            {
                return true;
            }
            else if (source.Contains("Outlook") && !source.Contains("Outlook Archive")) return true;
            else if (source.Contains("Gmail")) return true;
            else if (source.Contains("Dropbox")) return true;
            else if (source.Contains("OneDrive")) return true;
            else if (source.Contains("Box")) return true;
            else if (source.Contains("SharePoint")) return true;
            else if (source.Contains("Slack")) return true;
            else if (source.Contains("Teams")) return true;
            else if (source.Contains("Notion")) return true;
            else if (source.Contains("Google Drive")) return true;
            else if (source.Contains("pCloud")) return true;

            return false;
        }

        internal static string GetOpenInFolderText(string source)
        {
            // Same first-match scheme as GetOpenInText, but Computer sources have no entry and
            // keep the plain folder label.
            var openIn = "Open in Folder".t();
            if (source == null) return openIn;
            if (source.Contains("Outlook")) openIn = "Open in Folder (Outlook)".t();
            else if (source.Contains("Gmail")) openIn = "Open in Folder (Gmail)".t();
            else if (source.Contains("Box")) openIn = "Open in Folder (Box)".t();
            else if (source.Contains("Dropbox")) openIn = "Open in Folder (Dropbox)".t();
            else if (source.Contains("OneDrive")) openIn = "Open in Folder (OneDrive)".t();
            else if (source.Contains("SharePoint")) openIn = "Open in Folder (SharePoint)".t();
            else if (source.Contains("Slack")) openIn = "Open in Folder (Slack)".t();
            else if (source.Contains("Teams")) openIn = "Open in Folder (Teams)".t();
            else if (source.Contains("Notion")) openIn = "Open in Folder (Notion)".t();
            else if (source.Contains("Google Drive")) openIn = "Open in Folder (Google Drive)".t();
            else if (source.Contains("pCloud")) openIn = "Open in Folder (pCloud)".t();

            return openIn;
        }

        /// <summary>
        /// Wraps a ready title only; Node, HRef and OnClick stay unset, and Merge still runs the
        /// customization hook.
        /// </summary>
        public Header(IComponent title)
        {
            Title = title;
        }

        internal IComponent Merge()
        {
            if (!_hasBeenCustomized)
            {
                // A null hook runs nothing, yet the flag is still set.
                App.Settings.Cards.CustomizeHeaders?.Invoke(this);
                _hasBeenCustomized = true;
            }

            // Adds the header class to the title itself and returns it, so the title component is
            // what the card places.
            return Title.Class("node-card-header");
        }
    }
}
