/*
 * Builds the rows that the search box shows for its results. RenderNode switches on the hit's node
 * type to choose a title, subtitle, icon source, optional body and Enter-hint text, then passes
 * them all to RenderResult. RenderSimpleResult does the same for node-less results, preferring a
 * video, image or HTML preview over plain text. Both read the search box's shared state (_textBox,
 * _activeFilters, _activeSearchTemplate, the command-bar flags), and RenderNode wires an edit
 * callback that RenderEditNode receives when the row is chosen.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using H5;
using H5.Core;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.FrontEnd.Desktop
{
    using UI = Tesserae.UI;

	public partial class SearchBoxComponent : IComponent
    {
	    #region Render single result

    /// <summary>
    /// Every switch case must assign titletb, since it is read after the switch without a default
    /// value. The other outputs (subtitle, body, icon, color, emoji, Enter text) start as null and
    /// stay null unless a case fills them, which leaves that part of the row empty.
    /// </summary>
    private void RenderNode(SearchHit searchHit, es5.RegExp highlightPattern, string groupKey = null)
        {
            var node = searchHit.Node;
            // Starts as an empty string. Cases that show a named icon instead of an image set it
            // to null, and the others set an image URL, a logo URL or the user photo URL.
            var iconObservable = new SettableObservable<string>("");
            string icon = null;
            string emojiAsUnicode = null;
            string color = null;
            string specialButtonText = null;
            string specialButtonAlternativeText = TNT.T.t("Tab for more");
            // Only the empty clipboard-entry case sets this, because that row already uses the
            // timestamp as its title.
            bool hideTimestamp = false;

            IComponent titletb;
            TextBlock subtitletb = null;
            Raw rawBody = null;

            // Note: for some node types, additional data is expected in the search result.
            // For example, calendar events include the *attendees* in the `searchHit` variable.
            switch (node.Type)
            {
                case "_CalendarEvent":
                    DateTime start = node.GetTime("Start");
                    DateTime end = node.GetTime("End");
                    var conferenceUrl = node.GetString("ConferenceUrl");
                    // Attendees are read from the search hit object itself, not from the node,
                    // because the server sends them alongside the hit.
                    var attendees = Script.Get<ReadOnlyArray<CalendarEventAttendee>>(searchHit, "Attendees");
                    
                    titletb = UI.TextBlock(Labels.Get(searchHit.Node, _CalendarEventRenderer._labelFieldStatic)).SemiBold().Ellipsis();
                    // A count is added only for more than two attendees. With 3 attendees the
                    // subtitle is the humanized start followed by " • 3 attendees". With 2 or
                    // fewer it is just the humanized start.
                    subtitletb = UI.TextBlock(attendees.Length > 2 ? $"{start.Humanize()} • {attendees.Length} attendees" : start.Humanize()).PL(8).Ellipsis();

                    iconObservable.Value = "./assets/img/icons/calendar.svg";
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    
                    // The join hint is offered only inside the app command bar, plain or on a
                    // modal, and only when the event has a conference URL.
                    if ((!string.IsNullOrEmpty(conferenceUrl) && (_isAppCommandBar || _isAppCommandBarOnModal)))
                    {
                        // The window runs from 15 minutes before the start until the end. For an
                        // event from 10:00 to 10:30, 9:46 qualifies because it is later than 9:45,
                        // while 10:30 does not because the end must still be in the future.
                        if (DateTimeOffset.UtcNow > start.AddMinutes(-15) && end > DateTimeOffset.UtcNow)
                        {
                            specialButtonText = TNT.T.t("Enter to join");
                        }
                    }
                    break;
                case "_Contact":
                    iconObservable.Value = _UserRenderer.GetUserPhotoUrl(node.UID);
                    var contactTitle = Labels.Get(node, _ContactRenderer.LabelFieldStatic);
                    titletb = UI.TextBlock(contactTitle).SemiBold().Ellipsis();
                    subtitletb = UI.TextBlock(node.GetString("Email")).PL(8).Ellipsis();
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    break;
                case "_Organization":
                    // Kept as a TextBlock rather than IComponent so the background task below can
                    // replace its Text.
                    var orgtitletb = UI.TextBlock(node.GetString("Domain")).SemiBold().Ellipsis();
                    titletb = orgtitletb;
                    subtitletb = UI.TextBlock("Organization").PL(8).Ellipsis();
                    #pragma warning disable 4014
                    // The row first shows the domain. A background task looks up the company name
                    // and writes it on the main thread, and falls back to the domain again when
                    // the lookup returns null. The task is not awaited, so rendering continues at
                    // once.
                    Task.Run(async () =>
                    #pragma warning restore 4014
                    {
                        var name = await Metadata.GetCompanyNameAsync(node.GetString("Domain"));
                        await this.RunOnMainThreadAsync(() =>
                        {
                            orgtitletb.Text = name ?? node.GetString("Domain");
                        });
                    }).FireAndForget();
                    
                    iconObservable.Value = Mosaik.API.Metadata.GetCompanyLogoUrl(node.GetString("Domain"));
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    break;
                case "_MessageChannel":
                    var title = _MessageChannelRenderer.GetLabelFromNode(node);
                    icon = _MessageChannelRenderer.GetIconFromNode(node);
                    subtitletb = UI.TextBlock(TNT.T.t($"from {node.GetString("Source")}")).PL(8).Ellipsis();
                    // The channel uses a named icon from its renderer, so the image source is
                    // cleared.
                    iconObservable.Value = null;
                    titletb = UI.TextBlock(title).SemiBold().Ellipsis();
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    break;
                case "_Space":
                    // A space row shows its related node's display name and icon, not the space's
                    // own fields.
                    var related = node.UnsafeGetAs<Node>("Related");
                    var relatedTitle = related.GetString("DisplayName");
                    icon = related.GetString("Icon");

                    iconObservable.Value = null;
                    titletb = UI.TextBlock(relatedTitle).SemiBold();
                    subtitletb = UI.TextBlock(TNT.T.t("Space")).PL(8).Ellipsis();

                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    break;
                case "_Link":
                    var title2 = Labels.Get(searchHit.Node, _LinkRenderer._labelFieldStatic);
                    // The icon is a company logo derived from the link's URL.
                    iconObservable.Value = Mosaik.API.Metadata.GetCompanyLogoUrlSafe(node.GetString("Url"));
                    titletb = UI.TextBlock(title2).SemiBold().Ellipsis();
                    subtitletb = UI.TextBlock(node.GetString("Url")).PL(8).Ellipsis();
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    SearchRenderer.HighlightComponent(subtitletb, highlightPattern);
                    break;
                case "_Folder":
                    // The folder render info decides the title and exactly one of image, named
                    // icon or emoji in the switch below.
                    var folderRenderInfo = _FolderRenderer.GetFolderRenderInfo(node);

                    titletb = UI.TextBlock(folderRenderInfo.DisplayName).SemiBold().Ellipsis();
                    var path = node.GetString("FullPathOnDisk");
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Remove the folder name from the path, if that exists
                        if (path.EndsWith(folderRenderInfo.DisplayName))
                        {
                            // Example: path "C:\Users\me\Docs" with display name "Docs" becomes
                            // "C:\Users\me\", and TrimEnd then gives "C:\Users\me".
                            path = path.Substring(0, path.Length - folderRenderInfo.DisplayName.Length)
                                .TrimEnd('/', '\\');
                        }

                        // For "C:\Users\me" the last separator is at index 8, so the text is
                        // "C:\Users" and the last argument is "\me" with its separator kept. The
                        // file-entry case below drops the separator instead.
                        var index = path.LastIndexOfAny(new[] { '/', '\\' });
                        // A separator at position 0, or no separator at all, falls back to the
                        // whole path as one ellipsized line.
                        if (index > 0)
                        {
                            subtitletb = UI.TextBlock(path.Substring(0, index), false, false, TextSize.Small,
                                TextWeight.Regular,
                                path.Substring(index)).PL(8);
                        }
                        else
                        {
                            subtitletb = UI.TextBlock(path).PL(8).Ellipsis();
                        }
                    }

                    // Any type other than the three handled ones throws, and no row is rendered
                    // for that hit.
                    switch (folderRenderInfo.FolderRenderInfoType)
                    {
                        case _FolderRenderer.FolderRenderInfoType.Image:
                            iconObservable.Value = folderRenderInfo.Image;
                            break;
                        case _FolderRenderer.FolderRenderInfoType.Icon:
                            icon = folderRenderInfo.Icon;
                            break;
                        case _FolderRenderer.FolderRenderInfoType.EmojiAsUnicode:
                            emojiAsUnicode = folderRenderInfo.EmojiAsUnicode;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    SearchRenderer.HighlightComponent(subtitletb, highlightPattern);
                    break;
                case "_WebPage":
                    // Chooses between two layouts: a link-style row with the URL as subtitle, or
                    // an RSS-preview row with a humanized timestamp subtitle and a body of
                    // featured image plus excerpt.
                    var openRssPreview = _WebPageRenderer.ShouldOpenRssPreviewInsteadOfNavigateTo(node);
                    var webPageTitle = Labels.Get(searchHit.Node, _WebPageRenderer._labelFieldStatic);
                    if (!openRssPreview)
                    {
                        // A stored IconUrl wins. Otherwise a logo is derived from the page URL.
                        if (string.IsNullOrWhiteSpace(node.GetString("IconUrl")))
                        {
                            iconObservable.Value = Mosaik.API.Metadata.GetCompanyLogoUrlSafe(node.GetString("Url"));
                        }
                        else
                        {
                            iconObservable.Value = node.GetString("IconUrl");
                        }

                        titletb = UI.TextBlock(webPageTitle).SemiBold().Ellipsis();
                        subtitletb = UI.TextBlock(node.GetString("Url")).PL(8).Ellipsis();
                        SearchRenderer.HighlightComponent(titletb, highlightPattern);
                        SearchRenderer.HighlightComponent(subtitletb, highlightPattern);
                    }
                    else
                    {
                        // An empty excerpt falls back to the page's TextContent.
                        var excerpt = node.GetString("Excerpt");
                        if (string.IsNullOrWhiteSpace(excerpt))
                        {
                            excerpt = node.GetString("TextContent");
                        }

                        // The excerpt is capped at 300 characters. A 1200-character text keeps its
                        // first 300, and a null excerpt is left as is.
                        if (excerpt != null && excerpt.Length > 300)
                        {
                            excerpt = excerpt.Substring(0, 300);
                        }

                        iconObservable.Value = string.IsNullOrWhiteSpace(node.GetString("IconUrl"))
                            ? Mosaik.API.Metadata.GetCompanyLogoUrlSafe(node.GetString("Url"))
                            : node.GetString("IconUrl");
                        titletb = UI.TextBlock(webPageTitle).SemiBold().Ellipsis();
                        subtitletb = UI.TextBlock(node.GetTime("Timestamp").Humanize()).PL(8).Ellipsis();

                        // The 88px row is wrapped in a body only if an image or an excerpt was
                        // added. Otherwise rawBody stays null and the row has no body.
                        var stack = UI.HStack().H(88.px());
                        var hasAdded = false;

                        var image = node.GetString("FeaturedImage");
                        if (!string.IsNullOrWhiteSpace(image))
                        {
                            hasAdded = true;
                            stack.Add(UI.Image(image).H(80.px()).P(4).Contain());
                        }

                        if (!string.IsNullOrWhiteSpace(excerpt))
                        {
                            hasAdded = true;
                            var contactsExcerpt = UI.TextBlock(excerpt).Class("rendered-search-result-subtitle");
                            SearchRenderer.HighlightComponent(contactsExcerpt, highlightPattern);
                            stack.Add(contactsExcerpt);
                        }

                        if (hasAdded)
                        {
                            rawBody = UI.Raw().WS();
                            rawBody.Content(stack);
                        }

                        SearchRenderer.HighlightComponent(titletb, highlightPattern);
                        SearchRenderer.HighlightComponent(subtitletb, highlightPattern);
                    }

                    break;
                case "_Issue":
                    var issuetitle = Labels.Get(searchHit.Node, _IssueRenderer._labelFieldStatic);
                    iconObservable.Value = "./assets/img/icons/issue.svg";
                    titletb = UI.TextBlock(issuetitle).SemiBold().Ellipsis();
                    subtitletb = UI.TextBlock(node.GetString("Id")).PL(8).Ellipsis();
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    SearchRenderer.HighlightComponent(subtitletb, highlightPattern);
                    break;
                case "_Abbreviation":
                    iconObservable.Value = "./assets/img/icons/letters.svg";
                    titletb = UI.TextBlock(node.GetString("Description")).SemiBold().Ellipsis();
                    subtitletb = UI.TextBlock(TNT.T.t($"abbreviated as {string.Join(", ", node.UnsafeGetAs<ReadOnlyArray<string>>("AbbreviatedAs"))}")).PL(8).Ellipsis();
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    SearchRenderer.HighlightComponent(subtitletb, highlightPattern);
                    break;
                case "_ClipboardEntry":
                    iconObservable.Value = "./assets/img/icons/clipboard.svg";
                    // A null TextContent is turned into "" so the single empty check covers both
                    // cases.
                    var firstLine = node.GetString("TextContent") ?? "";
                    
                    if (string.IsNullOrEmpty(firstLine))
                    {
                        hideTimestamp = true;
                        titletb = UI.TextBlock(node.Timestamp.Humanize()).PL(8).Ellipsis();
                    }
                    else
                    {
                        // Runs of whitespace collapse to one space so multi-line clipboard text
                        // fits one title line, for example "a\n\n  b" becomes "a b".
                        titletb = UI.TextBlock(Regex.Replace(firstLine, @"\s+", " ")).PL(8).Ellipsis()
                            .Class("rendered-search-result-hide-title-on-selected");
                        subtitletb = UI.TextBlock(node.Timestamp.Humanize()).PL(8).Ellipsis();
                    }

                    specialButtonText = TNT.T.t("Enter to copy");

                    // The body comes from the type's compact view. It is rendered to an element,
                    // clipped to 160px with hidden overflow and a gradient overlay, and wrapped
                    // back as Raw so it can be highlighted and placed in rawBody.
                    rawBody = UI.Raw().WS();
                    var nodeRenderer = NodeRenderer.GetFor(node.Type);
                    var compact = nodeRenderer.CompactView(node);
                    var bodyElement = compact.Body.Render();
                    bodyElement.style.overflow = "hidden";
                    bodyElement.style.paddingLeft = "20px";
                    bodyElement.classList.add("search-hit-body");
                    bodyElement.style.maxHeight = "160px";

                    SearchRenderer.CreateGradientOverlay(bodyElement, 160);
                    compact.Body = UI.Raw(bodyElement);
                    SearchRenderer.HighlightComponent(compact.Body, highlightPattern);
                    
                    rawBody.Content(compact.Body);
                    UI.Class(rawBody, "result-with-body");
                    
                    break;
                default:
                    // Use NodeRenderer
                    var nodeRenderer2 = NodeRenderer.GetFor(node.Type);
                    icon = nodeRenderer2.Icon;
                    color = nodeRenderer2.Color;

                    if (node.Type == "_FileEntry")
                    {
                        // When the file type has an extension image (Item1 true), the named icon
                        // is dropped so the image is shown. iconObservable is passed into the
                        // call.
                        var hasExtensionImage = _FileEntryRenderer.GetExtensionImg(
                            _FileEntryRenderer.GetFileType(node), 
                            node, 
                            iconObservable).Item1;
                        if (hasExtensionImage)
                        {
                            icon = null;
                        }
                        
                        // Show the *folder* path in the subtitle for local files
                        if (node.GetString("Source") == "Computer")
                        {
                            // Example: "/home/a/report.pdf" has its last separator at index 7,
                            // giving "/home/a" as text and "report.pdf" as the last argument.
                            // Index 0 or no separator shows the whole name.
                            var originalName = node.GetString("OriginalName");
                            if (!string.IsNullOrEmpty(originalName))
                            {
                                var separatorIndex = originalName.LastIndexOfAny(new[] {'/', '\\'});
                                if (separatorIndex > 0)
                                {
                                    subtitletb = UI.TextBlock(originalName.Substring(0, separatorIndex), false, false,
                                        TextSize.Small,
                                        TextWeight.Regular,
                                        originalName.Substring(separatorIndex + 1)).PL(8);
                                }
                                else
                                {
                                    subtitletb = UI.TextBlock(originalName).PL(8).Ellipsis();
                                }
                            }
                        }
                    }

                    // If node has its own styling, we rather use that instead of the NodeRenderer provided styling
                    if (!string.IsNullOrEmpty(icon) && nodeRenderer2 is INodeCustomStyle customStyle)
                    {
                        icon = customStyle.GetIcon(searchHit.Node);
                        color = customStyle.GetColor(searchHit.Node);
                    }

                    rawBody = UI.Raw();
                    CardContent compactView;

                    // For messages, show the sender's avatar instead of an icon
                    if (node.Type == "_Message")
                    {
                        // A placeholder photo URL is set first. The same observable is then handed
                        // to the message compact view, and the named icon is dropped so an image
                        // is shown.
                        iconObservable.Value = REQ.New("users", "user", "no-photo").GetURL();
                        compactView = _MessageRenderer.CompactViewForSearchBox(node, iconObservable);
                        icon = null;
                    }
                    else
                    {
                        compactView = nodeRenderer2.CompactView(searchHit.Node);
                    }

                    // An image style replaces the icon only when it yields a non-empty image.
                    // Otherwise the named icon stays.
                    if (nodeRenderer2 is INodeImageStyle imageStyle)
                    {
                        iconObservable.Value = imageStyle.GetImage(searchHit.Node);
                        if (!string.IsNullOrEmpty(iconObservable.Value))
                        {
                            icon = null;
                        }
                    }

                    // The compact header becomes the title, and both it and the body are
                    // highlighted before the body goes into rawBody.
                    titletb = compactView.Header.Merge();
                    SearchRenderer.HighlightComponent(titletb, highlightPattern);
                    SearchRenderer.HighlightComponent(compactView.Body, highlightPattern);
                    rawBody.Content(compactView.Body);

                    // Messages show no body row: the filled rawBody is discarded and the title is
                    // aligned to the baseline.
                    if (node.Type == "_Message")
                    {
                        rawBody = null;
                        titletb.AlignBaseline();
                    }

                    // Subtitle priority is the header subtitle, then the humanized timestamp, then
                    // an empty collapsed block. Any timestamp on 1 January 1970 counts as no
                    // timestamp.
                    if (!string.IsNullOrWhiteSpace(compactView.Header.Subtitle))
                    {
                        subtitletb = UI.TextBlock(compactView.Header.Subtitle).PL(8).Ellipsis();
                    }
                    else if (searchHit.Node.Timestamp.Year != 1970 || searchHit.Node.Timestamp.Month != 1 || searchHit.Node.Timestamp.Day != 1)
                    {
                        subtitletb = UI.TextBlock(searchHit.Node.Timestamp.Humanize()).PL(8).Ellipsis();
                    }
                    else
                    {
                        subtitletb = UI.TextBlock("")
                            .Collapse();
                    }

                    break;
            }

            // Declared null first so the callback can refer to the item that RenderResult returns.
            // The null-conditional call covers a callback that runs before the assignment.
            AutocompleteItem autocompleteItem = null;
            Action autocompleteCallback = () =>
            {
                autocompleteItem?.SetActive(false);
            };

            autocompleteItem =
                RenderResult(titletb, node, searchHit.Score, searchHit.Pinned, iconObservable,
                    () => 
                    {
                        // Passes this row's Enter hint, such as "Enter to join" or "Enter to
                        // copy", to the special-button factory that RenderEditNode supplies. The
                        // same callback that deactivates the item goes along with it.
                        var enterText = specialButtonText;
                        RenderEditNode(node, autocompleteCallback, specialButtonFactory =>
                        {
                            specialButtonFactory(enterText);
                        });
                    }, autocompleteCallback, specialButtonText, icon, color, emojiAsUnicode, rawBody, subtitletb, groupKey, "for options",
                    hideTimestamp,
                    default);
        }
        
        #region New entry
        private void RenderOnlySearchFor()
        {
            // Renders only the generic "search for" row with the Enter-to-search hint.
            RenderSearchFor(TNT.T.t("Enter to search"));
        }
        #endregion
        
        private void RenderSimpleResult(SimpleSearchResult result, string enterText, Action onEnter, bool showText)
        {
            // Don't show a result if the search box is empty and neither filters nor a search template are set.
            if ((string.IsNullOrWhiteSpace(_textBox.Text) && !_activeFilters.Any()) && _activeSearchTemplate.Value == null) return;
            
            IComponent titleComponent, subtitleComponent, bodyComponent;
            bool notOpenOnEnter = false;

            // Preference order is video, then image, then text. Both preview kinds cap the height
            // at 160px, so a PreviewHeight of 300 gives 160px and 90 stays 90px. Their title text
            // appears as the subtitle only when showText is true.
            if (!string.IsNullOrWhiteSpace(result.PreviewVideo))
            {
                titleComponent = UI.Raw(RenderYoutubePreview(result.PreviewVideo)).H(Math.Min(result.PreviewHeight, 160).px());
                subtitleComponent = showText ? UI.TextBlock(result.Title).PL(8).Ellipsis() : null;
                bodyComponent = null;
                // Preview rows set notOpenOnEnter, which is passed on to RenderResult.
                notOpenOnEnter = true;
            }
            else if (!string.IsNullOrWhiteSpace(result.PreviewImage))
            {
                titleComponent = UI.Image(result.PreviewImage, "./assets/img/empty.gif").Contain().H(Math.Min(result.PreviewHeight, 160).px());
                subtitleComponent = showText ? UI.TextBlock(result.Title).PL(8).Ellipsis() : null;
                bodyComponent = null;
                notOpenOnEnter = true;
            }
            else
            {
                titleComponent = UI.TextBlock(result.Title).SemiBold().Ellipsis();
                subtitleComponent = UI.TextBlock(result.Subtitle).PL(8).Ellipsis();
                // A plain result uses its excerpt as a wrapped, full-width body.
                bodyComponent = UI.TextBlock(result.Excerpt).Wrap().WS();
            }

            // HTML preview replaces whatever body the branches above chose, as a 140px-max iframe,
            // and also sets notOpenOnEnter.
            if (!string.IsNullOrEmpty(result.PreviewHtml))
            {
                bodyComponent = Mosaik.UI.IFrameFromHTML(result.PreviewHtml).ML(40).WS().MaxHeight(140.px())
                    .Class("iframe-nonselectable");
                notOpenOnEnter = true;
            }
            
            // A simple result has no node, a score of -1, is not pinned and has no icon
            // observable, icon, color or emoji.
            RenderResult(titleComponent, null, -1, false, null,
                    onEnter, null, enterText, null, null, null, bodyComponent, 
                    subtitleComponent,
                    null, null, notOpenOnEnter, default);
        }
        
        #endregion
	}
}
