using System;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.API
{
    /// <summary>
    /// Saves one settings object of the server: each update reads the current value, applies the change and
    /// writes it back. Updates run one after another, so quick changes never overwrite each other.
    /// </summary>
    public sealed class SettingSaver<T> where T : class
    {
        private readonly Func<Task<T>> _load;
        private readonly Func<T, Task> _save;
        private Task _last = Task.CompletedTask;

        public SettingSaver(Func<Task<T>> load, Func<T, Task> save)
        {
            _load = load;
            _save = save;
        }

        /// <summary>Applies <paramref name="change"/> and saves in the background; <paramref name="onSaved"/> runs once saved.</summary>
        public void Update(Action<T> change, Action onSaved = null)
        {
            UpdateAsync(change).ContinueWith(t =>
            {
                if (t.IsFaulted) Tesserae.UI.Toast().Error(TNT.T.t("Failed to save settings"));
                else onSaved?.Invoke();
            }).FireAndForget();
        }

        public Task UpdateAsync(Action<T> change)
        {
            lock (this)
            {
                var previous = _last;
                _last = RunAsync(previous, change);
                return _last;
            }
        }

        private async Task RunAsync(Task previous, Action<T> change)
        {
            try { await previous; } catch { /* an earlier failed save does not stop this one */ }
            var current = await _load();
            change(current);
            await _save(current);
        }
    }
}
