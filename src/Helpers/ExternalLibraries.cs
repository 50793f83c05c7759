using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using H5;

namespace Mosaik.Helpers
{
    /// <summary>
    /// Loads the page's JS libraries on first use. Each is the npm package's browser build served from
    /// ./node_modules; when the page already has the library's global, nothing is fetched.
    /// </summary>
    public static class ExternalLibraries
    {
        private static readonly Dictionary<string, Task> _loading = new Dictionary<string, Task>();

        public static Task Load2DForceGraphAsync() => Load("ForceGraph", "./node_modules/force-graph/dist/force-graph.min.js");
        public static Task LoadFullCalendarAsync() => Load("FullCalendar", "./node_modules/fullcalendar/index.global.min.js");
        public static Task LoadLeaderLineAsync() => Load("LeaderLine", "./node_modules/leader-line/leader-line.min.js");
        public static Task LoadMarkdownRenderer() => Load("markdownit", "./node_modules/markdown-it/dist/markdown-it.min.js");
        public static Task LoadPlotlyAsync() => Load("Plotly", "./node_modules/plotly.js-dist-min/plotly.min.js");
        public static Task LoadPurify() => Load("DOMPurify", "./node_modules/dompurify/dist/purify.min.js");
        public static Task LoadShowdown() => Load("showdown", "./node_modules/showdown/dist/showdown.min.js");
        public static Task LoadZipAsync() => Load("zip", "./node_modules/@zip.js/zip.js/dist/zip.min.js");
        public static Task LoadPdfAsync() => Load("pdfjsLib", "./node_modules/pdfjs-dist/build/pdf.min.mjs", isModule: true);

        /// <summary>Loads the script at <paramref name="src"/> once, unless window[<paramref name="global"/>] is already defined.</summary>
        public static Task Load(string global, string src, bool isModule = false)
        {
            if (Script.Write<bool>("typeof globalThis[{0}] !== 'undefined'", global)) return Task.CompletedTask;
            if (!isModule) return Tesserae.Require.LoadScriptAsync(src);
            lock (_loading)
            {
                if (_loading.TryGetValue(src, out var pending) && !pending.IsFaulted) return pending;
                var tcs = new TaskCompletionSource<bool>();
                Action onLoad = () => tcs.TrySetResult(true);
                Action<string> onError = e => tcs.TrySetException(new Exception("Failed to load " + src + ": " + e));
                // An ES module build has no global of its own: its exports become the global.
                Script.Write("import(new URL({1}, document.baseURI).href).then(m => { globalThis[{0}] = m; {2}(); }, e => {3}(String(e)))", global, src, onLoad, onError);
                _loading[src] = tcs.Task;
                return tcs.Task;
            }
        }
    }
}
