using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static TNT.T;
using H5;
using H5.Core;
using static H5.Core.dom;
using Mosaik.Components;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json.Linq;
using PlotlyH5;
using Tesserae;
using UnitSize = Tesserae.UnitSize;

namespace Mosaik
{
    public static partial class UI
    {
        /// <summary>
        /// Shows the given modal, but make it look like it is showing over the content area.
        /// If the modal is shown over a page that triggers a hub sidebar (like inboxes, calendar... whatever)
        /// the modal will be shown over that sidebar  If called from other pages, the modal will be shown over the
        /// standard content area.
        /// </summary>
        /// <param name="modal"></param>
        public static void ShowModalOverContentArea(this Modal modal)
        {
            // Page type is detected by looking for a substring in the hash route. Any route
            // containing these fragments matches.
            bool isCalendarSidebarVisible = window.location.hash.Contains("#/calendar");
            bool isSidebarWithFixedWidth = window.location.hash.Contains("#/inboxes") ||
                                           window.location.hash.Contains("#/home") ||
                                           window.location.hash.Contains("#/search");
            // The current sidebar's width becomes the left offset, so the modal does not cover the
            // sidebar.
            double currentSidebarWidth = App.Sidebar.Current.Render().getBoundingClientRect().As<DOMRect>().width;

            // `&&` binds tighter than `|`, so this reads as (desktop app and fixed-width sidebar)
            // or calendar page. The calendar page always takes this branch, even outside the
            // desktop app.
            if (App.IsDesktopApp && isSidebarWithFixedWidth | isCalendarSidebarVisible)
            {
                // hack: We're going to be replacing the content area with the modal, so make sure we don't leave the node preview open.
                NodePreview.CloseAll();

                // The 48px subtracted here equals the top offset passed to ShowAt below, so the
                // modal fits the viewport without overflowing.
                modal.StylingContainer.style.maxHeight = "calc(100vh - 48px)";

                modal.NoAnimation();
                // Above 1024px wide, the modal takes half the viewport anchored to the right. At
                // or below that width, it spans from the sidebar edge.
                if (window.innerWidth > 1024)
                {
                    modal
                        .MinWidth(300.px())
                        .Width(50.vw());

                    // hack: We don't want to claim away the inboxes or the home search boxes.
                    if (!isCalendarSidebarVisible)
                    {
                        // On the calendar page the modal stays blocking. On the other
                        // fixed-sidebar pages it stays non-blocking, so the sidebar stays usable.
                        modal.NonBlocking();
                    }

                    // Place it over the content area
                    modal.ShowAt(48.px(), UnitSize.Auto(), 0.px(), 0.px());
                }
                else
                {
                    modal.ShowAt(48.px(), currentSidebarWidth.px(), 0.px(), 16.px());
                }
            }
            else
            {
                if (FrontEnd.Desktop.ElectronBridge.IsRunningOnElectron())
                {
                    // Under Electron the top offset is 48px instead of 16px. The max height
                    // subtracts 54px so the modal still clears the window bottom.
                    modal.StylingContainer.style.maxHeight = "calc(100vh - 54px)";
                    modal.ShowAt(48.px(), currentSidebarWidth.px(), 16.px(), 16.px());
                }
                else
                {
                    // The max height of 100vh - 32px matches the 16px top and bottom offsets.
                    modal.StylingContainer.style.maxHeight = "calc(100vh - 32px)";
                    modal.ShowAt(16.px(), currentSidebarWidth.px(), 16.px(), 16.px());
                }
            }
        }

        public static Keys Keys(params Keys.Code[] codes)
        {
            return new Keys(codes);
        }

        /// <summary>
        /// Wraps the given IComponent with another component.
        /// </summary>
        /// <param name="children"></param>
        /// <returns></returns>
        public static IComponent Wrap(IComponent children)
        {
            return Tesserae.UI.Raw(Tesserae.UI.DIV(children.Render()));
        }

        /// <summary>
        /// Creates an <see cref="Tesserae.IComponent"/> that shows the <see cref="content"/> with a tooltip based on <see cref="tooltip"/>
        /// </summary>
        /// <param name="content"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        public static IComponent ContentWithTooltip(IComponent content, string tooltip)
        {
            return new ContentWithTooltip(content, tooltip);
        }

        /// <summary>
        /// Creates an <see cref="Tesserae.IComponent"/> that defers loading and then shows a compact version of the node with the given UID.
        /// Internally, this will run <see cref="Nodes.GetAsync(UID.UID128, bool)"/> to fetch the the node
        /// then use <see cref="NodeRenderer.GetFor(string)"/> to get the appropriate renderer
        /// Once the renderer is retrieved, it will call the <see cref="INodeRenderer.CompactView(Node)"/> method
        /// to get the final IComponent to return.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static IComponent LinkToNode(UID.UID128 uid)
        {
            return Tesserae.UI.Defer(async () =>
            {
                var node = await API.Nodes.GetAsync(uid);
                var renderer = NodeRenderer.GetFor(node.Type);
                var card = renderer.CompactView(node);

                // Only the title of the compact card's header is returned, not the whole card.
                // This throws if the node or its renderer lacks a header.
                return card.Header.Title;
            });
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> that represents a given piece of text (<see cref="text"/>)
        /// along with an optional icon ( <see cref="icon"/> ) in a single-line stack.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <param name="labelColor">Optional color for the <see cref="text"/></param>
        /// <param name="iconColor">Optional color for the <see cref="icon"/></param>
        /// <returns></returns>
        public static IComponent TextAndIcon(string text, string icon, string labelColor = null, string iconColor = null)
        {
            return Tesserae.UI.HStack().Children(Tesserae.UI.Icon(icon, iconColor).PR(8), Tesserae.UI.TextBlock(text).Foreground(labelColor ?? "")).NoWrap();
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> that represents a given piece of text (<see cref="text"/>)
        /// along with an optional icon ( <see cref="icon"/> ) in a single-line stack.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <param name="labelColor">Optional color for the <see cref="text"/></param>
        /// <param name="iconColor">Optional color for the <see cref="icon"/></param>
        /// <returns></returns>
        public static IComponent TextAndIcon(string text, UIcons icon, string labelColor = null, string iconColor = null)
        {
            return Tesserae.UI.HStack().Children(Tesserae.UI.Icon(icon, iconColor: iconColor).PR(8), Tesserae.UI.TextBlock(text).Foreground(labelColor ?? "")).NoWrap();
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> that represents a neighboring node.
        /// Shows a single item with the given target from the edge of given type, rendered with calls to <see cref="Mosaik.NodeRenderer.For(string)"/>
        /// and the <see cref="Mosaik.NodeStyle.CompactView(SearchHit)"/> function.
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="neighborType"></param>
        /// <param name="edgeType"></param>
        /// <param name="keepHeader">Should the header of the rendered node card be kept?</param>
        /// <returns></returns>
        public static IComponent Neighbor(UID.UID128 uid, string neighborType, string edgeType = null, bool keepHeader = true)
        {
            return Tesserae.UI.Defer(async () =>
            {
                // Only the first outgoing neighbor is shown; any others are ignored.
                var result = await API.Query.StartAt(uid).Out(neighborType, edgeType).Take(1).GetAsync();
                var target = result.Nodes.FirstOrDefault();
                if (target != null)
                {
                    var renderer = NodeRenderer.GetFor(target.Type);
                    var view = await renderer.ViewAsync(target);

                    view.Class("node-view");

                    if (view is NodeCard card)
                    {
                        // Header removal and body growth apply only when the renderer returns a
                        // NodeCard. Other views ignore keepHeader.
                        if (!keepHeader) card.RemoveHeader();
                        card.GrowBody();
                    }
                    return view.WS();
                }
                else
                {
                    // With no neighbor, an empty raw element is shown, so the layout stays stable.
                    return Tesserae.UI.Raw();
                }
            }).WS();
        }

        public static FolderPathsSelector FolderPathsSelector(
            Func<string, Task<FolderInfo[]>> getFolders,
            Func<FolderInfo, Button> extraFolderButton = null,
            FolderInfo[] selectedFolders = null,
            string fixedSourceName = null
        )
        {
            return new FolderPathsSelector(getFolders, extraFolderButton, selectedFolders, fixedSourceName);
        }

        public static FolderPathsSelector SimpleLocalFolderPathsSelector(
            Func<string, Task<FolderInfo[]>> getFolders,
            Tesserae.IObservable<bool> showSimpleView,
            Func<FolderInfo, Button> extraFolderButton = null,
            FolderInfo[] selectedFolders = null,
            string fixedSourceName = null
        )
        {
            return new FolderPathsSelector(getFolders, extraFolderButton, selectedFolders, fixedSourceName, showSimpleView);
        }


        /// <summary>
        /// Creates a hubStack with a page title, and a optional href
        /// </summary>
        /// <param name="title"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static SectionStack HubStack(string title, string href, string homeHref, IComponent[] extraItems = null, IComponent[] titleCommands = null)
        {
            return Tesserae.UI.SectionStack().Id("app-hub").Background("var(--tss-default-background-color)").S()
                .Title(HubTitle(title, href, homeHref, extraItems, titleCommands));
        }

        /// <summary>
        /// Creates a hubStack with a page title, and a optional href
        /// </summary>
        /// <param name="title"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static SectionStack HubStack(IComponent title, string homeHref, IComponent[] extraItems = null, IComponent[] titleCommands = null)
        {
            return Tesserae.UI.SectionStack().Id("app-hub").Background("var(--tss-default-background-color)").S()
                .Title(HubTitle(title, homeHref, extraItems, titleCommands));
        }

        /// <summary>
        /// Creates the hub title with a link to the given route (href).
        /// </summary>
        /// <param name="title"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static IComponent HubTitle(string title, string href)
        {
            var btn = Tesserae.UI.Button("")
                .ReplaceContent(
                    Tesserae.UI.TextBlock(title.ToUpper()).Secondary().NoWrap()
                )
                .NoMinSize().H(36).LessPadding().TextLeft();
            // With no href the title is inert: there is no click handler and hover styling is
            // removed.
            if (!string.IsNullOrEmpty(href))
            {
                btn.OnClick((s, e) => Router.Navigate(href, false));
            }
            else
            {
                btn.NoHover();
            }

            return btn;
        }

        public static IComponent HubTitle(Tesserae.IObservable<string> title, string href)
        {
            // title.Value must be non-null here, because ToUpper is called on it directly. Later
            // updates use ?. and tolerate null.
            var text = Tesserae.UI.TextBlock(title.Value.ToUpper()).Secondary().NoWrap();
            title.ObserveFutureChanges(t => text.Text = t?.ToUpper());

            var btn = Tesserae.UI.Button("")
                .ReplaceContent(
                    text
                )
                .NoMinSize().H(36).LessPadding().TextLeft();

            // Unlike the string overload, this always wires navigation, even when href is empty.
            return btn.OnClick((s, e) => Router.Navigate(href, false));
        }

        public static IComponent HubTitleText(string title)
        {
            return Tesserae.UI.TextBlock(title.ToUpper()).TextLeft().Secondary().NoWrap().Padding("0px 20px");
        }

        /// <summary>
        /// Creates the hub title with an <see cref="Action"/> to run when the title is clicked.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IComponent HubTitle(string title, Action action)
        {
            return Tesserae.UI.Button("")
                .ReplaceContent(
                    Tesserae.UI.TextBlock(title.ToUpper()).Secondary().NoWrap()
                )
                .NoMinSize().H(28).LessPadding().TextLeft()
                .OnClick(() => action());
        }

        /// <summary>
        /// Creates the complete hubTitle, with optional href, extraItems and titleCommands.
        /// extraItems are additional stack items, each added after a chevron separator.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static IComponent HubTitle(string title, string href, string homeHref, IComponent[] extraItems = null, IComponent[] titleCommands = null)
        {
            var comp = HubTitle(title, href);
            return HubTitle(comp, homeHref, extraItems, titleCommands);
        }

        private static IComponent HubTitle(IComponent hubTitle, string homeHref, IComponent[] extraItems = null, IComponent[] titleCommands = null)
        {
            var stack = Tesserae.UI.HStack().AlignItemsCenter().WS();
            // With extra items, the title and its breadcrumb share one shrinkable strip (W 10 plus
            // Grow 1 lets it shrink below its content). Without them, the title itself takes that
            // role, so the commands on the right are never pushed out.
            if (extraItems != null && extraItems.Length > 0)
            {
                var extraStack = Tesserae.UI.HStack().AlignItemsCenter().W(10).Grow(1).OverflowHidden();
                extraStack.Add(hubTitle.PR(8));
                foreach (var item in extraItems)
                {
                    extraStack.Add(ChevronRight());
                    extraStack.Add(item);
                }
                stack.Add(extraStack);
            }
            else
            {
                stack.Add(hubTitle.W(10).Grow(1));
            }
            if (titleCommands != null)
            {
                foreach (var command in titleCommands)
                {
                    stack.Add(command);
                }
            }

            return stack;
        }

        public static Icon ChevronRight()
        {
            return Tesserae.UI.Icon(UIcons.Angle_Right, UIconsWeight.Regular, TextSize.Small, "var(--tss-secondary-foreground-color)").Class("tss-textbreadcrumb-sep");
        }

        /// <summary>
        /// Exactly like the <see cref="ImageButton(string, string, IComponent, Action)"/> but returns a Link instead, which can be used
        /// for navigation. 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static Link ImageLink(string name, string description, IComponent icon, string href)
        {
            // The description is not shown as text here. It appears only as a tooltip.
            var content = ImageButton(name, null, icon, null);
            return Tesserae.UI.Link(href, Tesserae.UI.Button("").ReplaceContent(content).Tooltip(description).TextLeft(), true).P(8);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a button with an icon and a text, and an optional description below them.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IComponent ImageButton(string name, string description, IComponent icon, Action action)
        {
            bool hasDescription = !string.IsNullOrWhiteSpace(description);
            var stack = Tesserae.UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                Tesserae.UI.HStack().WS().AlignItemsCenter().Children(
                    icon,
                    Tesserae.UI.TextBlock(name).Medium().SemiBold().PL(16)
                ).PT(8).PB(8),
                Tesserae.UI.If(hasDescription, Tesserae.UI.TextBlock(description).Wrap().Secondary().PB(8).PL(42), null)
            );
            // Buttons with a description get a taller minimum height, 100px instead of 64px.
            return Tesserae.UI.Button("").MinHeight(hasDescription ? 100.px() : 64.px()).ReplaceContent(stack).TextLeft().OnClick(() =>
            {
                action?.Invoke();
            }).P(8);
        }

        /// <summary>
        /// Returns a <see cref="Tesserae.ContextMenu.Item"/> with a given text, <see cref="Tesserae.UIcons"/> icon and onClick function.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="onClick"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static ContextMenu.Item ContextMenuLink(string text, Action onClick, UIcons icon)
        {
            return Tesserae.UI.ContextMenuItem(
                Tesserae.UI.Button(text).WS().SetIcon(icon, "", TextSize.Medium, UIconsWeight.Regular).Foreground("var(--tss-primary-background-color)").TextLeft()
            ).WS().OnClick(() => onClick());
        }

        /// <summary>
        /// Returns a <see cref="Tesserae.ContextMenu.Item"/> with a given text, icon and onClick function.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="onClick"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static ContextMenu.Item ContextMenuLink(string text, Action onClick, string icon)
        {
            return Tesserae.UI.ContextMenuItem(
                Tesserae.UI.Button(text).WS().SetIcon(icon, "", false).Foreground("var(--tss-primary-background-color)").TextLeft()
            ).WS().OnClick(() => onClick());
        }






        /// <summary>
        /// Creates a multi select dropdown for an enumerated type, allows users to select multiple values by typing a word, 
        /// returns a <see cref="MultiSelectTypedDropdown"/> which has a public <see cref="MultiSelectTypedDropdown.Values"/> field that represents the user's selections.
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="initalSelections"></param>
        /// <returns></returns>
        public static MultiSelectTypedDropdown<string> EnumMultiDropdown<TEnum>(ReadOnlyArray<TEnum> initalSelections, Func<TEnum, bool> filter = null) where TEnum : struct
        {
            // This check is needed because C# constraints here only require a struct, so non-enum
            // structs pass at compile time and fail here instead.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException($"{typeof(TEnum)} must be an enumerated type");
            }
            var enumValues = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToArray();
            if (filter != null)
            {
                enumValues = enumValues.Where(v => filter(v)).ToArray();
            }
            // Option labels are the enum names with spaces inserted. Selections are converted the
            // same way, so the two must use the same transform to match.
            var enumsAsStingArray = enumValues.Select(n => Enum.GetName(typeof(TEnum), n).InsertSpaceBeforeUpperCase())
                .ToArray().AsReadOnlyArray();
            // ToString gives the name for defined values. An undefined value gives a number that
            // matches no option.
            var selected = initalSelections.Select(e => e.ToString().InsertSpaceBeforeUpperCase()).ToArray();
            return MultiSelectTypedDropdown.For(ObservableListOfGroupedItems.ForFlatListOfItems(enumsAsStingArray),
                enumName =>
                    DropdownItemFactory.Create(null, null, enumName), true, selected);
        }

        /// <summary>
        /// Creates a  dropdown for an enumerated type, generating a dropdown item for each option, adding spaces when an uppercase letter is encountered,
        /// calling the <see cref="onSelection"/> action for each selection event.
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="initalSelection"></param>
        /// <param name="onSelection"></param>
        /// <returns></returns>
        public static Dropdown EnumDropdown<TEnum>(TEnum initalSelection, Action<TEnum> onSelection) where TEnum : struct
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException($"{typeof(TEnum)} must be an enumerated type");
            }
            var enumNames = Enum.GetNames(typeof(TEnum));
            return Tesserae.UI.Dropdown().Items(
                Enum.GetValues(typeof(TEnum))
                    .Cast<TEnum>()
                    .Select((v, i) => Tesserae.UI.DropdownItem(enumNames[i].InsertSpaceBeforeUpperCase(), "").SelectedIf(v.Equals(initalSelection)).OnSelected((_) => onSelection(v))).ToArray()
            );
        }

        /// <summary>
        /// Creates an <see cref="Tesserae.IComponent"/> representing a NodeStyle attached to a specific emoji or <see cref="UIcons"/> icon
        /// and label.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <returns></returns>
        public static IComponent NodeTypeAndIcon(string nodeType)
        {
            try
            {
                // Any failure to resolve the style, such as an unknown type, falls back to plain
                // text of the type name.
                var type = NodeRenderer.GetStyle(nodeType);
                return Tesserae.UI.HStack().Children(
                        Tesserae.UI.Icon(Helpers.JS.FontAwesome.AppendStyle(type.Icon), type.Color).PR(8),
                        Tesserae.UI.TextBlock(type.DisplayName)
                    )
                    .NoWrap()
                    .Inline();
            }
            catch
            {
                return Tesserae.UI.TextBlock(nodeType ?? "");
            }
        }

        /// <summary>
        /// A clickable card with a footer UIcon and a top text, in that order.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static Card ClickableCard(string text, UIcons icon)
        {
            var content = Tesserae.UI.Stack(Tesserae.Stack.Orientation.Vertical).JustifyContent(ItemJustify.SpaceBetween).H(90.px()).W(180.px())
                .Children(
                    Tesserae.UI.TextBlock(text).Primary().Medium(),
                    Tesserae.UI.Icon(icon, UIconsWeight.Regular, TextSize.XXXLarge, "var(--tss-primary-background-color)")
                );

            return Tesserae.UI.Card(content).ML(16).MR(16);
        }

        public static Func<IComponent> PivotTitle(string text)
        {
            return () => Tesserae.UI.Button(text).NoBackground().Regular();
        }

        /// <summary>
        /// Creates a <see cref="Tesserae.Button"/> with a no background style, and the given icon on top of it.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static Func<IComponent> PivotTitle(string text, string icon)
        {
            return () => Tesserae.UI.Button(text).NoBackground().Regular().SetIcon(icon, "", false);
        }

        /// <summary>
        /// Creates a <see cref="Tesserae.Button"/> with a no background style, and the given icon on top of it.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static Func<IComponent> PivotTitle(string text, UIcons icon)
        {
            return () => Tesserae.UI.Button(text).NoBackground().Regular().SetIcon(icon);
        }

        /// <param name="hideHistory">Accepted for callers that ask for no search history; the area keeps none, so there is nothing to hide.</param>
        /// <param name="multiSelect">Results can be selected, several at once.</param>
        /// <param name="showNoResults">A search with no hits shows the no-results message; without it the list stays empty.</param>
        public static SearchArea SearchArea(bool triggerSearchOnFirstRender = true, bool autoHideTooltipsOnFocusOut = false, bool allowToggleQuickFilters = false, bool autoOpenIfCached = false, bool allowPreview = true, bool hideHistory = false,
            bool multiSelect = false, bool showNoResults = true)
        {
            var area = new SearchArea(triggerSearchOnFirstRender);
            if (multiSelect) area.Renderer(r => r.WithSelection());
            if (!showNoResults) area.Renderer(r => r.WithNoResultsMessage(sr => Tesserae.UI.Empty()));
            // Tooltips opened from the search box close once the focus leaves it.
            if (autoHideTooltipsOnFocusOut) area.SearchBox(sb => sb.Render().addEventListener("focusout", _ => Tippy.HideAll()));
            // The search box gets a button that hides and shows the quick filters (the facets).
            area.AllowToggleQuickFilters = allowToggleQuickFilters;
            // When the server keeps the query's results, all pages open one after the other
            // instead of page by page as the list is scrolled.
            if (autoOpenIfCached) area.Renderer(r => r.AutoOpenIfCached = true);
            // Without previews a hit opens its node's page instead of a preview card.
            if (!allowPreview) area.Renderer(r => r.WithCardCustomizer((node, card) => card.Header.OnClick = () => Router.Navigate(DefaultRoutes.Node(node.UID))));
            return area;
        }

        public static Button SearchBoxButton(UIcons icon)
        {
            return Tesserae.UI.Button("").SetIcon($"{icon} search-box-transparent-icon search-box-font-icon", "", false).W(36).H(36);
        }

        public static SimilarSearchArea SimilarSearchArea(string nodeType, bool triggerSearchOnFirstRender = true)
        {
            return new SimilarSearchArea(nodeType, triggerSearchOnFirstRender);
        }

        public static SearchAreaWithPreview SearchAreaWithPreview(SearchArea searchArea)
        {
            return new SearchAreaWithPreview(searchArea);
        }

        public static SearchAreaWithPreview SearchAreaWithPreview(SimilarSearchArea similarSearchArea)
        {
            return new SearchAreaWithPreview(similarSearchArea);
        }

        public static ActionableSearchArea ActionableSearchArea(SearchArea searchArea)
        {
            return new ActionableSearchArea(searchArea);
        }

        public static ActionableSearchArea ActionableSearchArea(SimilarSearchArea similarSearchArea)
        {
            return new ActionableSearchArea(similarSearchArea);
        }

        public static EmbeddedMap EmbeddedMap(string query, int zoomLevel = 12)
        {
            return new EmbeddedMap(query, zoomLevel);
        }

        public static FileView FileView(UID.UID128 uid, string initialSearchQuery = null,
            bool enableHotkeys = true, bool keepTitle = true)
        {
            return new FileView(uid, initialSearchQuery, enableHotkeys, keepTitle);
        }



        public static DocumentFromField DocumentFromField(Node node, string field,
            DocumentFromField.Mode initialMode = Components.DocumentFromField.Mode.Text, TextSize textSize = TextSize.Medium,
            bool showFullDocumentOnClick = true, Action<EntityClickEvent> onClick = null, Func<string, bool> isEntityHidden = null)
        {
            return new DocumentFromField(node, field, initialMode, textSize, showFullDocumentOnClick, onClick, isEntityHidden);
        }

        public static (IComponent selector, CombinedObservable<string, string> observable) NodeTypesAndFieldNamesSingleSelectDropdown(
            HashSet<(string NodeType, string FieldName)> filterAvailableOptionsTo = null, (string NodeType, string FieldName)? initialSelection = null, bool allowInternalNodeTypes = true, bool offerBlankOption = false)
        {
            var itemsList = DropdownValueRetrievers.GetNodeTypesAndFields(filterAvailableOptionsTo, allowInternalNodeTypes);
            var choices = itemsList.Select(v => (Header: v.OptionalHeader, NodeType: v.Values[0].Item1)).ToArray();
            var obsNodeType = new SettableObservable<string>();
            var obsFieldName = new SettableObservable<string>();
            // isInitial makes the first evaluation of the deferred field selector keep the preset
            // field. Every later node-type change clears the field selection.
            bool isInitial = false;
            if (initialSelection != null)
            {
                obsNodeType.Value = initialSelection.Value.NodeType;
                obsFieldName.Value = initialSelection.Value.FieldName;
                isInitial = true;
            }
            var nodeTypeSelector = Tesserae.UI.Dropdown().Items(
                choices.OrderBy(v => v.Header).Select(v =>
                    Tesserae.UI.DropdownItem(v.Header, "").Tooltip(v.NodeType)
                        .OnSelected(_ => obsNodeType.Value = v.NodeType)
                ).ToArray()
            );

            return (Tesserae.UI.VStack().WS().Children(
                nodeTypeSelector.WS(), Tesserae.UI.Defer(obsNodeType, async (nt) =>
                {
                    if (!isInitial)
                    {
                        obsFieldName.Value = null;
                    }

                    isInitial = false;
                    if (string.IsNullOrEmpty(nt))
                    {
                        return Tesserae.UI.Empty();
                    }
                    // Single() throws unless exactly one group has this node type as its first
                    // value's type.
                    var fieldNames = itemsList.Where(v => v.Values[0].Item1 == nt).Single().Values;
                    var fieldSelector = Tesserae.UI.Dropdown().Items(
                        fieldNames.Select(v =>
                            Tesserae.UI.DropdownItem(v.Item2.InsertSpaceBeforeUpperCase(), "").Tooltip(v.Item2)
                                .SelectedIf(obsFieldName.Value == v.Item2)
                                .OnSelected(_ => obsFieldName.Value = v.Item2)
                        ).ToArray()
                    );
                    return fieldSelector.WS().As<IComponent>();
                }).WS()), new CombinedObservable<string, string>(obsNodeType, obsFieldName));
        }

        public static MultiSelectTypedDropdown<string> NodeFieldsMultiSelectDropdown(
            SchemaDefinition schema,
            HashSet<string> filterAvailableOptionsTo = null,
            ReadOnlyArray<string> initialSelections = null)
        {
            var options = schema.Fields.Select(f => f.Name);
            // The filter only narrows the schema fields; it adds no names that are not in the
            // schema.
            if (filterAvailableOptionsTo != null) options = options.Where(filterAvailableOptionsTo.Contains);

            return MultiSelectTypedDropdown.For(
                ObservableListOfGroupedItems.ForFlatListOfItems(options.ToArray().AsReadOnlyArray()),
                DropdownValueRenderers.Field, true, initialSelections);
        }

        public static SingleSelectTypedDropdown<string> NodeTypesSingleSelectDropdown(
            IEnumerable<string> filterAvailableOptionsTo = null, string initialSelection = null, bool allowInternalNodeTypes = true, bool offerBlankOption = false)
            => NodeOrEdgeTypesSingleSelectDropdown(true, allowInternalNodeTypes, filterAvailableOptionsTo, initialSelection, offerBlankOption);

        public static MultiSelectTypedDropdown<string> NodeTypesMultiSelectDropdown(
            IEnumerable<string> filterAvailableOptionsTo = null, ReadOnlyArray<string> initialSelections = null, bool allowInternalNodeTypes = true)
            => NodeOrEdgeTypesMultiSelectDropdown(true, allowInternalNodeTypes, filterAvailableOptionsTo, initialSelections);

        public static MultiSelectTypedDropdown<string> EdgeTypesMultiSelectDropdown(
            IEnumerable<string> filterAvailableOptionsTo = null, ReadOnlyArray<string> initialSelections = null)
            => NodeOrEdgeTypesMultiSelectDropdown(false, false, filterAvailableOptionsTo, initialSelections);

        public static SingleSelectTypedDropdown<string> EdgeTypesSingleSelectDropdown(
            IEnumerable<string> filterAvailableOptionsTo = null, string initialSelection = null, bool offerBlankOption = false, bool allowCreateNew = false)
            => NodeOrEdgeTypesSingleSelectDropdown(false, false, filterAvailableOptionsTo, initialSelection, offerBlankOption, allowCreateNew);

        private static MultiSelectTypedDropdown<string> NodeOrEdgeTypesMultiSelectDropdown(bool isNode, bool allowInternalNodeTypes, 
            IEnumerable<string> filterAvailableOptionsTo = null, ReadOnlyArray<string> initialSelections = null)
        {
            var typesHash = filterAvailableOptionsTo != null ? filterAvailableOptionsTo.ToHashSet() : null;
            NodeOrEdgeTypeRetriever optionsRetriever = GetOptionsRetrieverForNodeOrEdgeTypes(isNode, allowInternalNodeTypes);
            var types = ObservableListOfGroupedItems.ForFlatListOfItems(optionsRetriever(typesHash));
            return MultiSelectTypedDropdown.For(types, GetItemRendererForNodeOrEdgeType(isNode), true, initialSelections);
        }

        private static SingleSelectTypedDropdown<string> NodeOrEdgeTypesSingleSelectDropdown(bool isNode, bool allowInternalNodeTypes,
            IEnumerable<string> filterAvailableOptionsTo = null, string initialSelection = null, bool offerBlankOption = false, bool allowCreateNew = false)
        {
            var typesHash = filterAvailableOptionsTo != null ? filterAvailableOptionsTo.ToHashSet() : null;
            NodeOrEdgeTypeRetriever optionsRetriever = GetOptionsRetrieverForNodeOrEdgeTypes(isNode, allowInternalNodeTypes);
            var types = ObservableListOfGroupedItems.ForFlatListOfItems(optionsRetriever(typesHash));
            return SingleSelectTypedDropdown.For(types, GetItemRendererForNodeOrEdgeType(isNode), true, initialSelection, offerBlankOption: offerBlankOption);
        }

        private static Func<string, Dropdown.Item> GetItemRendererForNodeOrEdgeType(bool isNode) 
            => isNode ? DropdownValueRenderers.NodeType : DropdownValueRenderers.EdgeType;

        private delegate ReadOnlyArray<string> NodeOrEdgeTypeRetriever(HashSet<string> filterAvailableOptionsTo);

        private static NodeOrEdgeTypeRetriever GetOptionsRetrieverForNodeOrEdgeTypes(bool isNode, bool allowInternalNodeTypes)
        {
            if (isNode)
                return (filterAvailableOptionsTo) => DropdownValueRetrievers.GetNodeTypes(filterAvailableOptionsTo, allowInternalNodeTypes);
            else
                return (filterAvailableOptionsTo) => DropdownValueRetrievers.GetEdgeTypes(filterAvailableOptionsTo);
        }

        public static SingleSelectTypedDropdown<Language> LanguagesSingleSelectDropdown(
            HashSet<Language> filterAvailableOptionsTo = null, Language? initialSelection = null, bool offerBlankOption = false)
        {
            var languages = ObservableListOfGroupedItems.ForFlatListOfItems(DropdownValueRetrievers.GetSupportedLanguages(filterAvailableOptionsTo));
            // A nullable value is converted to an Optional, so "no selection" differs from the
            // default enum value.
            return SingleSelectTypedDropdown.For(languages, DropdownValueRenderers.Language, true, initialSelection.OptionalFromValueType(), offerBlankOption);
        }

        public static MultiSelectTypedDropdown<Language> LanguagesMultiSelectDropdown(HashSet<Language> filterAvailableOptionsTo = null, ReadOnlyArray<Language> initialSelections = null)
        {
            var languages = ObservableListOfGroupedItems.ForFlatListOfItems(DropdownValueRetrievers.GetSupportedLanguages(filterAvailableOptionsTo));
            return MultiSelectTypedDropdown.For(languages, DropdownValueRenderers.Language, true, initialSelections);
        }

        public static SingleSelectTypedDropdown<IReadOnlyEntityInfo> EntitiesSingleSelectDropdown(
            HashSet<IReadOnlyEntityInfo> filterAvailableOptionsTo = null, IReadOnlyEntityInfo initialSelection = null, bool offerBlankOption = false)
        {
            var entities = ObservableListOfGroupedItems.ForFlatListOfItems(DropdownValueRetrievers.GetEntities(filterAvailableOptionsTo));
            // A null initial selection becomes an empty Optional, not a selected null.
            return SingleSelectTypedDropdown.For(entities, DropdownValueRenderers.Entity, true, new Optional<IReadOnlyEntityInfo>(initialSelection, initialSelection != null), offerBlankOption);
        }

        public static SingleSelectTypedDropdown<IReadOnlyEntityInfo> EntitiesSingleSelectDropdown(Func<IReadOnlyEntityInfo, bool> filterAvailableOptions = null, IReadOnlyEntityInfo initialSelection = null, bool offerBlankOption = false)
        {
            var entities = ObservableListOfGroupedItems.ForFlatListOfItems(DropdownValueRetrievers.GetEntities(filterAvailableOptions));
            return SingleSelectTypedDropdown.For(entities, DropdownValueRenderers.Entity, true, new Optional<IReadOnlyEntityInfo>(initialSelection, initialSelection != null), offerBlankOption);
        }

        public static MultiSelectTypedDropdown<IReadOnlyEntityInfo> EntitiesMultiSelectDropdown(
            HashSet<IReadOnlyEntityInfo> filterAvailableOptionsTo = null, IReadOnlyEntityInfo[] initialSelections = null)
        {
            var entities = ObservableListOfGroupedItems.ForFlatListOfItems(DropdownValueRetrievers.GetEntities(filterAvailableOptionsTo));
            return MultiSelectTypedDropdown.For(entities, DropdownValueRenderers.Entity, true, initialSelections);
        }

        public static SingleSelectTypedDropdown<IReadOnlyPipelineInfo> PipelinesSingleSelectDropdown(
            HashSet<IReadOnlyPipelineInfo> filterAvailableOptionsTo = null, IReadOnlyPipelineInfo initialSelection = null, bool offerBlankOption = false)
        {
            var entities = ObservableListOfGroupedItems.ForFlatListOfItems(DropdownValueRetrievers.GetPipelines(filterAvailableOptionsTo));
            return SingleSelectTypedDropdown.For(entities, DropdownValueRenderers.Pipeline, true, new Optional<IReadOnlyPipelineInfo>(initialSelection, initialSelection != null), offerBlankOption);
        }

        public static SingleSelectTypedDropdown<IndexInfo> IndexesOfTypeDropdown(
            string restrictToNodeType = null, IndexTypes? restrictToIndexType = null, IndexInfo initialSelection = null, bool offerBlankOption = false)
        {
            var indexes = ObservableListOfGroupedItems.ForGroupsOfItems(DropdownValueRetrievers.GetIndexesOfType(restrictToNodeType, restrictToIndexType));
            return SingleSelectTypedDropdown.For(indexes, DropdownValueRenderers.IndexOfType, true, initialSelection, offerBlankOption);
        }




        /// <summary>
        /// Returns an <see cref="Tesserae.IComponent"/> that represents a <see cref="NodeSelector"/>.
        /// </summary>
        /// <param name="observableUIDs"></param>
        /// <param name="nodeType"></param>
        /// <param name="hideFromResults"></param>
        /// <returns></returns>
        public static NodeSelector NodeSelector(
            ObservableList<UID.UID128> observableUIDs,
            string nodeType,
            ReadOnlyArray<UID.UID128> hideFromResults = null
        )
        {
            return new NodeSelector(observableUIDs, onlyNodeTypes: new[] { nodeType }, hideFromResults: hideFromResults);
        }

        /// <summary>
        /// Returns an <see cref="Tesserae.IComponent"/> that represents a <see cref="NodeSelector"/>.
        /// </summary>
        /// <param name="observableUIDs"></param>
        /// <param name="onlyNodeTypes">(Optional) restrict selection to nodes of the given types.</param>
        /// <param name="alreadySelectedNodeTypes">(Optional) already selected nodes (their node types)</param>
        /// <param name="hideFromResults"></param>
        /// <returns></returns>
        public static NodeSelector NodeSelector(ObservableList<UID.UID128> observableUIDs,
            ReadOnlyArray<string> onlyNodeTypes = null,
            ReadOnlyArray<string> alreadySelectedNodeTypes = null,
            ReadOnlyArray<UID.UID128> hideFromResults = null
        )
        {
            return new NodeSelector(
                observableUIDs,
                onlyNodeTypes,
                alreadySelectedNodeTypes,
                hideFromResults
            );
        }

        /// <summary>
        /// Returns an <see cref="Tesserae.IComponent"/> that represents the given <see cref="UID.UID128"/>s as labels 
        /// of their compact renderers.
        /// </summary>
        /// <param name="uids"></param>
        /// <returns></returns>
        public static AsLabels AsLabels(Func<Task<ReadOnlyArray<UID.UID128>>> uids,
            Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.Medium, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null,
            UnitSize maxWidth = null, IComponent loadMessage = null, string labelName = "", bool wrap = false, int maxItemsToShow = 5)
        {
            return new AsLabels(uids, onNone: onNone, onAny: onAny, showIfNone: showIfNone, textSize: textSize, renderer: renderer,
                maxWidth: maxWidth, loadMessage: loadMessage, labelName: labelName, wrap: wrap, maxItemsToShow: maxItemsToShow);
        }

        /// <summary>
        /// Returns an <see cref="Tesserae.IComponent"/> that represents the given <see cref="UID.UID128"/>s as a keyValue
        /// (label: renderer) stack using <see cref="NodeRenderer.For(string)"/>
        /// </summary>
        /// <param name="uids"></param>
        /// <returns></returns>
        public static AsLabels AsLabels(UID.UID128[] uids,
            Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.Medium, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null,
            UnitSize maxWidth = null, IComponent loadMessage = null, string labelName = "", bool vertical = false, bool wrap = false, int maxItemsToShow = 5)
        {
            return new AsLabels(uids, onNone: onNone, onAny: onAny, showIfNone: showIfNone, textSize: textSize, renderer: renderer,
                maxWidth: maxWidth, loadMessage: loadMessage, labelName: labelName, vertical: vertical, wrap: wrap, maxItemsToShow: maxItemsToShow);
        }

        public static NeighborsLinks NeighborsLinks(Func<Task<ReadOnlyArray<UID.UID128>>> uids,
            Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.Medium, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null,
            UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
        {
            return new NeighborsLinks(uids, onNone: onNone, onAny: onAny, showIfNone: showIfNone, textSize: textSize, renderer: renderer,
                maxWidth: maxWidth, loadMessage: loadMessage, wrap: wrap, maxItemsToShow: maxItemsToShow);
        }

        public static NeighborsLinks NeighborsLinks(Func<Task<UIDResults>> query,
            Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.Medium, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null,
            UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
        {
            return new NeighborsLinks(query, onNone: onNone, onAny: onAny,
                showIfNone: showIfNone, textSize: textSize, renderer: renderer,
                maxWidth: maxWidth, loadMessage: loadMessage, wrap: wrap, maxItemsToShow: maxItemsToShow);
        }

        public static NeighborsLinks NeighborsLinks(UID.UID128 uid, string nodeType, string edgeType = null,
            Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.Medium, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null,
            UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
        {
            return new NeighborsLinks(uid, nodeType, edgeType,
                onNone: onNone, onAny: onAny, showIfNone: showIfNone, textSize: textSize, renderer: renderer,
                maxWidth: maxWidth, loadMessage: loadMessage, wrap: wrap, maxItemsToShow: maxItemsToShow);
        }

        public static NeighborsLinks NeighborsLinks(UID.UID128 uid, string[] nodeTypes, string edgeType = null,
            Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.Medium, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null,
            UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
        {
            return new NeighborsLinks(uid, nodeTypes, edgeType,
                onNone: onNone, onAny: onAny, showIfNone: showIfNone, textSize: textSize, renderer: renderer,
                maxWidth: maxWidth, loadMessage: loadMessage, wrap: wrap, maxItemsToShow: maxItemsToShow);
        }

        public static Neighbors Neighbors(Func<Task<UIDResults>> query, string[] targetNodeTypes = null,
            bool showSearchBox = false,
            FacetDisplayOptions facetDisplay = FacetDisplayOptions.Nothing,
            Func<IComponent> noResultsMessage = null,
            Action<SearchRenderer> renderer = null, Action<FrontEnd.Desktop.SearchBoxComponent> searchBox = null,
            SortModeEnum defaultSortMode = SortModeEnum.MostRecentFirst)
        {
            return new Neighbors(query, targetNodeTypes, showSearchBox,
                facetDisplay, noResultsMessage, renderer, searchBox, defaultSortMode);
        }

        public static Neighbors NeighborsAllAlphabeticallySorted(Func<Task<UIDResults>> query, string[] targetNodeTypes = null,
            bool showSearchBox = false,
            FacetDisplayOptions facetDisplay = FacetDisplayOptions.Nothing,
            Func<IComponent> noResultsMessage = null,
            Action<SearchRenderer> renderer = null, Action<FrontEnd.Desktop.SearchBoxComponent> searchBox = null)
        {
            return new Neighbors(query, targetNodeTypes, showSearchBox,
                facetDisplay, noResultsMessage,
                searchRenderer =>
                {
                    // The caller's customisation runs first. The sorting and rendering set after
                    // it override any conflicting settings.
                    renderer?.Invoke(searchRenderer);
                    searchRenderer
                        .WithoutRanking()
                        .WithCustomSorter(AlphabeticalSearchHitOrdering.Instance)
                        .WithResultsPerPage(5000)
                        .WithRenderer((searchHit, renderedItems, highlighter) =>
                        {
                            var renderOneSearchHit =
                                SearchRenderer.RenderOneSearchHit(searchRenderer, searchHit, renderedItems, null, null, -1, null);
                            return SearchRenderer.HighlightComponent(renderOneSearchHit, highlighter);
                        });
                }, searchBox);
        }

        /// <summary>
        /// <see cref="Header"/>
        /// </summary>
        /// <param name="header"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static CardContent CardContent(Header header, IComponent body)
        {
            return new CardContent(header, body);
        }

        public static Header Header(INodeStyle renderer, Node node, IComponent customTitle = null,
            string href = null, bool showTimestamp = false, Action onClick = null)
        {
            return new Header(renderer, node, customTitle, href, showTimestamp, onClick);
        }

        /// <summary>A div holding the component's element.</summary>
        public static HTMLDivElement DIV(IComponent child) => DIV(child.Render());

        /// <summary>The node header, with the names some callers give: style for renderer, title for customTitle, links for href
        /// and onActionClick for onClick (what a click on the header does instead of opening the node).</summary>
        public static Header Header(INodeStyle style, Node node, IComponent title) => Header(renderer: style, node: node, customTitle: title);
        public static Header Header(INodeStyle style, Node node, string links) => Header(renderer: style, node: node, href: links);
        public static Header Header(INodeStyle style, Node node, Action onActionClick) => Header(renderer: style, node: node, onClick: onActionClick);
        public static Header Header(INodeStyle style, Node node, IComponent title, Action onActionClick) => Header(renderer: style, node: node, customTitle: title, onClick: onActionClick);
        /// <summary>As above, with getActionICan for onClick: the action the user can take on the node, if any.</summary>
        public static Header Header(INodeStyle style, Node node, Action getActionICan, IComponent title = null) => Header(renderer: style, node: node, customTitle: title, onClick: getActionICan);

        public static Header Header(IComponent title)
        {
            return new Header(title);
        }





        /// <summary>
        /// <see cref="Plotly"/>
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        public static PlotComponent Plotly(params Box<PlotlyH5.Types.IPlotProperty>[] props)
        {
            return new PlotComponent(new Plot(props));
        }

        public static IconPicker IconPicker(Emoji? emoji, Action<Emoji> onChange)
        {
            return new IconPicker(emoji, onChange);
        }





        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a link with an icon on the top and a text and description below it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static Link Shortcut(string name, string description, UIcons icon, string href)
        {
            var stack = Tesserae.UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                SquareIcon(icon),
                Tesserae.UI.TextBlock(name).Medium().SemiBold().PT(8).PB(4),
                Tesserae.UI.TextBlock(description).Tiny().PB(8)
            );
            return Tesserae.UI.Link(href, Tesserae.UI.Button("").ReplaceContent(stack).TextLeft(), true).P(8);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a link with an icon on the top and a text and description below it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="href"></param>
        /// <returns></returns>
        public static Link Shortcut(string name, string description, string icon, string href)
        {
            var stack = Tesserae.UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                SquareIcon(icon),
                Tesserae.UI.TextBlock(name).Medium().SemiBold().PT(8).PB(4),
                Tesserae.UI.TextBlock(description).Tiny()
            ).PB(8);
            return Tesserae.UI.Link(href, Tesserae.UI.Button("").ReplaceContent(stack).TextLeft(), true).P(8);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a button with an icon on the top and a text (<see cref="name"/> and description (<see cref="description"/>) below it.
        /// The <see cref="action"/> is invoked when the button is clicked.
        /// </summary>
        public static IComponent Shortcut(string name, string description, UIcons icon, Action action)
        {
            var stack = Tesserae.UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                SquareIcon(icon),
                Tesserae.UI.TextBlock(name).Medium().SemiBold().PT(8).PB(4),
                Tesserae.UI.TextBlock(description).Tiny()
            ).PB(8);
            return Tesserae.UI.Button("").ReplaceContent(stack).TextLeft().OnClick(() => action.Invoke()).P(8);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a button with an icon on the top and a text and description below it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IComponent Shortcut(string name, string description, string icon, Action action)
        {
            return Shortcut(name, description, SquareIcon(icon), action);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a button with an icon on the top and a text and description below it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IComponent Shortcut(string name, string description, IComponent icon, Action action)
        {
            var stack = Tesserae.UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                icon,
                Tesserae.UI.TextBlock(name).Medium().SemiBold().PT(8).PB(4),
                Tesserae.UI.TextBlock(description).Tiny().PB(8)
            );
            return Tesserae.UI.Button("").ReplaceContent(stack).TextLeft().OnClick(() => action.Invoke()).P(8);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a button with an icon on the top and a text and description below it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IComponent LargeShortcut(string name, string description, IComponent icon, Action action)
        {
            var stack = Tesserae.UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                icon,
                Tesserae.UI.TextBlock(name).Medium().SemiBold().PT(8).PB(4),
                Tesserae.UI.TextBlock(description).PB(8)
            );
            return Tesserae.UI.Button("").W(250.px()).MinHeight(150.px()).ReplaceContent(stack).TextLeft().OnClick(() => action.Invoke()).P(8);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a square rounded <see cref="UIcons"/> icon.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static IComponent SquareIcon(UIcons icon)
        {
            var div = Tesserae.UI.DIV(Tesserae.UI.Icon(icon, UIconsWeight.Solid, TextSize.XXLarge, "var(--tss-primary-foreground-color)").Render());
            div.style.background = "var(--tss-primary-background-color)";
            div.style.borderRadius = "4px";
            div.style.height = "32px";
            div.style.width = "32px";
            div.style.display = "flex";
            div.style.alignItems = "center";
            div.style.justifyContent = "center";
            return Tesserae.UI.Raw(div);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a square rounded icon.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static IComponent SquareIcon(string icon)
        {
            // Bare names are expanded to a solid Font Awesome class. Example: "star" becomes "fas
            // fa-star".
            if (!icon.Contains("fa-"))
            {
                icon = "fas fa-" + icon;
            }
            var div = Tesserae.UI.DIV(Tesserae.UI.Icon(icon, "var(--tss-primary-foreground-color)").Render());
            div.style.background = "var(--tss-primary-background-color)";
            div.style.borderRadius = "4px";
            div.style.height = "32px";
            div.style.width = "32px";
            div.style.display = "flex";
            div.style.alignItems = "center";
            div.style.justifyContent = "center";
            return Tesserae.UI.Raw(div);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a square rounded image.
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <returns></returns>
        public static IComponent SquareImage(string imageUrl)
        {
            return SquareImage(imageUrl, 32.px(), 32.px(), true);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> representing a square <see cref="Image"/> with the given dimensions.
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static IComponent SquareImage(string imageUrl, UnitSize height, UnitSize width, bool center)
        {
            var div = Tesserae.UI.DIV(Tesserae.UI.Image(imageUrl).Contain().S().Render());
            div.style.height = height.ToString();
            div.style.width = width.ToString();
            if (center) {
                div.style.display = "flex";
                div.style.alignItems = "center";
                div.style.justifyContent = "center";
            }
            return Tesserae.UI.Raw(div);
        }

        public static IComponent CircleButton(string imageUrl, Action onClick)
        {
            var circleImage = Tesserae.UI.Image(imageUrl)
                .OnClick((_, __) => onClick(), true)
                .Class("app-data-source-circle");
            return circleImage;
        }

        /// <summary>
        /// A <see cref="Tesserae.BackgroundArea"/> holding a <see cref="Tesserae.Card"/> with the given content.
        /// 
        /// Usage example: Landing, login and register pages. 
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BackgroundArea CenteredCardWithBackground(IComponent content)
        {
            var card = Tesserae.UI.Card(content).P(32).NoAnimation();
            // The max height leaves 32px of room, so the card never touches the background edges.
            card.Render().style.maxHeight = "calc(100% - 32px)";
            return Tesserae.UI.BackgroundArea(card).S<BackgroundArea>();
        }

        /// <summary>
        /// A <see cref="Tesserae.BackgroundArea"/> with the <see cref="Tesserae.IComponent"/> content as it's children. 
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BackgroundArea CenteredWithBackground(IComponent content)
        {
            return Tesserae.UI.BackgroundArea(Tesserae.UI.Stack(Tesserae.Stack.Orientation.Vertical).Children(content).P(32)).S<BackgroundArea>();
        }



        /// <summary>
        /// A <see cref="Tesserae.BackgroundArea"/> holding a <see cref="Tesserae.Card"/> without inner padding, with the given outer padding.
        /// 
        /// Usage example: Landing, login and register pages. 
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static BackgroundArea ZeroPaddingCenteredCardWithBackground(IComponent content, int outerPadding = 32)
        {
            return Tesserae.UI.BackgroundArea(Tesserae.UI.Card(content).NoPadding().NoAnimation().Padding(outerPadding.px())).S<BackgroundArea>();
        }
     
        public static BackgroundArea BrandedAreaBackground(params IComponent[] children)
        {
            var area = Tesserae.UI.Stack().S()
                .MinWidth(550.px())
                .MinHeight(245.px())
                .AlignItemsCenter()
                .Children(
                    App.CreateBrand(64, 64, 30, false, 8, null, null, null, b => b.NoHover()).PT(16).PB(32)
                ).Children(children);
            
            return CenteredWithBackground(area);
        }

        public static IComponent Badge(int number)
        {
            // The number is formatted with thousand separators and no decimals. Example: 12345
            // becomes "12,345" in an English culture.
            return Badge(number.ToString("n0"));
        }

        public static IComponent Badge(string text)
        {
            var lbl = Tesserae.UI.TextBlock(text);
            var el = lbl.Render();
            el.style.borderRadius = "10px";
            el.style.backgroundColor = "var(--tss-disabled-background-color)";
            el.style.color = "var(--tss-default-foreground-color)";
            el.style.border = "1px solid var(--tss-default-border-color)";
            el.style.minWidth = "50px";
            el.style.textAlign = "center";
            return lbl;
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> that contains an <see cref="HTMLIFrameElement"/> with the given html content,
        /// properly sandboxing the content (preventing scripts from even loading).
        /// onClick handlers are by default enabled, zero border, 100% width, and the height is set to the size of the content 
        /// document once the frame is loaded.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static IComponent IFrameFromHTML(string html, string styleSheet = null, bool allowScripts = false, bool allowPopups = false, bool monitorClicks = false,
            H5.Core.es5.RegExp highlighter = null, Action<MouseEvent> onClick = null, Action<PointerEvent> onContextClick = null,
            bool setupLinksToTargetBlank = false, bool scrollable = false, bool enableScrollCapture = true, Action<MouseEvent> onMouseEnter = null, Action<PointerEvent> onTab = null)
        {
            int lastHeight = 0;
            var div = Tesserae.UI.Div(Tesserae.UI._("w-100"), Tesserae.UI.Span(Tesserae.UI._(text: t("Loading..."))));
            var iframe = Tesserae.UI.IFrame(Tesserae.UI._("border-0 w-100"));
            // allow-same-origin is always granted. It is what lets the parent write into
            // contentDocument and measure it further down.
            var sandbox = "allow-same-origin ";
            if (allowScripts)
            {
                sandbox += "allow-scripts ";
            }
            if (allowPopups)
            {
                sandbox += "allow-popups ";
            }
            if (setupLinksToTargetBlank)
            {
                // The new tab a link opens is a page of its own, not a sandboxed copy.
                sandbox += "allow-popups allow-popups-to-escape-sandbox ";
            }
            iframe.setAttribute("sandbox", sandbox);
            // The frame starts at 10px and only ever grows: adjustNewIframeHeight raises the
            // height when scrollHeight exceeds the last value and never shrinks it.
            iframe.style.height = "10px";
            iframe.setAttribute("scrolling", "no");
            if (scrollable) iframe.setAttribute("scrolling", "yes");
            void adjustNewIframeHeight()
            {
                // contentDocument or its body can be null before the document has been written, so
                // the check guards against that.
                if (iframe.contentDocument?.body != null && iframe.contentDocument.body.scrollHeight > lastHeight)
                {
                    lastHeight = iframe.contentDocument.body.scrollHeight;
                    iframe.style.height = lastHeight + "px";
                }
            }
            iframe.onload = (_) =>
            {
                CommandManager.HookOnIframe(iframe);
                // The HTML is written in the onload of the initial blank document. Writing into it
                // before that load could be replaced by the frame's own navigation.
                iframe.contentWindow.document.write(html);
                var style = window.getComputedStyle(document.body);
                iframe.contentDocument.body.style.color = style.getPropertyValue("--tss-default-foreground-color");
                if (!string.IsNullOrWhiteSpace(styleSheet))
                {
                    var link = document.createElement("link").As<HTMLLinkElement>();
                    link.href = styleSheet;
                    link.rel = "stylesheet";
                    link.type = "text/css";
                    iframe.contentDocument.head.appendChild(link);
                }
                if (setupLinksToTargetBlank)
                {
                    // Every link of the content opens in a new tab.
                    foreach (var a in iframe.contentDocument.querySelectorAll("a[href]"))
                    {
                        a.setAttribute("target", "_blank");
                        a.setAttribute("rel", "noopener noreferrer");
                    }
                }
                if (!enableScrollCapture)
                {
                    // The wheel over the frame scrolls what holds the frame, as if the frame were not there.
                    iframe.contentWindow.onwheel += (WheelEvent we) =>
                    {
                        Script.Write("var p = {0}.parentElement; while (p && !(p.scrollHeight > p.clientHeight && /(auto|scroll)/.test(getComputedStyle(p).overflowY))) p = p.parentElement; (p || document.scrollingElement).scrollBy({1}, {2});", iframe, we.deltaX, we.deltaY);
                        we.preventDefault();
                    };
                }
                // The mouse's Enter and Tab: a click in the content (not on one of its links) acts as
                // Enter on what holds the frame, the context menu as Tab.
                if (onMouseEnter != null)
                {
                    iframe.contentWindow.onclick += (MouseEvent clickEvent) =>
                    {
                        if (setupLinksToTargetBlank && Script.Write<bool>("!!({0}.target && {0}.target.closest && {0}.target.closest('a[href]'))", clickEvent)) return;
                        onMouseEnter(clickEvent);
                    };
                }
                if (onTab != null)
                {
                    iframe.contentWindow.oncontextmenu += (PointerEvent contextEvent) => onTab(contextEvent);
                }
                iframe.contentWindow.onload = (_) => adjustNewIframeHeight();
                iframe.contentWindow.onfocus = (_) => adjustNewIframeHeight();
                // A resize is scheduled 1 second later to catch layout that settles after images
                // or styles load. This handle is what gets re-armed below.
                double timeout = window.setTimeout((__) => adjustNewIframeHeight(), 1000.0);

                if (monitorClicks)
                {
                    // Every mouse-down or key press cancels the pending resize and schedules a new
                    // one after 250 ms. This way content expanded by interaction is measured once
                    // it stops changing.
                    iframe.contentWindow.onmousedown += (_) =>
                    {
                        window.clearTimeout(timeout);
                        timeout = window.setTimeout((__) => adjustNewIframeHeight(), 250.0);
                    };
                    iframe.contentWindow.onkeydown += (_) =>
                    {
                        window.clearTimeout(timeout);
                        timeout = window.setTimeout((__) => adjustNewIframeHeight(), 250.0);
                    };
                    // The click and context-menu handlers are attached only when monitorClicks is
                    // true. Otherwise onClick and onContextClick are ignored.
                    if (onClick != null)
                    {
                        iframe.contentWindow.onclick = (MouseEvent clickEvent) =>
                        {
                            onClick?.Invoke(clickEvent);
                        };
                    }
                    if (onContextClick != null)
                    {
                        iframe.contentWindow.oncontextmenu = (PointerEvent clickEvent) =>
                        {
                            onContextClick?.Invoke(clickEvent);
                        };
                    }
                }

                if (highlighter != null)
                {
                    // Highlight search content
                    try
                    {
                        // Highlighting failures are swallowed, so malformed content still renders
                        // without highlights.
                        SearchRenderer.RecursiveHighlight(iframe.contentWindow.document.body, highlighter);
                    }
                    catch
                    {

                    }
                }

                try
                {
                    // Hooks are attached 50 ms later, after the written document has had a moment
                    // to settle. The try only covers scheduling the timer, not errors inside the
                    // callback.
                    window.setTimeout((_) =>
                    {
                        FrontEnd.Desktop.ElectronBridge.CaptureLinkClicks(iframe.contentWindow.document);
                        ChatAIView.HookSelectionHandler(iframe.contentWindow.document, iframe);
                    }, 50.0);
                }
                catch
                {
                }
            };

            // The loading text is removed right away, so the div only ever holds the iframe.
            Tesserae.UI.ClearChildren(div);
            div.appendChild(iframe);
            return Tesserae.UI.Raw(div);
        }

        /// <summary>
        /// Returns an <see cref="IComponent"/> that contains an <see cref="HTMLIFrameElement"/> with the given URL content,
        /// properly sandboxing the content (preventing scripts from even loading).
        /// Zero border, 100% width, scrolling enabled by default, and the height is set to the size of the content
        /// document once the frame is loaded.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static IComponent IFrameFromURL(string url, bool allowScripts = false, bool allowScrolling = true)
        {
            var div = Tesserae.UI.Div(Tesserae.UI._("w-100"), Tesserae.UI.Span(Tesserae.UI._(text: t("Loading..."))));
            var iframe = Tesserae.UI.IFrame(Tesserae.UI._("border-0"));
            // Popups are never allowed for URL frames, unlike in IFrameFromHTML.
            if (allowScripts)
            {
                iframe.setAttribute("sandbox", "allow-scripts allow-same-origin");
            }
            else
            {
                iframe.setAttribute("sandbox", "allow-same-origin");
            }
            iframe.style.height = "100%";
            iframe.style.width = "100%";
            if (allowScrolling)
            {
                iframe.setAttribute("scrolling", "auto");
            }
            else
            {
                iframe.setAttribute("scrolling", "no");
            }
            iframe.src = url;
            iframe.onload = (_) =>
            {
                CommandManager.HookOnIframe(iframe);
                iframe.contentWindow.onload = (_) =>
                {
                    // Unlike the HTML variant, this height can shrink as well as grow, and it
                    // accesses contentDocument without a null check.
                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                };
                iframe.contentWindow.onfocus = (_) =>
                {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                };
                window.setTimeout((_) => 
                        iframe.style.height = iframe.contentDocument.body.scrollHeight + "px", 1000.0);

                // This runs inside the outer onload, so it hooks whatever document is loaded at
                // that time.
                FrontEnd.Desktop.ElectronBridge.CaptureLinkClicks(iframe.contentWindow.document);
                ChatAIView.HookSelectionHandler(iframe.contentWindow.document, iframe);
            };
            Tesserae.UI.ClearChildren(div);
            div.appendChild(iframe);
            return Tesserae.UI.Raw(div);
        }

        private static Optional<T> OptionalFromValueType<T>(this T? value) where T : struct
            => new Optional<T>(value.GetValueOrDefault(), value.HasValue);

        private sealed class AlphabeticalSearchHitOrdering : IComparer<SearchHit>
        {
            public static AlphabeticalSearchHitOrdering Instance { get; } = new AlphabeticalSearchHitOrdering();

            private AlphabeticalSearchHitOrdering()
            {
            }

            public int Compare(SearchHit x, SearchHit y)
            {
                // Null hits sort after all non-null hits.
                if (x == null && y == null) return 0;
                if (x == null) return 1;
                if (y == null) return -1;

                var styleX = NodeRenderer.GetStyle(x.Node.Type);
                var styleY = NodeRenderer.GetStyle(y.Node.Type);
                var titleX = Labels.Get(x.Node, styleX.LabelField);
                var titleY = Labels.Get(y.Node, styleY.LabelField);
                // Titles are compared case-insensitively and ordinally, not by culture.
                return StringComparer.OrdinalIgnoreCase.Compare(titleX, titleY);
            }
        }

        internal static IComponent TeachingTooltip(string emoji, string text)
        {
            return Tesserae.UI.VStack().AlignItemsCenter().Children(
                Tesserae.UI.TextBlock(emoji).XXLarge().PT(16).PB(16),
                Tesserae.UI.TextBlock(text).Wrap().TextCenter().W(200.px())
            );
        }

        public static IComponent SettingsPage(params IComponent[] components)
        {
            return Tesserae.UI.VStack().ScrollY().S().Children(components);
        }

        public static IComponent SettingArea(IComponent content)
        {
            return Tesserae.UI.VStack().WS().Children(
                content.WS().Class("setting-content")
            ).Class("setting-group");
        }

        public static IComponent SettingArea(string title, IComponent content)
        {
            return Tesserae.UI.VStack().WS().Children(
                UI.HubTitle(title, "").H(18).Class("setting-title"),
                content.WS().Class("setting-content")
            ).Class("setting-group");
        }

        public static IComponent OverflowHidden(IComponent component)
        {
            component.Render().style.overflow = "hidden";
            return component;
        }

        internal static Button ConnectCalendar()
        {
            // Gets highlighted
            return Tesserae.UI.Button(t("Connect Apps")).Class("onboarding-action").Class("btn-get-started").MinWidth(122.px()).Primary()
                .OnClick(() => Router.Navigate("#/spaces/connect-apps", true));
        }

        internal static Button ConnectApps(bool fromPreferences = false)
        {
            // Gets highlighted
            return Tesserae.UI.Button(t("Connect Apps")).Class("onboarding-action").Class("btn-get-started").MinWidth(180.px()).Primary()
                .OnClick(() => Router.Navigate(fromPreferences ? DefaultRoutes.Preferences.Open("available-apps") : "#/spaces/connect-apps", true));
        }

        /// <summary>The Connect Apps button; forCalendars gives the calendar one instead.</summary>
        internal static Button ConnectApps(bool forCalendars, bool fromPreferences = false) => forCalendars ? ConnectCalendar() : ConnectApps(fromPreferences);

        /// <summary>A text block whose text is HTML (breakHTML) and whose line breaks are kept (breakLines). breakLines is nullable so that
        /// a positional (text, bool, bool) call still means (text, treatAsHTML, selectable).</summary>
        public static Tesserae.TextBlock TextBlock(string text, bool breakHTML, bool? breakLines)
        {
            var textBlock = Tesserae.UI.TextBlock(text, treatAsHTML: breakHTML);
            return breakLines == true ? textBlock.BreakSpaces() : textBlock;
        }

        internal static Button ConnectFeed()
        {
            // Gets highlighted
            return Tesserae.UI.Button(t("Connect Feed")).Class("onboarding-action").Class("btn-get-started").MinWidth(180.px()).Primary()
                .OnClick(() => new ConfigRssFeedModal().Show());
        }

        public static IComponent EmptyBenefits(string title, string image, string b1, string b2, string b3, string b4,
            IComponent action, UIcons i1 = UIcons.Speedometer, UIcons i2 = UIcons.Speedometer, UIcons i3 = UIcons.Speedometer, UIcons i4 = UIcons.Speedometer,
            string c1 = "var(--tss-success-background-color)", string c2 = "var(--tss-success-background-color)", string c3 = "var(--tss-success-background-color)",
            string c4 = "var(--tss-success-background-color)")
        {
            var content = Tesserae.UI.VStack().WS().PB(10).JustifyContent(ItemJustify.Center).Children(
                Tesserae.UI.Image(image).Contain().H(32),
                Tesserae.UI.TextBlock(title).Medium().SemiBold().PT(20).NoWrap(),
                Tesserae.UI.VStack().MaxWidth(500.px()).PT(12).PB(32)
                    .Children(
                        Tesserae.UI.If(!string.IsNullOrEmpty(b1),
                            Tesserae.UI.HStack().AlignItemsCenter().NoWrap()
                                .Children(
                                        Tesserae.UI.Icon(i1, foregroundColor: c1),
                                        Tesserae.UI.TextBlock(b1).PL(8)
                                ).PB(4)
                        ),
                        Tesserae.UI.If(!string.IsNullOrEmpty(b2),
                            Tesserae.UI.HStack().AlignItemsCenter().NoWrap()
                                .Children(
                                        Tesserae.UI.Icon(i2, foregroundColor: c2),
                                        Tesserae.UI.TextBlock(b2).PL(8)
                                ).PB(4)
                        ),
                        Tesserae.UI.If(!string.IsNullOrEmpty(b3),
                            Tesserae.UI.HStack().AlignItemsCenter().NoWrap()
                                .Children(
                                        Tesserae.UI.Icon(i3, foregroundColor: c3),
                                        Tesserae.UI.TextBlock(b3).PL(8)
                                ).PB(4)
                        ),
                        Tesserae.UI.If(!string.IsNullOrEmpty(b4),
                            Tesserae.UI.HStack().AlignItemsCenter().NoWrap()
                                .Children(
                                        Tesserae.UI.Icon(i4, foregroundColor: c4),
                                        Tesserae.UI.TextBlock(b4).PL(8)
                                )
                    )
                ),
                action
            );

            return PerspectiveCard(content);
        }
        
        internal static IComponent PerspectiveCard(IComponent content)
        {
            var div = Tesserae.UI.Div(Tesserae.UI._("card-perspective"),
                content.Class("card-perspective-content").Render(),
                Tesserae.UI.Div(Tesserae.UI._("card-shine"))
            );

            SkewOnMouseMove(div);

            return Tesserae.UI.Raw(div);
        }

        internal static void SkewOnMouseMove(HTMLElement boundingElement)
        {
            // 700px is used as the perspective distance in the transform. A smaller value would
            // exaggerate the tilt.
            int perspective = 700; // Additional viewing distance
            bool disableSkew = false; // Should we not calculate the level of skew and only move the "shine"?
            double skewSpeed = 0.15; // How fast does the animation "follow" where the mouse is?
            double moveSpeed = 0.9; // How fast does the "shine" move?
            // This is the maximum difference, in pixels or degrees, at which the animation counts
            // as settled.
            double snapThreshold = 0.005;

            var rect = new DOMRect();
            var animationTargets = (moveX: 0d, moveY: 0d, rotateX: 0d, rotateY: 0d, active: false);
            var currentState = (moveX: 0d, moveY: 0d, rotateX: 0d, rotateY: 0d, active: false);

            var shine = boundingElement.querySelector(".card-shine").As<HTMLElement>();
            bool hasShine = shine != null;

            Action animateTowardsTarget = null;

            Action<MouseEvent> onMouseMove = e =>
            {
                // The bounding rect is measured only when a hover starts, so the card's own
                // transform doesn't distort the coordinates while it is tilted.
                if (!animationTargets.active)
                {
                    rect = boundingElement.getBoundingClientRect().As<DOMRect>();
                }

                animationTargets.active = true;

                // The shine moves opposite to the cursor, measured from the far edge and offset by
                // half its own size. Example: width 400, cursor 100 px from the left, shine 200
                // wide gives 400 - 100 - 100 = 200.
                animationTargets.moveX = hasShine ? rect.width - (e.clientX - rect.left) - shine.offsetWidth / 2 : 0d;
                animationTargets.moveY = hasShine ? rect.height - (e.clientY - rect.top) - shine.offsetHeight / 2 : 0d;
                // Yaw is at most about ±1.5 degrees: the cursor offset from the centre, as a
                // fraction of the width (-0.5 to 0.5), times 3 and negated. Example: cursor at the
                // right edge gives -1.5.
                animationTargets.rotateY = !disableSkew ? -((e.clientX - rect.left - rect.width / 2d) / rect.width) * 3d : 0d;
                // Pitch is at most ±1 degree: the vertical offset fraction (-0.5 to 0.5) times 2.
                animationTargets.rotateX = !disableSkew ? (e.clientY - rect.top - rect.height / 2d) / rect.height * 2d : 0d;

                // Only one requestAnimationFrame loop may run at a time. currentState.active marks
                // that a loop is already running, so further mouse moves only update the targets.
                if (!currentState.active)
                {
                    currentState.active = true;
                    animationTargets.active = true;

                    window.requestAnimationFrame(_ => animateTowardsTarget());
                }
            };

            // Only the rotation is reset on leave. The shine keeps its last target, so it stays
            // where it was while the tilt eases back to flat.
            Action<MouseEvent> onMouseLeave = e =>
            {
                animationTargets.rotateX = 0d;
                animationTargets.rotateY = 0d;
                animationTargets.active = false;
            };

            animateTowardsTarget = () =>
            {
                // Tween from "current" to "target" with the animation speed
                currentState.moveX = hasShine ? Tween(currentState.moveX, animationTargets.moveX, moveSpeed) : 0d;
                currentState.moveY = hasShine ? Tween(currentState.moveY, animationTargets.moveY, moveSpeed) : 0d;
                currentState.rotateX = !disableSkew ? Tween(currentState.rotateX, animationTargets.rotateX, skewSpeed) : 0d;
                currentState.rotateY = !disableSkew ? Tween(currentState.rotateY, animationTargets.rotateY, skewSpeed) : 0d;

                // Check if we should "snap" to our target since we are close enough to it
                bool closeEnough = Math.Abs(animationTargets.moveX - currentState.moveX) < snapThreshold
                                   && Math.Abs(animationTargets.moveY - currentState.moveY) < snapThreshold
                                   && Math.Abs(animationTargets.rotateX - currentState.rotateX) < snapThreshold
                                   && Math.Abs(animationTargets.rotateY - currentState.rotateY) < snapThreshold;

                // The loop stops only once the pointer has left and every value is within
                // snapThreshold of its target. While hovering, it keeps scheduling frames.
                if (closeEnough && !animationTargets.active)
                {
                    currentState.active = false;
                    return;
                }

                if (shine != null)
                {
                    // Vertical shine movement is halved relative to horizontal.
                    shine.style.setProperty("transform", $"translate({-currentState.moveX}px, {-currentState.moveY / 2d}px)");
                }

                if (!disableSkew)
                {
                    // Rounding to hundredths keeps the transform string short and stable between
                    // frames.
                    var rotateX = Math.Round(currentState.rotateX * 100d) / 100d;
                    var rotateY = Math.Round(currentState.rotateY * 100d) / 100d;
                    boundingElement.style.setProperty("transform", $"perspective({perspective}px) rotateX({rotateX}deg) rotateY({rotateY}deg)");
                }

                window.requestAnimationFrame(_ => animateTowardsTarget());
            };

            boundingElement.addEventListener<MouseEvent>("mousemove", onMouseMove);
            boundingElement.addEventListener<MouseEvent>("mouseleave", onMouseLeave);
        }

        internal static double Tween(double current, double to, double speed)
        {
            // This moves a fraction `speed` of the remaining distance and rounds to two decimals.
            // Example: current 0, target 1, speed 0.15 gives 0.15. Because of the rounding, values
            // can stall just short of the target, which is why the snap check uses a threshold.
            return Math.Round((current + (to - current) * speed) * 100d) / 100d;
        }
    }
}
