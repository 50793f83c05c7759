/*
 * Builds the clipboard history page: a hub header with a command icon that opens the clipboard
 * preferences, above a search area limited to clipboard entries. A "filter" route parameter of
 * "images" or "text" narrows results by entry data type, and LoadSidebar adds sidebar buttons that
 * navigate to those filtered routes and mark their selection from the URL hash. With an empty
 * query, the no-results area loads clipboard options asynchronously and shows either a hint or an
 * offer to enable history. Websocket clipboard updates re-run the search unless IgnoreUpdateOnce
 * has asked to skip the next one.
 */
using Mosaik.API;
using static Mosaik.App.Sidebar;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;

namespace Mosaik.Components;

public class ClipboardView : IComponent
{
    private readonly IComponent _container;
    /// <summary>
    /// Static, so it is shared by every ClipboardView; any instance's websocket handler that
    /// receives a ClipboardUpdate message clears it.
    /// </summary>
    private static bool _ignoreUpdateOnce;

    public ClipboardView(Parameters state)
    {
        var onlyImages = false;
        var onlyText = false;

        // Any other filter value, or none, leaves both flags false and all clipboard entries are
        // listed; "?filter=images" sets only onlyImages.
        if (state != null && state.TryGetValue("filter", out string filter))
        {
            onlyImages = filter == "images";
            onlyText = filter == "text";
        }

        // The trash icon only navigates to the clipboard section of preferences; nothing is
        // cleared here.
        IComponent clearButton = SpaceView.SpaceCommandIcon(UIcons.TrashEmpty, null, T.t("Manage"), () => Router.Navigate(DefaultRoutes.Preferences.Open("clipboard"), true));

        _container = UI.HubStack(T.t("Clipboard"), "#/clipboard",
               "#/", new[] { clearButton }, null).S().Section(CreateSearchArea(onlyImages, onlyText), true, false, "");
    }

    /// <summary>
    /// Suppresses the re-search for exactly one following ClipboardUpdate message, whichever
    /// message that turns out to be.
    /// </summary>
    public static void IgnoreUpdateOnce()
    {
        _ignoreUpdateOnce = true;
    }

    public static WeakRef<SidebarNav> SidebarItem { get; set; }

    public H5.Core.dom.HTMLElement Render()
    {
        return _container.Render();
    }

    private IComponent CreateSearchArea(bool onlyImages, bool onlyText)
    {
        var clipboardSettingSaver = API.Desktop.SettingSaverForClipboardOptions();

        var sa = UI.SearchArea(true)
            .OnSearch(sr =>
            {
                // Runs on every search, so the type restriction and the data type facet are
                // reapplied each time; onlyImages is checked first.
                sr.SetBeforeTypesFacet(new[] { "_ClipboardEntry" });

                if (onlyImages)
                {
                    sr.SetValueFacet("_ClipboardEntry.DataType", false, false, true, "Image");
                }
                else if (onlyText)
                {
                    sr.SetValueFacet("_ClipboardEntry.DataType", false, false, true, "Text");
                }
            })
            .SearchBox(sb => sb.SearchAsYouType().NoSuggestions().SetSortMode(SortModeEnum.Newest))
            .Renderer(r => r.WithNoResultsMessage(sr =>
            {
                // Only an empty query gets the custom placeholder; a non-empty query with no
                // matches falls through to return null.
                if (string.IsNullOrEmpty(sr.Query.Value))
                {
                    return UI.Defer(async () =>
                    {
                        ClipboardOptions clipboardOptions = await API.Desktop.GetClipboardOptions();

                        var stack = UI.VStack().WS().PB(48).AlignItemsCenter();

                        // With history already on, only the image and the "copy something" hint
                        // are shown.
                        if (clipboardOptions.Enabled)
                        {

                            stack.Children(
                                (UI.Image("./assets/img/icons/clipboard.svg")).MaxWidth(150.px()).Width(50.percent()),
                                UI.TextBlock(T.t("Copy something and it will appear here...")).Medium().SemiBold().PT(8)
                            );
                            return stack;
                        }

                        var enableButton = UI.Button(T.t("Enable Clipboard History")).Class("btn-get-started").Primary();
                        // After enabling succeeds, the hint replaces the offer.
                        enableButton.OnClickSpinWhile(async () =>
                        {
                            // The save is awaited before the children are swapped, so if it
                            // throws, the enable offer stays on screen.
                            await clipboardSettingSaver.UpdateAsync(c => c.Enabled = true);

                            stack.Children(
                                (UI.Image("./assets/img/icons/clipboard.svg")).MaxWidth(150.px()).Width(50.percent()),
                                UI.TextBlock(T.t("Copy something and it will appear here...")).Medium().SemiBold().PT(8)
                            );
                        });

                        stack.Children(
                            UI.HStack().PL(6).AlignItemsCenter().JustifyContent(ItemJustify.Center).PT(16).PB(16).Children(
                                UI.Image("./assets/img/icons/clipboard.svg").H(32).Contain(),
                                UI.TextBlock(T.t("Keep a history of your clipboard")).Wrap().Medium().SemiBold().PL(12)
                            ),
                            UI.VStack().MaxWidth(500.px()).PT(8).PB(32).Children(
                                UI.HStack().NoWrap().Children(
                                    UI.Icon(UIcons.Check, size: TextSize.Small, color: "var(--tss-success-background-color)"),
                                    UI.TextBlock(T.t("Never forget anything you copied")).SmallPlus().PL(8)
                                ),
                                UI.HStack().NoWrap().Children(
                                    UI.Icon(UIcons.Check, size: TextSize.Small, color: "var(--tss-success-background-color)"),
                                    UI.TextBlock(T.t("Quick access your copied content")).SmallPlus().PL(8)
                                ),
                                UI.HStack().NoWrap().Children(
                                    UI.Icon(UIcons.Check, size: TextSize.Small, color: "var(--tss-success-background-color)"),
                                    UI.TextBlock(T.t("Add common used items to your favorites")).SmallPlus().PL(8)
                                ),
                                UI.If(ElectronBridge.OS != OS.Linux, UI.HStack().NoWrap().Children(
                                    UI.Icon(UIcons.Check, size: TextSize.Small, color: "var(--tss-success-background-color)"),
                                    UI.TextBlock(T.t("Search on copied text and images")).SmallPlus().PL(8)
                                ), null)
                            ),
                            enableButton
                        );

                        return stack;
                    }).WS();
                }

                return null;
            }));

        sa.WithFacets();

        // Each ClipboardUpdate message re-runs the search so new entries appear without user
        // input. The flag is cleared after every message, so one IgnoreUpdateOnce call skips one
        // search.
        API.Websocket.Subscribe(sa, SocketMsgType.ClipboardUpdate, msg =>
        {
            if (!_ignoreUpdateOnce)
            {
                sa.TriggerSearch();
            }

            _ignoreUpdateOnce = false;
        });

        return sa;
    }

    /// <summary>
    /// Fills the clipboard sidebar entry with Images and Text buttons. Selection is refreshed by
    /// substring matching on the URL hash: "#/clipboard?filter=images" selects only the Images
    /// button, and the unfiltered "#/clipboard" selects neither.
    /// </summary>
    internal static void LoadSidebar(SidebarNav clipboardNav, RefreshTracker sidebarRefreshSelectionItems)
    {
        var imagesNav = new SidebarButton("CLIPBOARD_IMAGES", UIcons.Picture, T.t("Images"))
            .OnClick(() => Router.Navigate("#/clipboard?filter=images", false));

        var textNav = new SidebarButton("CLIPBOARD_TEXT", UIcons.Edit, T.t("Text"))
            .OnClick(() => Router.Navigate("#/clipboard?filter=text", false));

        sidebarRefreshSelectionItems.Add(() => imagesNav.IsSelected = (H5.Core.dom.window.location.hash.Contains("#/clipboard?filter=images")));
        sidebarRefreshSelectionItems.Add(() => textNav.IsSelected = (H5.Core.dom.window.location.hash.Contains("#/clipboard?filter=text")));

        // Clearing first keeps repeated loads from duplicating the two buttons.
        clipboardNav.Clear();
        clipboardNav.Add(imagesNav);
        clipboardNav.Add(textNav);
    }
}
