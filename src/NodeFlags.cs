/*
 * Decorates rendered node components with small flag badges placed inside a child element with the
 * node-flags-holder class, which Holder supplies. That holder must already be in the component's
 * rendered markup, because both append paths return silently when querySelector finds none. Status
 * flags come from an asynchronous _StatusFlags neighbor lookup, so the obsolete badge appears only
 * after the results arrive.
 */
using System;
using H5;
using Mosaik.API;
using Mosaik.Schema;
using System.Linq;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik
{
    public static class NodeFlags
    {
        internal const string ClassMarker = "node-flags-marker";

        public static IComponent Holder() =>
            UI.Raw().Class("node-flags-holder");

        public static void AppendCustomFlag(string flag, IComponent component, string tooltip = null)
        {
            var holder = GetHolder(component.Render());
            if (holder == null)
                return;
            var useDynIcon = flag.Equals("AI", StringComparison.OrdinalIgnoreCase);

            // A flag "Needs Review" yields the classes node-flag and node-flag-needs_review; only
            // spaces are replaced.
            var flagEl = UI.Div(
				UI._("node-flag node-flag-" + flag.ToLower().Replace(" ", "_"))
			);

			// The flag "AI", matched ignoring case, shows a sparkle icon instead of its text.
			if (useDynIcon)
			{
				flagEl.appendChild(
					UI.Icon(UIcons.Sparkles, UIconsWeight.Bold, TextSize.Tiny, "var(--tss-default-foreground-color)").Render()
				);
			}
			else
			{
				flagEl.appendChild(
					UI.Span(
						UI._(text: flag)
					)
				);
			}

            holder.appendChild(
                flagEl
            );

			if (!string.IsNullOrEmpty(tooltip))
			{
				UI.Raw(flagEl)
					.Tooltip(tooltip);
			}
			else
            {
                // Without a tooltip, the badge ignores the pointer so that hover and clicks reach
                // the element underneath.
                flagEl.style.pointerEvents = "none";
			}
        }

        internal static UID.UID128 ObsoleteFlagUID = new UID.UID128("11oBSo1ete111oBSo1ete1");

        private static HTMLElement GetHolder(HTMLElement el)
        {
            return el.querySelector(".node-flags-holder").As<HTMLElement>();
        }

        public static void AppendAnyFlags(Node node, IComponent component)
        {
            var el = component.Render();
            AppendAnyFlags(node.UID, el);
        }

        internal static void AppendAnyFlags(UID.UID128 uid, HTMLElement el)
        {
            // The marker class is added at once, before the lookup completes.
            el.classList.add(ClassMarker);

            Aggregated.GetNodeNeighbors(uid, "_StatusFlags", null, results =>
            {
                var holder = GetHolder(el);
                if (holder == null)
                    return;

                // Shown only when the interface settings enable obsolete flags. The holder is
                // cleared first, and the badge is appended to the component element itself rather
                // than to the holder.
                if (results.Contains(ObsoleteFlagUID) && App.InterfaceSettings.EnableObsolete)
                {
                    UI.ClearChildren(holder);

                    var obsoleteFlag = UI.Div(
                        UI._("node-flag"),
                        UI.Span(
                            UI._(text: T.t("Obsolete"))
                        )
                    );
                    el.appendChild(obsoleteFlag);
                    obsoleteFlag.onclick += e =>
                    {
                        UI.StopEvent(e);
                        // The comments panel receives a callback that reruns this flag lookup for
                        // the same element.
                        Components.CommentsRenderer.OpenPanelFor(uid, () => AppendAnyFlags(uid, el))
                            .FireAndForget();
                    };
                }
            });
        }

        /// <summary>
        /// When the lookup returns, this calls onHasFlag if the expected UID is among the results
        /// and onNoFlag otherwise; either callback may be null.
        /// </summary>
        public static void IfHasFlag(UID.UID128 uid, UID.UID128 expectedFlagUID, System.Action onHasFlag = null, System.Action onNoFlag = null)
        {
            Aggregated.GetNodeNeighbors(uid, "_StatusFlags", null, results =>
            {
                if (results.Contains(expectedFlagUID))
                {
                    onHasFlag?.Invoke();
                }
                else
                {
                    onNoFlag?.Invoke();
                }
            });
        }
    }
}
