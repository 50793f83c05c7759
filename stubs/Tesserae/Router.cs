// Stand-in for the Tesserae UI library: the hash router ("#/path/:param?query"), over the browser's location and history.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public static class Router
    {
        public delegate string TransformRoute(string url);

        private sealed class Route
        {
            public string[] Segments;
            public Func<Parameters, bool> Action;
        }

        private static readonly List<Route> _routes = new List<Route>();
        private static readonly List<TransformRoute> _transforms = new List<TransformRoute>();
        private static readonly List<Func<string, bool>> _willNavigate = new List<Func<string, bool>>();
        private static Action<Parameters> _notMatched;
        private static event Action<string, string> _navigated;
        private static string _currentUrl;
        private static bool _initialized;

        public static void Register(string path, Action<Parameters> action) => Register(path, p => { action(p); return true; });

        // A route whose action returns false leaves the current route (and its address) as they were.
        public static void Register(string path, Func<Parameters, bool> action)
        {
            var segments = SplitPath(path);
            _routes.RemoveAll(r => r.Segments.SequenceEqual(segments, StringComparer.OrdinalIgnoreCase));
            _routes.Add(new Route { Segments = segments, Action = action });
        }

        public static void OnNotMatched(Action<Parameters> action) => _notMatched = action;

        public static void OnNavigated(Action<string, string> action) => _navigated += action;

        // A handler returning false cancels the navigation.
        public static void OnWíllNavigate(Func<string, bool> handler) => _willNavigate.Add(handler);

        public static void OnTransformRoutes(TransformRoute transform) => _transforms.Add(transform);

        // Starts following address changes made by links, the back and forward buttons, or typing.
        public static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            window.addEventListener("hashchange", (Action)OnHashChanged);
        }

        private static void OnHashChanged()
        {
            var hash = CurrentHash();
            if (hash == _currentUrl) return;
            Match(hash);
        }

        // A silent navigation does not ask the will-navigate handlers first. addToHistory is another name for
        // pushOntoHistory, and historyAction: HistoryAction.Replace another way to say replace.
        public static void Navigate(string path, bool reload = false, bool replace = false, bool pushOntoHistory = true, bool silent = false, bool addToHistory = true, HistoryAction historyAction = HistoryAction.Push)
        {
            replace |= historyAction == HistoryAction.Replace;
            pushOntoHistory &= addToHistory;
            var url = HashOf(path);
            if (!silent)
                foreach (var handler in _willNavigate.ToArray())
                    if (!handler(path)) return;

            if (url == CurrentHash() && url == _currentUrl)
            {
                if (reload) Match(url);
                return;
            }

            SetAddress(url, push: !replace && pushOntoHistory && url != CurrentHash());
            // As on a hash change, the route runs once the browser is back in its loop; a Replace to this
            // same address before then (or another navigation) leaves the page as it is.
            window.setTimeout(_ => { if (CurrentHash() == url && _currentUrl != url) Match(url); }, 0);
        }

        // Changes the address (same history entry) without running a route.
        public static void Replace(string path)
        {
            _currentUrl = HashOf(path);
            SetAddress(_currentUrl, push: false);
        }

        // Changes the address (new history entry) without running a route.
        public static void Push(string path)
        {
            _currentUrl = HashOf(path);
            SetAddress(_currentUrl, push: true);
        }

        public static void ForceMatchCurrent() => Match(CurrentHash());

        // Runs onDone, by default drawing the current route again.
        public static void Refresh(Action onDone = null) => (onDone ?? ForceMatchCurrent)();

        // Rewrites the query part of the address in place; no route runs.
        public static void ReplaceQueryParameters(Func<Parameters, Parameters> replace)
        {
            var hash = CurrentHash();
            var (path, query) = SplitQuery(hash);
            var parameters = replace(ParseQuery(query)) ?? new Parameters();
            var q = parameters.ToQueryString();
            var url = q.Length > 0 ? path + "?" + q : path;
            if (_currentUrl == hash) _currentUrl = url;
            SetAddress(url, push: false);
        }

        private static void Match(string url)
        {
            H5.BrowserSynchronizationContext.EnsureCurrent();
            foreach (var transform in _transforms) url = transform(url) ?? url;

            var previous = _currentUrl;
            var (path, query) = SplitQuery(url);
            var segments = SplitPath(path);
            var parameters = ParseQuery(query);

            foreach (var route in _routes)
            {
                if (!TryMatch(route.Segments, segments, parameters)) continue;
                _currentUrl = url;
                if (!route.Action(parameters))
                {
                    _currentUrl = previous;
                    if (previous != null) SetAddress(previous, push: false);
                    return;
                }
                _navigated?.Invoke(url, previous);
                return;
            }

            _currentUrl = url;
            _notMatched?.Invoke(parameters);
        }

        private static bool TryMatch(string[] pattern, string[] segments, Parameters parameters)
        {
            if (pattern.Length != segments.Length) return false;
            var found = new Dictionary<string, string>();
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i].StartsWith(":")) found[pattern[i].Substring(1)] = Uri.UnescapeDataString(segments[i]);
                else if (!string.Equals(pattern[i], segments[i], StringComparison.OrdinalIgnoreCase)) return false;
            }
            foreach (var kv in found) parameters.With(kv.Key, kv.Value);
            return true;
        }

        private static string[] SplitPath(string path)
        {
            path = (path ?? "").TrimStart('#');
            var q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static (string path, string query) SplitQuery(string url)
        {
            var q = url.IndexOf('?');
            return q < 0 ? (url, "") : (url.Substring(0, q), url.Substring(q + 1));
        }

        private static Parameters ParseQuery(string query)
        {
            var parameters = new Parameters();
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                var value = eq < 0 ? "" : pair.Substring(eq + 1);
                parameters.With(Decode(key), Decode(value));
            }
            return parameters;
        }

        private static string Decode(string s)
        {
            try { return Uri.UnescapeDataString(s); }
            catch { return s; }
        }

        // "#/a?b", "/a", "https://host/page#/a" all become "#/a..."
        private static string HashOf(string path)
        {
            path ??= "";
            var i = path.IndexOf('#');
            if (i >= 0) return path.Substring(i);
            return "#" + (path.StartsWith("/") ? path : "/" + path);
        }

        private static string CurrentHash()
        {
            var hash = window.location.hash ?? "";
            return hash.Length == 0 ? "#/" : hash;
        }

        private static void SetAddress(string url, bool push)
        {
            if (push) window.history.pushState(null, "", url);
            else window.history.replaceState(null, "", url);
        }
    }

    public enum HistoryAction { Push, Replace }
}
