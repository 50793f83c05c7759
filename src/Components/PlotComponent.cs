/*
 * Wraps a Plotly plot so updates can be requested before the plot exists on the page. Until the
 * first Render, Update queues each call, then Render builds the raw wrapper once, replays the
 * queue in order and drops it. Later updates go straight to the plot.
 */
using System.Collections.Generic;
using static H5.Core.dom;
using Newtonsoft.Json;
using PlotlyH5;
using PlotlyH5.Types;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components
{
    /// <summary>
    /// Wraps a plotly plot into a Tesserae Component.
    /// </summary>
    public class PlotComponent : IComponent
    {
        private readonly Plot _plot;
        private Raw _raw;
        private List<System.Action> _actions;
        
        /// <summary>
        /// Creates the plot.
        /// </summary>
        /// <param name="plot">The plotly plot</param>
        public PlotComponent(Plot plot)
        {
            _plot = plot;
        }

        public void Update(params Box<IPlotProperty>[] props)
        {
            if (_raw == null)
            {
                _actions = _actions ?? new List<System.Action>();
                // The lambda captures this call's props, so queued updates keep their own
                // arguments.
                _actions.Add(() => _plot.Update(props));
                return;
            }

            _plot.Update(props);
        }
        
        /// <inheritdoc />
        public HTMLElement Render()
        {
            // Built only on the first call; later renders reuse the same wrapper.
            _raw = _raw ?? Raw(_plot.Render());

            if (_actions != null)
            {
                foreach (System.Action action in _actions)
                {
                    action();
                }

                // Clearing the queue keeps the updates from being replayed on a later Render.
                _actions = null;
            }
            return _raw.Render();
        }
    }
}
