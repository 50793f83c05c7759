/*
 * Shows three small line charts of file indexing event counts (finished, pending and failed) over
 * the last 24 hours. Plotly is loaded first; then each chart is a deferred block that queries its
 * counter and then either builds a Plot or updates the Plot cached for its key. A background loop
 * refreshes every chart on a fixed interval until the stack is removed from the page.
 */
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Helpers;
using PlotlyH5;
using PlotlyH5.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.FrontEnd.Components
{
	public class FileIndexingMonitor : IComponent
	{
		private readonly IComponent _container;

		/// <summary>
		/// RefreshAsync runs only when the monitor is first rendered, because the whole monitor is
		/// deferred.
		/// </summary>
		public FileIndexingMonitor() => _container = UI.Defer(RefreshAsync).W(1).Grow();

		[SuppressMessage("Correctness", "MS001:AddAsync Should Be Run On Separate Called Method Or Contain ConfigureAwait(true)/ConfigureAwait(false)", Justification = "<Pending>")]
		[SuppressMessage("Minor Code Smell", "S6966:Awaitable method should be used", Justification = "FireAndForget is a helper method")]
		private static async Task<IComponent> RefreshAsync()
		{
			await ExternalLibraries.LoadPlotlyAsync();
			// Each key names its event counter and also gives the chart label: splitting
			// "Indexes/Finished Files" at the first slash shows "Finished Files".
			string[] arr = ["Indexes/Finished Files", "Indexes/Pending Files", "Indexes/Failed Files"];
			TimeSpan sinceTimespan = TimeSpan.FromHours(24.0);
			Dictionary<string, IDefer> dict = new Dictionary<string, IDefer>();
			Dictionary<string, Plot> dictPlots = new Dictionary<string, Plot>();
			var ret = UI.VStack();
			foreach (string key in arr)
			{
				TextBlock t = UI.TextBlock(key.Split(['/'], 2)[1]).WS().TextCenter().Secondary().Tiny().PB(4);
				IDefer y = UI.Defer(async () =>
				{
					long sinceMs = DateTimeOffset.UtcNow.Subtract(sinceTimespan).ToUnixTimeMilliseconds();
					// Asks for the last 24 hours, using Unix milliseconds. Only buckets with a
					// positive count are plotted, and their timestamps are converted to local time
					// for the x axis.
					double[][] source = await Maintenance.EventCounter(key, sinceMs, 100);
					var underTests = source.Where(d => d[1] > 0);
					IEnumerable<DateTime> time = underTests.Select(t => DateTimeOffset.FromUnixTimeMilliseconds((long)t[0]).DateTime.ToLocalTime());
					float[] y = underTests.Select(d => (float)d[1]).ToArray();
					Plot plot;
					// Plots are cached per key, so a refresh only swaps the trace data and keeps
					// the layout and config set when the chart was first built.
					if (dictPlots.TryGetValue(key, out plot))
					{
						plot.Update(Plot.traces(Traces.scatter(Scatter.x(time), Scatter.y([y]), Scatter.connectgaps(true), Scatter.line(Line.simplify(true)))));
					}
					else
					{
						plot = new Plot(Plot.traces(Traces.scatter(Scatter.x(time), Scatter.y([y]), Scatter.connectgaps(true), Scatter.line(Line.simplify(true)))), Plot.layout(Layout.autosize(true), Layout.margin(Margin.l(4), Margin.r(4), Margin.t(4), Margin.b(32), Margin.pad(4)), PlotlyConfig.Background(true), PlotlyConfig.PaperBackground(true), PlotlyConfig.Font(true), Layout.showlegend(false), Layout.xaxis(Xaxis.visible(false)), Layout.yaxis(Yaxis.zeroline(true), Yaxis.gridwidth(1), Yaxis.automargin(true))), FileIndexingMonitorPlot());
					}
					dictPlots[key] = plot;
					return UI.Raw(plot.Render());
				}).WS();
				dict[key] = y.H(150);
				ret.Add(t);
				ret.Add(y);
			}
			// Because sinceTimespan is 24 hours, the loop waits 20 seconds between refreshes.
			// Removing the stack cancels the token, which ends both the delay and the loop.
			CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
			Task.Run(async () =>
			{
				while (!cancellationTokenSource.IsCancellationRequested)
				{
					dict.Values.ToList().ForEach(v => v.Refresh());
					await Task.Delay(sinceTimespan < TimeSpan.FromMinutes(6.0) ? 5000 : 20000, cancellationTokenSource.Token);
				}
			}).FireAndForget();
			ret.WhenRemoved(cancellationTokenSource.Cancel);
			return ret;
		}

		public H5.Core.dom.HTMLElement Render() => _container.Render();

		/// <summary>
		/// Shared Plotly config: responsive, no logo, theme background colour, and a reduced mode
		/// bar. staticPlot defaults to false, which keeps the chart interactive.
		/// </summary>
		private static Box<IPlotProperty> FileIndexingMonitorPlot(bool staticPlot = false) => 
			Plot.config(PlotlyH5.Config.displaylogo(false), PlotlyH5.Config.responsive(true), PlotlyH5.Config.staticPlot(staticPlot), PlotlyH5.Config.setBackground(Tesserae.Color.EvalVar("var(--tss-default-background-color)")), PlotlyH5.Config.modeBarButtonsToRemove("sendDataToCloud", "editInChartStudio", "select2d", "lasso2d", "toggleSpikelines", "downloadImage", "autoScale2d", "resetScale2d", "hoverClosestCartesian", "hoverCompareCartesian"));
	}
}
