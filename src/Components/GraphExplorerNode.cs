/*
 * Holds one node of the explorer graph for the 2D force-graph helper through INode2D, with labels,
 * colour, size, visibility and screen position.
 */
using Mosaik.Components;
using Mosaik.Helpers.JS.ForceGraph.Graph2D;

namespace Mosaik.Components
{
    public class GraphExplorerNode : INode2D
    {
        /// <summary>
        /// Each set also writes the opposite value to draggable, so setting true gives draggable
        /// false; a direct write to the public draggable field can undo that pairing.
        /// </summary>
        public bool FadedOut
        {
            get { return _fadedOut; }
            set
            {
                draggable = !value;
                _fadedOut = value;
            }
        }

        public string Color;
        public bool draggable = true;
        public string Label;
        public string ShortLabel;
        public int EdgeCount;
        public bool JustAddedForZoom = false;
        public float radius;
        public bool Hidden = false;

        public string _cachedNodeIconFont;
        public string _cachedNodeIcon;

        public int screenX;
        public int screenY;
        private bool _fadedOut = false;

        public string NodeType;
        public string Icon;
    }
}
