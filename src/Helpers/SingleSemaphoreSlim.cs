using System.Threading;
using System.Threading.Tasks;

namespace Mosaik.Helpers
{
    /// <summary>Lets one caller at a time through: WaitAsync waits for the one before to Release.</summary>
    public sealed class SingleSemaphoreSlim
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public Task WaitAsync() => _semaphore.WaitAsync();

        public void Release() => _semaphore.Release();
    }
}
