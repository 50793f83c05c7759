/*
 * Shows a stored node's file preview in a component that loads lazily and rebuilds after leaving
 * the page. The first Render creates a deferred view that fetches the node, renders its preview
 * and forwards the renderer's page number into PageNumber. The result is cached until the element
 * is removed from the document.
 */
using H5;
using Mosaik.API;
using Mosaik.Components.Nodes;
using Mosaik.Schema;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public sealed class FileView : IComponent
    {
        private readonly UID.UID128 _uid;
        private readonly string _initialSearchTerms;
        private readonly bool _enableHotkeys;
        private readonly SettableObservable<int> _pageObservable;
        private readonly bool _keepTitle;
        private _FileEntryRenderer _viewer = null!;
        private HTMLElement _rendered = null!;

        public FileView(UID.UID128 uid, string? query = null, bool enableHotkeys = true, bool keepTitle = true)
        {
            _uid = uid;
            _initialSearchTerms = query;
            _enableHotkeys = enableHotkeys;
            _pageObservable = new SettableObservable<int>();
            _keepTitle = keepTitle;
        }

        /// <summary>
        /// Emits values only after a render has created the renderer and that renderer reports page
        /// changes.
        /// </summary>
        public IObservable<int> PageNumber => _pageObservable; 

        public HTMLElement Render()
        {
            if (_rendered is null)
            {
                var defer = Defer(async () =>
                {
                    var node = await API.Nodes.GetAsync(_uid);
                    _viewer = new _FileEntryRenderer(false, false, _enableHotkeys);
                    _viewer.PageNumber.Observe(p => _pageObservable.Value = p);
                    var preview = await _viewer.PreviewAsync(node, initialSearchTerms: _initialSearchTerms);
                    // If the renderer yields no preview, an empty component is shown instead.
                    if (preview is null) return Empty();
                    var rendered = preview.Merge();
                    rendered.GrowBody();

                    // When keepTitle is false, the header is stripped from the merged preview.
                    if (!_keepTitle)
                        rendered.RemoveHeader();
                    return rendered;
                }).S();
                _rendered = defer.Render();
                // The removal watch is registered only after mounting, so the cache is cleared
                // only after a real attach and detach. The next Render then builds a fresh viewer.
                DomObserver.WhenMounted(_rendered, () =>
                {
                    // Ensure we always re-render the viewer when it's remounted
                    // The inner embedded viewer might be interacted with for some number of pages
                    // e.g. subcomments view on comments.
                    DomObserver.WhenRemoved(_rendered, () => { _rendered = null!; });
                });
            }

            return _rendered;
        }
    }
}
