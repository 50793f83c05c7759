// Stand-in for the PlotlyH5 bindings: typed builders for plotly.js figures that draw with the
// plotly.js library loaded on the page (global Plotly).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using H5.Core;
using PlotlyH5.Types;

namespace PlotlyH5.Types
{
    public interface IPlotProperty { }
    public interface ITracesProperty { }
    public interface IScatterProperty { }
    public interface ILineProperty { }
    public interface ILayoutProperty { }
    public interface IMarginProperty { }
    public interface IXaxisProperty { }
    public interface IYaxisProperty { }
    public interface IFontProperty { }
    public interface ILegendProperty { }
    public interface IConfigProperty { }
}

namespace PlotlyH5
{
    /// <summary>One property of a plotly figure: a name and its value (a value, or nested properties).</summary>
    public sealed class Box<T>
    {
        public string Name { get; }
        public object Value { get; }
        public Box(string name, object value) { Name = name; Value = value; }

        internal static Dictionary<string, object> ToObject(IEnumerable<Box<T>> props)
        {
            var o = new Dictionary<string, object>();
            foreach (var p in props) o[p.Name] = p.Value;
            return o;
        }
    }

    public sealed class Plot
    {
        private readonly Dictionary<string, object> _figure = new Dictionary<string, object>();
        private dom.HTMLDivElement _div;

        public Plot(params Box<IPlotProperty>[] props) { Set(props); }

        public static Box<IPlotProperty> traces(params Box<ITracesProperty>[] traces) => new Box<IPlotProperty>("data", traces.Select(t => t.Value).ToArray());
        public static Box<IPlotProperty> layout(params Box<ILayoutProperty>[] props) => new Box<IPlotProperty>("layout", Box<ILayoutProperty>.ToObject(props));
        public static Box<IPlotProperty> config(params Box<IConfigProperty>[] props) => new Box<IPlotProperty>("config", Box<IConfigProperty>.ToObject(props));

        private void Set(Box<IPlotProperty>[] props)
        {
            foreach (var p in props) _figure[p.Name] = p.Value;
        }

        public void Update(params Box<IPlotProperty>[] props)
        {
            Set(props);
            if (_div != null) Draw("react");
        }

        public dom.HTMLElement Render()
        {
            if (_div == null)
            {
                _div = (dom.HTMLDivElement)dom.document.createElement("div");
                _div.style.width = "100%";
                _div.style.height = "100%";
                Draw("newPlot");
            }
            return _div;
        }

        private void Draw(string method)
        {
            var json = JsonSerializer.Serialize(_figure);
            H5.Script.Write("(function(el, f){ if (typeof Plotly !== 'undefined') Plotly[{2}](el, f.data || [], f.layout || {}, f.config || {}); })({0}, JSON.parse({1}))", _div, json, method);
        }
    }

    public static class Traces
    {
        public static Box<ITracesProperty> scatter(params Box<IScatterProperty>[] props)
        {
            var o = Box<IScatterProperty>.ToObject(props);
            o["type"] = "scatter";
            return new Box<ITracesProperty>("scatter", o);
        }
    }

    public static class Scatter
    {
        public static Box<IScatterProperty> x(IEnumerable<DateTime> values) => new Box<IScatterProperty>("x", values.Select(v => v.ToString("yyyy-MM-dd HH:mm:ss")).ToArray());
        public static Box<IScatterProperty> y(params float[][] values) => new Box<IScatterProperty>("y", values.Length == 1 ? (object)values[0] : values);
        public static Box<IScatterProperty> connectgaps(bool value) => new Box<IScatterProperty>("connectgaps", value);
        public static Box<IScatterProperty> line(params Box<ILineProperty>[] props) => new Box<IScatterProperty>("line", Box<ILineProperty>.ToObject(props));
    }

    public static class Line
    {
        public static Box<ILineProperty> simplify(bool value) => new Box<ILineProperty>("simplify", value);
    }

    public static class Layout
    {
        public static Box<ILayoutProperty> autosize(bool value) => new Box<ILayoutProperty>("autosize", value);
        public static Box<ILayoutProperty> showlegend(bool value) => new Box<ILayoutProperty>("showlegend", value);
        public static Box<ILayoutProperty> margin(params Box<IMarginProperty>[] props) => new Box<ILayoutProperty>("margin", Box<IMarginProperty>.ToObject(props));
        public static Box<ILayoutProperty> xaxis(params Box<IXaxisProperty>[] props) => new Box<ILayoutProperty>("xaxis", Box<IXaxisProperty>.ToObject(props));
        public static Box<ILayoutProperty> yaxis(params Box<IYaxisProperty>[] props) => new Box<ILayoutProperty>("yaxis", Box<IYaxisProperty>.ToObject(props));
        public static Box<ILayoutProperty> font(params Box<IFontProperty>[] props) => new Box<ILayoutProperty>("font", Box<IFontProperty>.ToObject(props));
        public static Box<ILayoutProperty> plotBgcolor(string color) => new Box<ILayoutProperty>("plot_bgcolor", color);
        public static Box<ILayoutProperty> paperBgcolor(string color) => new Box<ILayoutProperty>("paper_bgcolor", color);
    }

    public static class Margin
    {
        public static Box<IMarginProperty> l(int value) => new Box<IMarginProperty>("l", value);
        public static Box<IMarginProperty> r(int value) => new Box<IMarginProperty>("r", value);
        public static Box<IMarginProperty> t(int value) => new Box<IMarginProperty>("t", value);
        public static Box<IMarginProperty> b(int value) => new Box<IMarginProperty>("b", value);
        public static Box<IMarginProperty> pad(int value) => new Box<IMarginProperty>("pad", value);
    }

    public static class Xaxis
    {
        public static Box<IXaxisProperty> visible(bool value) => new Box<IXaxisProperty>("visible", value);
    }

    public static class Yaxis
    {
        public static Box<IYaxisProperty> zeroline(bool value) => new Box<IYaxisProperty>("zeroline", value);
        public static Box<IYaxisProperty> gridwidth(int value) => new Box<IYaxisProperty>("gridwidth", value);
        public static Box<IYaxisProperty> automargin(bool value) => new Box<IYaxisProperty>("automargin", value);
    }

    public static class Font
    {
        public static Box<IFontProperty> family(string value) => new Box<IFontProperty>("family", value);
        public static Box<IFontProperty> color(string value) => new Box<IFontProperty>("color", value);
    }

    /// <summary>
    /// plotly.js gives layout.legend its own attributes, such as orientation and x/y position, but
    /// this stub has no members here and Layout has no legend entry, so no legend settings can be
    /// passed.
    /// </summary>
    public static class Legend { }

    public static class Config
    {
        public static Box<IConfigProperty> displaylogo(bool value) => new Box<IConfigProperty>("displaylogo", value);
        public static Box<IConfigProperty> responsive(bool value) => new Box<IConfigProperty>("responsive", value);
        public static Box<IConfigProperty> staticPlot(bool value) => new Box<IConfigProperty>("staticPlot", value);
        public static Box<IConfigProperty> setBackground(string color) => new Box<IConfigProperty>("setBackground", color);
        public static Box<IConfigProperty> modeBarButtonsToRemove(params string[] buttons) => new Box<IConfigProperty>("modeBarButtonsToRemove", buttons);
    }
}
