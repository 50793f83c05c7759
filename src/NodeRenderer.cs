/*
 * Maps node type names to factories that build renderers, and those renderers also serve as the
 * type's style. Register runs a factory once and caches that instance as the style. GetFor builds
 * a new renderer on every call and falls back to a DefaultNodeRenderer for unregistered types.
 * GetStyle caches whatever GetFor returns, so each style is built once until RecreateFor or
 * Register replaces it. The asynchronous helpers first resolve a node's type by its UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using TNT;

namespace Mosaik
{
    /// <summary>
    /// Manage creation of visuals for specific Mosaik Node types or as a default NodeView for all type.
    /// </summary>
    public static class NodeRenderer
    {
        /// <summary>
        /// Receives the fallback factory each time GetFor reaches the default path, before the
        /// instance is built.
        /// </summary>
        public static Action<Func<INodeRenderer>> OnAutoDiscoveredRenderer;

        public static Dictionary<string, Func<INodeRenderer>> RendererConstructor = new Dictionary<string, Func<INodeRenderer>>();
        private static readonly Dictionary<string, INodeStyle> CachedStyles = new Dictionary<string, INodeStyle>();

        public static void RecreateFor(string nodeType)
        {
			// Only default renderers are reset; registered custom renderers stay. GetFor builds a
			// new default but does not cache it, so the next GetStyle call stores it.
			if (CachedStyles.TryGetValue(nodeType, out var _ ))
			{
                if (CachedStyles[nodeType] is DefaultNodeRenderer)
				{
                    CachedStyles.Remove(nodeType);
                    RendererConstructor.Remove(nodeType);
                    GetFor(nodeType);
				}
			}
		}

        public static INodeRenderer GetFor(string nodeType)
        {
            // Rejects null, empty or whitespace-only names, and any name containing a space
            // character; tabs inside a name are not checked.
            if (string.IsNullOrWhiteSpace(nodeType))
            {
                throw new ArgumentException(T.t("Missing node type"), nameof(nodeType));
            }

            if (nodeType.Contains(" "))
            {
                throw new ArgumentException(T.t($"Invalid node type '{nodeType}'"), nameof(nodeType));
            }

            if (RendererConstructor.TryGetValue(nodeType, out var constructor))
            {
                return constructor();
            }

            // The schema's Key becomes the third constructor argument; without a schema, "UID" is
            // used.
            if (SchemaManager.TryGetNodeSchema(nodeType, out var schema))
            {
                var autoCreate = new Func<INodeRenderer>(()=>new DefaultNodeRenderer(
                    nodeType,
                    nodeType.InsertSpaceBeforeUpperCase(),
                    schema.Key
                ));
                OnAutoDiscoveredRenderer?.Invoke(autoCreate);
                var newOne = autoCreate();
                var _ = SearchRequest.FacetsTypesDefault.Concat(new[] { newOne.NodeType })
                    .Distinct()
                    .ToArray();
                return newOne;
            }
            else
            {
                var autoCreate = new Func<INodeRenderer>(()=>new DefaultNodeRenderer(
                    nodeType,
                    nodeType.InsertSpaceBeforeUpperCase(),
                    "UID"
                ));
                OnAutoDiscoveredRenderer?.Invoke(autoCreate);
                var newOne = autoCreate();
                var _ = SearchRequest.FacetsTypesDefault.Concat(new[] { newOne.NodeType })
                    .Distinct()
                    .ToArray();
                return newOne;
            }
        }

        /// <summary>
        /// Checks only registered factories, so a fallback type reports false even when it has a
        /// cached style.
        /// </summary>
        public static bool Exists(string nodeType)
        {
            return RendererConstructor.ContainsKey(nodeType);
        }

        public static string GetDisplayName(string nodeType) => GetStyle(nodeType).DisplayName;

        public static string GetDisplayName(Node node)
        {
            var style = GetStyle(node.Type);
            if (style is INodeCustomStyle nodeCustomStyle)
            {
                return nodeCustomStyle.GetDisplayName(node);
            }
            else
            {
                return style.DisplayName;
            }
        }

        public static INodeStyle GetStyle(string nodeType)
        {
            if (string.IsNullOrWhiteSpace(nodeType))
            {
                throw new ArgumentException(T.t("Null node type"), nameof(nodeType));
            }

            if (nodeType.Contains(" "))
            {
                throw new ArgumentException(T.t($"Invalid node type '{nodeType}'"), nameof(nodeType));
            }

            if (CachedStyles.TryGetValue(nodeType, out var style))
            {
                return style;
            }

            // The renderer instance itself is cached, so later calls return the same object.
            var renderer = GetFor(nodeType);
            CachedStyles[nodeType] = renderer;
            return renderer;
        }

        public static void Register(Func<INodeRenderer> componentConstructor)
        {
            // The factory runs once here to learn the type. Registering the same type again
            // replaces both entries.
            var rendererSample = componentConstructor();

            var nodeType = rendererSample.NodeType;
            RendererConstructor[nodeType] = componentConstructor;
            CachedStyles[nodeType] = rendererSample;
        }

        public static void GetNodeStyle(UID.UID128 nodeUID, Action<INodeStyle> onResult, Action onFailedToRetrieve = null)
        {
            Aggregated.GetNodeType(nodeUID, result => onResult(GetStyle(result)), onFailedToRetrieve);
        }

        public static Task<INodeStyle> GetNodeStyleAsync(UID.UID128 nodeUID)
        {
            // A failed type lookup faults the task with an exception.
            var tcs = new TaskCompletionSource<INodeStyle>();

            GetNodeStyle(nodeUID,
                view => tcs.SetResult(view),
                () => tcs.SetException(new Exception(T.t($"Unable to identify view for Node UID {nodeUID}"))));

            return tcs.Task;
        }

        private static string MakeSafeName(string name)
        {
            // Joins the pieces with hyphens, so "a b_c.d" becomes "a-b-c-d". Adjacent separators
            // leave empty pieces, so "a  b" becomes "a--b".
            return string.Join("-", name.Split(' ', '\t', '\n', '_', '.', ',', '/', '\\'));
        }
    }
}
