// Stand-in for the Tesserae UI library: task helpers (run without awaiting, a done task, a component as a task, awaiting several).
using System;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public static class TaskExtensions
    {
        public static Task Completed => Task.CompletedTask;

        // Lets the task run on; a failure is written to the console instead of being lost.
        public static async void FireAndForget(this Task task)
        {
            if (task == null) return;
            try
            {
                await task;
            }
            catch (Exception e)
            {
                console.error(e.ToString());
            }
        }

        public static Task<IComponent> AsTask(this IComponent component) => Task.FromResult(component);

        public static async Task<(T1, T2)> WhenAll<T1, T2>(Task<T1> t1, Task<T2> t2)
        {
            await Task.WhenAll(t1, t2);
            return (t1.Result, t2.Result);
        }

        public static async Task<(T1, T2, T3)> WhenAll<T1, T2, T3>(Task<T1> t1, Task<T2> t2, Task<T3> t3)
        {
            await Task.WhenAll(t1, t2, t3);
            return (t1.Result, t2.Result, t3.Result);
        }

        public static async Task<(T1, T2, T3, T4)> WhenAll<T1, T2, T3, T4>(Task<T1> t1, Task<T2> t2, Task<T3> t3, Task<T4> t4)
        {
            await Task.WhenAll(t1, t2, t3, t4);
            return (t1.Result, t2.Result, t3.Result, t4.Result);
        }

        public static async Task<(T1, T2, T3, T4, T5)> WhenAll<T1, T2, T3, T4, T5>(Task<T1> t1, Task<T2> t2, Task<T3> t3, Task<T4> t4, Task<T5> t5)
        {
            await Task.WhenAll(t1, t2, t3, t4, t5);
            return (t1.Result, t2.Result, t3.Result, t4.Result, t5.Result);
        }
    }
}
