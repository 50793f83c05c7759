// Stand-in for the Tesserae UI library: loads a JS file into the page with a <script> tag; each address is loaded once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public static class Require
    {
        private static readonly Dictionary<string, Task> Loaded = new Dictionary<string, Task>();

        public static Task LoadScriptAsync(string url)
        {
            if (Loaded.TryGetValue(url, out var existing)) return existing;
            var tcs = new TaskCompletionSource<bool>();
            var script = document.createElement("script");
            script.setAttribute("src", url);
            script.addEventListener("load", () => tcs.TrySetResult(true));
            script.addEventListener("error", () =>
            {
                Loaded.Remove(url);
                tcs.TrySetException(new Exception("Failed to load script " + url));
            });
            document.head.appendChild(script);
            Loaded[url] = tcs.Task;
            return tcs.Task;
        }
    }
}
