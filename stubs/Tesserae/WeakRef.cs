// Stand-in for the UI library's WeakRef<T>: a weak reference to a component (JS WeakRef semantics).
using System;

namespace Tesserae
{
    public sealed class WeakRef<T> where T : class
    {
        private readonly WeakReference<T> _target;
        public WeakRef(T target) { _target = new WeakReference<T>(target); }
        /// <summary>The target, or null once it was collected.</summary>
        public T Deref() => _target.TryGetTarget(out var t) ? t : null;
    }
}
