/*
 * Supplies shared Plotly settings so that charts follow the Tesserae theme. It provides two plot
 * configs that hide the logo, resize with the container and trim the mode bar. It also provides
 * layout helpers for the plot background, the paper background and the font, each taking a
 * secondary flag that selects the secondary theme variables instead of the default ones.
 */
using PlotlyH5;
using Types = PlotlyH5.Types;
using static PlotlyH5.Config;
using static PlotlyH5.Font;
using static PlotlyH5.Layout;
using static PlotlyH5.Legend;
using static Tesserae.Color;

namespace Mosaik.Components
{
    public static class PlotlyConfig
    {
        /// <summary>
        /// Removes the selection, lasso, spike, autoscale, reset and hover-mode buttons but keeps
        /// zoom, pan and image export.
        /// </summary>
        public static Box<Types.IPlotProperty> Default2D(bool staticPlot = false)
        {
            return Plot.config(
                displaylogo(false),
                responsive(true),
                Config.staticPlot(staticPlot),
                setBackground(  EvalVar("var(--tss-default-background-color)")),
                modeBarButtonsToRemove(
                    "sendDataToCloud",
                    "editInChartStudio", "select2d", "lasso2d", "toggleSpikelines",
                "autoScale2d", "resetScale2d", "hoverClosestCartesian", "hoverCompareCartesian" )
            );
        }
        /// <summary>
        /// Removes the same buttons as Default2D, plus zoom, pan, zoom in, zoom out and image
        /// export.
        /// </summary>
        public static Box<Types.IPlotProperty> NoModeBar(bool staticPlot = false)
        {
            return Plot.config(
                displaylogo(false),
                responsive(true),
                Config.staticPlot(staticPlot),
                setBackground(  EvalVar("var(--tss-default-background-color)")),
                modeBarButtonsToRemove(
                    "sendDataToCloud",
                    "editInChartStudio", "zoom2d", "pan2d",  "zoomIn2d", "zoomOut2d",  "toImage",
                    "select2d", "lasso2d", "toggleSpikelines",
                    "autoScale2d", "resetScale2d", "hoverClosestCartesian", "hoverCompareCartesian" )
            );
        }
        
        public static Box<Types.ILayoutProperty> Background(bool secondary = false)
        {
            return Layout.plotBgcolor(EvalVar(secondary ? "var(--tss-secondary-background-color)" : "var(--tss-default-background-color)"));
        }

        public static Box<Types.ILayoutProperty> Font(bool secondary = false)
        {
            return Layout.font
            (
                family("Inter"),
                color(EvalVar(secondary ? "var(--tss-secondary-foreground-color)" : "var(--tss-default-foreground-color)"))
            );
        }
        
        public static Box<Types.ILayoutProperty> PaperBackground(bool secondary = false)
        {
            return Layout.paperBgcolor(EvalVar(secondary ? "var(--tss-secondary-background-color)" : "var(--tss-default-background-color)"));
        }
    }
}
