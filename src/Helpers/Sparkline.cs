/*
 * Draws a line chart into an SVG element by calling the global JavaScript `sparkline` function
 * with the data and an options object. Setters record the data, colours and behaviour, and each
 * one returns the instance so calls can be chained. `Render` builds the container, a style element
 * and the SVG, draws once, and redraws whenever the container is resized. `AsBackgroundOf` lays a
 * faint, non-interactive chart along the bottom of another component.
 */
using Mosaik.FrontEnd;
using System;
using Tesserae;
using static H5.Core.dom;
using H5.Core;

namespace Mosaik.Helpers
{
    public class Sparkline
    {
        public static IComponent AsBackgroundOf(IComponent component, double[] counts)
        {
            // With fewer than two counts, the component is returned as it is, without a wrapper.
            if (counts.Length < 2)
                return component;

            // A `double[]` does not match the `float[]` overload, so the `object` overload
            // receives the counts.
            var sparkline = new Sparkline();
            sparkline.SetData(counts);
            var elem = sparkline.Render();

            // The chart is anchored to a 64px strip along the bottom of the wrapper. The width
            // subtracts 1rem to cover the 0.5rem margin on each side. Very low opacity and
            // disabled pointer events keep it behind the content without catching clicks.
            elem.style.width = $"calc(100% - 1rem)";
            elem.style.height = "64px";
            elem.style.position = "absolute";
            elem.style.margin = "0.5rem";
            elem.style.top = "auto";
            elem.style.bottom = "0";
            elem.style.left = "0";
            elem.style.right = "0";
            elem.style.opacity = "0.06";
            elem.style.pointerEvents = "none";

            if (UI.Theme.IsDark)
            {
                // Under the dark theme, the chart's colours are inverted.
                elem.style.filter = "invert(1)";
            }

            var wrapper = UI.DIV(
                component.Render(),
                elem
            );
            // Relative positioning makes the wrapper the reference box for the chart's absolute
            // placement.
            wrapper.style.position = "relative";
            return UI.Raw(wrapper);
        }

		/// <summary>
		/// As an object literal, `Options` reaches the JavaScript call as a plain object whose
		/// fields are read directly as sparkline options.
		/// </summary>
		[H5.ObjectLiteral]
		class Options {
			public Func<object, float> fetch;
			public Action<object, object> onmousemove;
			public Action<object> onmouseout;
			public float spotRadius;
			public float cursorWidth;
			public bool interactive;
		}

		/// <summary>
		/// The data is stored untyped so any array shape can be passed through to the JavaScript
		/// function.
		/// </summary>
		object _Data;
		/// <summary>
		/// This value is written as the SVG `stroke-width` attribute on every redraw.
		/// </summary>
		float _StrokeWidth = 1;
		H5.Core.dom.Element _Svg;
		H5.Core.dom.HTMLElement _Div;
		readonly Options _Options = new Options();

		string _LineStroke;
		string _LineFill;
		string _CursorStroke;
		string _SpotFill;

		public Sparkline SetData(float[] data)
		{
			_Data = data;
			return this;
		}

		public Sparkline SetData(object data)
		{
			_Data = data;
			return this;
		}

		
		public Sparkline StrokeWidth(
			float width
		)
		{
			_StrokeWidth = width;
			return this;
		}

		public Sparkline SpotRadius(
		    float radius
		)
		{
			_Options.spotRadius = radius;
			return this;
		}

		public Sparkline CursorWidth(
		    float width
		)
		{
			_Options.cursorWidth = width;
			return this;
		}

		public Sparkline Interactive(
			bool interactive
		)
		{
			_Options.interactive = interactive;
			return this;
		}

		public Sparkline Fetch(
			Func<object, float> fetchFunc
		)
		{
			_Options.fetch = fetchFunc;
			return this;
		}

		public Sparkline OnHover(
			Action<object, object> onHover
		)
		{
			_Options.onmousemove = onHover;
			return this;
		}

		public Sparkline OnUnHover(
		    Action<object> onUnHover
		)
		{
			_Options.onmouseout = onUnHover;
			return this;
		}

		public Sparkline LineStroke(string stroke)
		{
			_LineStroke = stroke;
			return this;
		}

		public Sparkline LineFill(string fill)
		{
			_LineFill = fill;
			return this;
		}

		public Sparkline CursorStroke(string stroke)
		{
			_CursorStroke = stroke;
			return this;
		}

		public Sparkline SpotFill(string fill)
		{
			_SpotFill = fill;
			return this;
		}

		public H5.Core.dom.HTMLElement Render()
		{
			var container = UI.DIV();
			container.style.width = "100%";
			container.style.height = "100%";
			_Div = container;

			// styling

			var style = H5.Core.dom.document.createElement("style") as H5.Core.dom.HTMLStyleElement;
			style.type = "text/css";

			// A CSS rule is added only for each colour that was set, so unset colours keep
			// whatever styling the sparkline classes already have.
			if (!String.IsNullOrEmpty(_LineStroke))
				style.innerText += $" .sparkline--line{{stroke : {_LineStroke} }}\r\n";

			if (!String.IsNullOrEmpty(_LineFill))
				style.innerText += $" .sparkline--fill{{fill : {_LineFill} }}\r\n";

			if (!String.IsNullOrEmpty(_CursorStroke))
				style.innerText += $" .sparkline--cursor{{stroke : {_CursorStroke} }}\r\n";

			if (!String.IsNullOrEmpty(_SpotFill))
				style.innerText += $" .sparkline--spot{{fill : {_SpotFill} }}\r\n";

			container.appendChild(style);

			// svg
			var svg = H5.Core.dom.document.createElementNS("http://www.w3.org/2000/svg", "svg");
			svg.setAttribute("class", "sparkline");
			_Div.appendChild(svg);

			_Svg = svg;

			// This first draw does nothing while the container has zero width or height, for
			// example before layout. The resize observer draws once a real size appears.
			OnResize();

			// listener
			var resizeObserver = new ResizeObserver();
			resizeObserver.Observe(container);
			resizeObserver.OnResize = OnResize;

			return container;
		}

		void OnResize()
		{
			var rect = (ClientRect)_Div.getBoundingClientRect();

			if (rect.width != 0 && rect.height != 0)
			{
				var el = _Svg;
				el.setAttribute("width", rect.width.ToString());
				el.setAttribute("height", rect.height.ToString());
				// Width, height and stroke width are refreshed from the current box before every
				// redraw.
				el.setAttribute("stroke-width", _StrokeWidth.ToString());

				var options = _Options;
				var data = _Data;

				// The inline script refers to `el`, `data` and `options` by name, so these locals
				// must keep exactly those names.
				H5.Script.Write("sparkline.sparkline(el,data,options)");
			}
		}
	}
}
