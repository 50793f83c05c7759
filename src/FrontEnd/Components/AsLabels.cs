/*
 * Renders a list of node ids as a compact row or column of clickable labels that load lazily
 * behind a deferred component. The constructor wraps the id query in a deferred render; when it
 * resolves, CreateFromResults asks for each distinct node's style and then its label through
 * nested callbacks and builds one label per node. Up to a limit, labels go straight into the
 * stack, and the rest go into a popup opened by a single "more" button. DefaultRenderer and
 * DefaultRendererWithCustomStyle build the button or link for one label; node data is fetched
 * through a static cache of fetch tasks that all instances share. Render, Refresh and the IDefer
 * members forward to the wrapped deferred component.
 */
using Tesserae;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TNT;
using Mosaik.Schema;
using Mosaik.Helpers.JS;
using H5.Core;
using Mosaik.Helpers;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Components
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
    /// <summary>
    /// Works as a deferred component: every IDefer and IComponent call is forwarded to
    /// _deferredRender, so callers can debounce or refresh it like any Defer.
    /// </summary>
    public class AsLabels : IDefer, IComponent
    {
        /// <summary>
        /// Built in the constructor and also shown or collapsed by CreateFromResults, depending on
        /// whether the query returned anything.
        /// </summary>
        private readonly IDefer _deferredRender;
        private readonly TextSize _textSize;
        private readonly UnitSize _maxWidth;
        private readonly bool _wrap;
        /// <summary>
        /// Count of labels placed directly in the stack. Labels past this count are moved into the
        /// popup list.
        /// </summary>
        private readonly int _maxItemsToShow;

        /// <summary>
        /// Handle of the pending timer that clears _cachedValues, kept as a double to match what
        /// window.setTimeout returns, so the next cache miss can cancel it.
        /// </summary>
        private static double _clearCachedValues = 0;

        /// <summary>
        /// Holds the fetch task rather than the node, so concurrent requests for one id share a
        /// single API call. It is static, so every AsLabels instance and both renderers use it.
        /// </summary>
        static Dictionary<UID.UID128, Task<Mosaik.Schema.Node>> _cachedValues = new Dictionary<UID.UID128, Task<Mosaik.Schema.Node>>();
        /// <summary>
        /// Default maximum label width, used when a renderer is given no maxWidth.
        /// </summary>
        static readonly UnitSize _mw = 200.px();

        /// <summary>
        /// Wraps the fixed ids in an already completed task, so both constructors share one code
        /// path.
        /// </summary>
        public AsLabels(UID.UID128[] uids, Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.XS, Func<LabelData, INodeStyle, IComponent> renderer = null, UnitSize maxWidth = null, IComponent loadMessage = null,
            string labelName = "", bool vertical = false, bool wrap = false, int maxItemsToShow = 5) :
            this(() => Task.FromResult(new ReadOnlyArray<UID.UID128>(uids)), onNone, onAny, showIfNone, textSize, renderer, maxWidth, loadMessage, labelName, vertical, wrap, maxItemsToShow)
        {
        }

        /// <summary>
        /// The query runs each time the deferred component renders. It does not run when the
        /// component is constructed.
        /// </summary>
        public AsLabels(Func<Task<ReadOnlyArray<UID.UID128>>> query, Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null,
            TextSize textSize = TextSize.XS, Func<LabelData, INodeStyle, IComponent> renderer = null, UnitSize maxWidth = null, IComponent loadMessage = null,
            string labelName = "", bool vertical = false, bool wrap = false, int maxItemsToShow = 5)
        {
            _textSize = textSize;
            _maxWidth = maxWidth;
            _wrap = wrap;
            _maxItemsToShow = maxItemsToShow;

            // Collapsed until results arrive. CreateFromResults then decides whether to show it,
            // and loadMessage is displayed while the query is pending.
            _deferredRender = UI.Defer(async () =>
            {
                var uids = await query();

                return CreateFromResults(uids, onNone, onAny, showIfNone, renderer, labelName, vertical);
            }, loadMessage).Collapse();
        }
        
        /// <summary>
        /// While this is null, the per-label onClick built below is also null, so the default
        /// renderers fall back to node preview or navigation.
        /// </summary>
        private readonly Action<UID.UID128> _onClick = null;

        /// <summary>
        /// Handles the empty case first. If showIfNone is given, its content is shown; otherwise
        /// the component is collapsed, onNone fires and an empty element is returned. For a
        /// non-empty list it fires onAny and returns a stack that is filled from callbacks.
        /// </summary>
        private IComponent CreateFromResults(ReadOnlyArray<UID.UID128> uids, Action onNone, Action onAny, Func<IComponent> showIfNone,
            Func<LabelData, INodeStyle, IComponent> renderer, string labelName, bool vertical = false)
        {
            if (uids.Length == 0)
            {
                if (showIfNone != null)
                {
                    _deferredRender.Show();

                    return showIfNone();
                }
                else
                {
                    _deferredRender.Collapse();
                    onNone?.Invoke();

                    return UI.Empty();
                }
            }
            onAny?.Invoke();
            _deferredRender.Show();

            var set = (vertical ? UI.VStack() : UI.HStack()).Inline().AlignItemsCenter().Class("as-labels");
            if (_wrap)
                set.Wrap();
            else
                set.NoWrap();

            // These counters are captured by the style and label callbacks. Those callbacks may
            // run after the stack has been returned, so labels can appear later, in the order the
            // callbacks complete.
            var addedToSet = 0;
            var showOnPopup = new List<IComponent>();
            var addedMoreButton = false;

            // Distinct makes a repeated id produce one label only.
            foreach (var n_uid in uids.Distinct())
            {
                Mosaik.NodeRenderer.GetNodeStyle(n_uid, view =>
                {
                    Mosaik.API.Aggregated.GetNodeLabel(n_uid, view.LabelField, lbl =>
                    {
                        var color = view.Color;
                        var icon = view.Icon;

                        // For file entries, the icon and colour come from the file name. The label
                        // is then cut to its last path segment and loses a .msg or .eml extension.
                        // For example, "inbox/Report.msg" becomes "Report", while "a/.eml" becomes
                        // empty and is replaced by the translated "Email".
                        if (view.NodeType == "_FileEntry")
                        {
                            icon = FileExtensions.GetFileIcon(lbl);
                            color = FileExtensions.GetFileIconColor(lbl);

                            lbl = lbl.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).Last();
                            if (lbl.EndsWith(".msg") || lbl.EndsWith(".eml"))
                            {
                                lbl = lbl.Substring(0, lbl.Length - 4);
                                if (string.IsNullOrEmpty(lbl))
                                    lbl = T.t("Email");
                            }
                        }
                        else if (view.NodeType == "_MessageChannel")
                        {
                            // For channels, both the icon and the displayed text are derived from
                            // the raw label text.
                            icon = FontAwesome.AppendStyle(Mosaik.Components.Nodes._MessageChannelRenderer.GetIconForChannel(lbl));
                            lbl = Mosaik.Components.Nodes._MessageChannelRenderer.GetLabelForChannel(lbl);
                        }
                        else
                        {
                            icon = FontAwesome.AppendStyle(view.Icon);
                        }
                        // Starts with no image, and the tooltip defaults to the label. The
                        // renderers may fill in the image, label, icon and colour later.
                        var data = new LabelData(lbl, color, null, icon, n_uid, view.NodeType);
                        var onClick = _onClick == null ? null : new Action(() => _onClick(n_uid));

                        // Picks the renderer once per node. A supplied renderer always wins. Next
                        // comes a custom style, with or without an image style, then an image-only
                        // style that fetches the node for its image, and finally the plain
                        // renderer. Every default path uses XXXS text and a 350px width rather
                        // than _textSize or _maxWidth.
                        Func<IComponent> add;

                        if (renderer != null)
                            add = () => renderer(data, view);
                        else
                        {
                            var incs1 = view as INodeCustomStyle;
                            var inis1 = view as INodeImageStyle;

                            if (incs1 != null && inis1 != null)
                                add = () => DefaultRendererWithCustomStyle(incs1, inis1, data, TextSize.XXXS, 350.px(), onClick);
                            else
                            {
                                var incs2 = view as INodeCustomStyle;
                                if (incs2 != null)
                                    add = () => DefaultRendererWithCustomStyle(incs2, null, data, TextSize.XXXS, 350.px(), onClick);
                                else
                                {
                                    var inis3 = view as INodeImageStyle;
                                    if (inis3 != null)
                                        add = () => UI.Defer(async () =>
                                        {
                                            var node = await GetCachedNodeTask(data.UID);
                                            var img = inis3.GetImage(node);
                                            if (!string.IsNullOrWhiteSpace(img))
                                                data.Image = img;

                                            return DefaultRenderer(data, TextSize.XXXS, 350.px(), onClick);
                                        });
                                    else
                                        add = () => DefaultRenderer(data, TextSize.XXXS, 350.px(), onClick);
                                }
                            }

                        }

                        // Once the stack holds _maxItemsToShow labels, later labels go to the
                        // popup, and the first of them adds the single "more" button. For example,
                        // with the default of 5 and 8 distinct ids, the stack holds 5 labels plus
                        // the button and the popup holds 3. A null result from add is never
                        // counted.
                        if (addedToSet >= _maxItemsToShow)
                        {
                            var toLabel = add();

                            if (toLabel != null)
                                showOnPopup.Add(toLabel);

                            if (!addedMoreButton && showOnPopup.Count > 0)
                            {
                                addedMoreButton = true;
                                set.Add(UI.Button("").SetIcon(UIcons.ListDotHorizontal).SetTextSize(_textSize).NoMinSize().NoMargin().LessPadding().TextLeft().PR(8)
                                    .Tooltip(T.t("See all"))
                                    .OnClick((b, e) =>
                                    {
                                        // Stops the click here so enclosing elements do not also
                                        // handle it.
                                        UI.StopEvent(e);

                                        // Built at click time from the shared list, so labels that
                                        // arrived after an earlier click are included on the next
                                        // one.
                                        var stack = UI.HStack().W(400).MaxHeight(300.px()).ScrollY().Wrap().AlignItems(ItemAlign.Center)
                                            .Children(showOnPopup);

                                        // Shows the stack in a tooltip anchored to the button and
                                        // placed above it.
                                        Tippy.ShowFor(b, stack, out _, TooltipAnimation.None, TooltipPlacement.Top, 0, 0, 450, false, null, true, null, null);
                                    })
                                );
                            }

                            return;
                        }

                        var toAdd = add();
                        if (toAdd != null)
                        {
                            set.Add(toAdd);
                            addedToSet++;
                        }
                    });
                });
            }

            return set;
        }

        /// <summary>With DefaultRenderer's text size and width.</summary>
        internal static IComponent DefaultRendererWithCustomStyle(INodeCustomStyle nodeCustomStyle, INodeImageStyle nodeImageStyle, LabelData data, Action onClick = null)
            => DefaultRendererWithCustomStyle(nodeCustomStyle, nodeImageStyle, data, TextSize.XS, null, onClick);

        /// <summary>
        /// Returns a deferred component, because the label, icon, colour and optional image may
        /// need the node to be fetched first. It writes these values into the given data object
        /// before building the same button or link as DefaultRenderer.
        /// </summary>
        internal static IComponent DefaultRendererWithCustomStyle(INodeCustomStyle nodeCustomStyle, INodeImageStyle nodeImageStyle, LabelData data, TextSize textSize, UnitSize maxWidth, Action onClick = null)
        {
            if (maxWidth == null)
                maxWidth = _mw;

            return UI.Defer(async () =>
            {
                if (nodeImageStyle != null)
                {
                    var node = await GetCachedNodeTask(data.UID);
                    var img = nodeImageStyle.GetImage(node);
                    if (!string.IsNullOrWhiteSpace(img))
                        data.Image = img;
                }

                string lblTmp;
                // Both custom caches must hit. Because of short-circuit evaluation, colour and
                // icon are looked up only after the label lookup succeeds.
                if (API.Aggregated.TryGetCustomCachedLabel(data.UID, out lblTmp) && API.Aggregated.TryGetCustomCachedColorAndIcon(data.UID, out var clrTmp, out var iconTmp))
                {
                    data.Label = data.Tooltip = lblTmp;
                    data.Icon = iconTmp;
                    data.Color = clrTmp;
                }
                else
                {
                    // If the image branch above already requested this node, the cache returns the
                    // same task, so no second fetch is made.
                    var node = await GetCachedNodeTask(data.UID);
                    data.Label = data.Tooltip = nodeCustomStyle.GetLabel(node);
                    data.Icon = nodeCustomStyle.GetIcon(node);
                    data.Color = nodeCustomStyle.GetColor(node);

                    API.Aggregated.SetCachedCustomLabel(data.UID, data.Label);
                    API.Aggregated.SetCachedCustomColorAndIcon(data.UID, data.Color, data.Icon);
                    // Also stores the plain cached label for this id, as well as the custom label,
                    // colour and icon.
                    API.Aggregated.SetCachedLabel(data.UID, data.Label);
                }

                Button btn;
                // With an image, the button content is replaced by the image, sized with ToHeight,
                // next to ellipsized text. Otherwise the button shows the icon in the node colour.
                if (!string.IsNullOrWhiteSpace(data.Image))
                {
                    btn = UI.Button("");
                    btn.ReplaceContent(
                        UI.HStack().WS().NoWrap().AlignItemsCenter().Children(
                            UI.Image(data.Image).H(ToHeight(textSize)).Contain().PR(4),
                            UI.TextBlock(data.Label).W(100).Grow(1).SetTextSize(textSize).Ellipsis().Class("overflow-x-hidden")
                        )
                    ).WS().NoMinSize().NoMargin().NoPadding();

                    btn.TextLeft().PR(8);
                }
                else
                {
                    btn = UI.Button(data.Label).Ellipsis().SetIcon(data.Icon, data.Color, false).WS().NoMinSize().NoMargin().NoPadding().TextLeft().PR(8);
                }

                btn.Size = textSize;
                if (maxWidth != null)
                    btn.MaxWidth(maxWidth);

                // A null id has nothing to open, so only the tooltip and the given click handler
                // are attached.
                if (UID.UID128.IsNull(data.UID))
                {
                    if (!data.NoTooltip && !string.IsNullOrEmpty(data.Tooltip))
                        btn.Tooltip(data.Tooltip);
                    if (onClick != null)
                        btn.OnClick(onClick);

                    return btn;
                }
                else
                {
                    // In the desktop app the button opens the node preview. Elsewhere it is
                    // wrapped in a link to the node's route, and the tooltip goes on the link.
                    if (App.IsDesktopApp)
                    {
                        if (!data.NoTooltip)
                        {
                            if (!string.IsNullOrEmpty(data.Tooltip))
                                btn.Tooltip(data.Tooltip);
                        }
                        if (onClick != null)
                            btn.OnClick(onClick);
                        else
                            btn.OnClick(() => { Mosaik.Components.NodePreview.For(data.UID); });

                        return btn;
                    }
                    else
                    {
                        var link = UI.Link(DefaultRoutes.Node(data.UID), btn, true).MaxWidth(maxWidth);
                        if (onClick != null)
                            link.OnClick(onClick);
                        else
                            link.OnClick(() => { Mosaik.Components.NodePreview.For(data.UID); });

                        if (!data.NoTooltip && !string.IsNullOrEmpty(data.Tooltip))
                            link.Tooltip(data.Tooltip);

                        return link;
                    }
                }
            });
        }

        /// <summary>
        /// The first request for an id starts the fetch and stores its task. Each cache miss
        /// restarts a single 600000 ms (10 × 60 × 1000) timer that clears the whole cache, so
        /// entries live until ten minutes after the most recent miss. A failed task stays cached
        /// until that clear.
        /// </summary>
        public static Task<Mosaik.Schema.Node> GetCachedNodeTask(UID.UID128 uid)
        {
            if (!_cachedValues.TryGetValue(uid, out var ret))
            {
                ret = API.Nodes.GetAsync(uid);
                _cachedValues[uid] = ret;

                window.clearTimeout(_clearCachedValues);
                _clearCachedValues = window.setTimeout(_ =>
                {
                    _cachedValues.Clear();
                }, 10 * 60 * 1000);
            }

            return ret;
        }

        /// <summary>
        /// Gives the image height in pixels for each text size. Any unlisted size falls back to 13,
        /// the same value as XS.
        /// </summary>
        static int ToHeight(TextSize textSize)
        {
            switch(textSize)
            {
                case TextSize.XXXS: return 10;
                case TextSize.XXS: return 11;
                case TextSize.XS: return 13;
                case TextSize.SM: return 16;
                case TextSize.Default: return 18;
                case TextSize.LG: return 20;
                case TextSize.XL: return 24;
                case TextSize.XXL: return 28;
                case TextSize.XXXL: return 32;
                case TextSize.XXXXL: return 42;
            }
            
            return 13;
        }

        /// <summary>
        /// Synchronous counterpart of DefaultRendererWithCustomStyle. It renders data exactly as
        /// given, with no fetching and no cache updates.
        /// </summary>
        public static IComponent DefaultRenderer(LabelData data, TextSize textSize = TextSize.XS, UnitSize maxWidth = null, Action onClick = null)
        {
            if (maxWidth == null)
                maxWidth = _mw;

            Button btn;
            if (!string.IsNullOrWhiteSpace(data.Image))
            {
                btn = UI.Button("");
                btn.ReplaceContent(
                    UI.HStack().WS().NoWrap().AlignItemsCenter().Children(
                        UI.Image(data.Image).H(ToHeight(textSize)).Contain().PR(4),
                        UI.TextBlock(data.Label).W(100).Grow(1).SetTextSize(textSize).Ellipsis().Class("overflow-x-hidden")
                    )
                ).WS().NoMinSize().NoMargin().NoPadding();

                btn.TextLeft().PR(8);
            }
            else
            {
                btn = UI.Button(data.Label).Ellipsis().SetIcon(data.Icon, data.Color, false).WS().NoMinSize().NoMargin().NoPadding().TextLeft().PR(8);
            }

            btn.Size = textSize;
            if (maxWidth != null)
                btn.MaxWidth(maxWidth);

            if (UID.UID128.IsNull(data.UID))
            {
                if (!data.NoTooltip && !string.IsNullOrEmpty(data.Tooltip))
                    btn.Tooltip(data.Tooltip);
                if (onClick != null)
                    btn.OnClick(onClick);

                return btn;
            }
            else
            {
                if (App.IsDesktopApp)
                {
                    if (!data.NoTooltip)
                    {
                        if (!string.IsNullOrEmpty(data.Tooltip))
                            btn.Tooltip(data.Tooltip);
                    }
                    if (onClick != null)
                        btn.OnClick(onClick);
                    else
                        btn.OnClick(() => {  Mosaik.Components.NodePreview.For(data.UID); });

                    return btn;
                }
                else
                {
                    var link = UI.Link(DefaultRoutes.Node(data.UID), btn, true).MaxWidth(maxWidth);
                    if (onClick != null)
                        link.OnClick(onClick);
                    else
                        link.OnClick(() => { Mosaik.Components.NodePreview.For(data.UID); });

                    if (!data.NoTooltip && !string.IsNullOrEmpty(data.Tooltip))
                        link.Tooltip(data.Tooltip);

                    return link;
                }
            }
        }

        public HTMLElement Render() => _deferredRender.Render();
        IDefer IDefer.Debounce(int milliseconds) => _deferredRender.Debounce(milliseconds);
        /// <summary>
        /// Re-runs the deferred render, which calls the query again and rebuilds the stack,
        /// counters and popup list from scratch.
        /// </summary>
        public void Refresh()
        {
            _deferredRender.Refresh();
        }
        IDefer IDefer.DoNotWaitForComponentMountingBeforeRendering() => _deferredRender.DoNotWaitForComponentMountingBeforeRendering();

        /// <summary>
        /// Label, Color, Image, Icon and Tooltip have internal setters so the renderers can fill
        /// them in after fetching. UID, NodeType and NoTooltip are fixed at construction.
        /// </summary>
        public sealed class LabelData
        {
            public LabelData(string label, string color, string image, string icon, UID.UID128 uid, string nodeType, string tooltip = null, bool noTooltip = false)
            {
                Label = label;
                Color = color;
                Image = image;
                Icon = icon;
                UID = uid;
                NodeType = nodeType;
                // A missing tooltip defaults to the label. For example, label "Report" with no
                // tooltip gives the tooltip "Report".
                Tooltip = tooltip ?? label;
                NoTooltip = noTooltip;
            }

            public string Label
            {
                get;
                internal set;
            }

            public string Color
            {
                get;
                internal set;
            }

            public string Image
            {
                get;
                internal set;
            }

            public string Icon
            {
                get;
                internal set;
            }

            public UID.UID128 UID
            {
                get;
            }

            public string NodeType
            {
                get;
            }

            public string Tooltip
            {
                get;
                internal set;
            }

            public bool NoTooltip
            {
                get;
            }
        }
    }
}
