using System;
using System.Threading.Tasks;

namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>Runs an action once a task has finished well, without awaiting it.</summary>
    internal static class TaskThenExtensions
    {
        public static async void Then(this Task task, Action action)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                H5.Core.dom.console.error(e.ToString());
                return;
            }
            action();
        }
    }
}
