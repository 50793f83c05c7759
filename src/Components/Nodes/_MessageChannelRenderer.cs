/*
 * Renders nodes of type "_MessageChannel". The compact card holds only a header. The preview card
 * holds three tabs, and each tab runs a graph query that starts from the channel node. The full
 * view merges the preview card into one component. The static helpers derive the icon and label
 * from the channel's Name prefix, and they can be called without an instance.
 */
using H5;
using H5.Core;
using Newtonsoft.Json;
using Mosaik.API;
using Mosaik.Schema;
using System;
using Tesserae;
using static H5.Core.dom;
using static TNT.T;
using _Color = System.String;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using UID;
using TNT;

namespace Mosaik.Components.Nodes
{
    internal sealed class _MessageChannelRenderer : INodeRenderer, INodeStyle, INodeCustomStyle
    {
        /// <summary>
        /// Holds the same value as NodeType, so change both together or they will disagree.
        /// </summary>
        public const string NodeTypeStatic = "_MessageChannel";
        public string NodeType => "_MessageChannel";

        public string DisplayName => t("Channel");

        public string LabelField => "Name";

        public string Color => _color;

        static string _color => "#aa0000";

        public string Icon => "hashtag";

        public CardContent CompactView(Node node)
        {
            return UI.CardContent(
                UI.Header(this, node),
                Tesserae.UI.Empty()
            );
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            // Each tab has a key (messages, authors, files), a title, and a factory lambda that
            // builds its SearchArea from the node.
            var pivot = Tesserae.UI.Pivot()
                .Pivot("messages", UI.PivotTitle(t("Messages")), () => GetMessageList(node), true)
                .Pivot("authors", UI.PivotTitle(t("Channel Members")), () => GetContactsList(node), true)
                .Pivot("files", UI.PivotTitle(t("Files")), () => GetFiles(node), true)
                .Grow()
                .S();

            return UI.CardContent(
                UI.Header(this, node),
                pivot
            )
            .PreviewWidth(80.vw())
            .PreviewHeight(80.vh());
        }

        /// <summary>
        /// Finds members by walking two hops, from the channel to its _Message nodes and then to
        /// their _Contact nodes. A contact appears only if it is linked to at least one message of
        /// this channel. Ranking is switched off and results stay unsorted.
        /// </summary>
        static SearchArea GetContactsList(Node node)
        {
            return UI.SearchArea(true)
                .Renderer(r => r.WithoutRanking())
                .OnSearch(sr =>
                {
                    sr.WithTargetQuery(
                        API.Query.StartAt(node.UID)
                        .Out("_Message")
                        .Out("_Contact")
                        .TakeAll()
                    )
                    .WithSortMode(SortModeEnum.Unsorted);
                })
                .S();
        }

        /// <summary>
        /// Uses the same two-hop walk as the members tab but ends at _FileEntry nodes, so only
        /// files reached through a message are listed.
        /// </summary>
        static SearchArea GetFiles(Node node)
        {
            return UI.SearchArea(true)
                .Renderer(r => r.WithoutRanking())
                .OnSearch(sr =>
                {
                    sr.WithTargetQuery(
                        API.Query.StartAt(node.UID)
                        .Out("_Message")
                        .Out("_FileEntry")
                        .TakeAll()
                    )
                    .WithSortMode(SortModeEnum.Unsorted);
                })
                .S();
        }

        /// <summary>
        /// Walks a single hop from the channel to its _Message nodes and takes all of them,
        /// unranked and unsorted.
        /// </summary>
        static SearchArea GetMessageList(Node node)
        {
            return UI.SearchArea(true)
                .Renderer(r => r.WithoutRanking())
                .OnSearch(sr =>
                {
                    sr.WithTargetQuery(
                        API.Query.StartAt(node.UID)
                        .Out(t("_Message"))
                        .TakeAll()
                    )
                    .WithSortMode(SortModeEnum.Unsorted);
                })
                .S();
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            // Shows the same header and tabs as the preview, merged into a single component.
            return (await PreviewAsync(node, state)).Merge();
        }

        public _Color GetColor(Node node)
        {
            return _color;
        }

        public static string GetIconFromNode(Node node)
        {
            var name = node.GetString("Name");
            return GetIconForChannel(name);
        }

        public string GetIcon(Node node) => GetIconFromNode(node);

        internal static string GetIconForChannel(string name)
        {
            if (name.StartsWith("#"))
            {
                return "hashtag";
            }
            else if (name.StartsWith("!"))
            {
                return "user";
            }
            else if (name.StartsWith("@"))
            {
                return "user-friends";
            }
            else if (name.StartsWith("🔒 "))
            {
                return "lock";
            }
            // Any name with no matching prefix, including an empty one, falls back to the hashtag
            // icon.
            return "hashtag";
        }

        public string GetDisplayName(Node node)
        {
            return t("Channel");
        }

        public static string GetLabelFromNode(Node node)
        {
            var name = node.GetString("Name");
            return GetLabelForChannel(name);
        }

        public string GetLabel(Node node) => GetLabelFromNode(node);

        /// <summary>
        /// Strips a prefix only when a space follows it, so "# general" becomes "general" while
        /// "#general" is returned unchanged.
        /// </summary>
        internal static string GetLabelForChannel(string name)
        {
            if (name.StartsWith("# "))
            {
                return name.Substring(2);
            }
            else if (name.StartsWith("@ "))
            {
                return name.Substring(2);
            }
            else if (name.StartsWith("! "))
            {
                return name.Substring(2);
            }
            else if (name.StartsWith("🔒 "))
            {
                // The lock emoji takes two UTF-16 units, so the prefix length is 3 rather than 2.
                // Using .Length keeps the cut in the right place.
                return name.Substring("🔒 ".Length);
            }
            return name;
        }
    }
}
