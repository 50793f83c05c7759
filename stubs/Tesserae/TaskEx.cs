// Stand-in for the Tesserae UI library: starts a task without awaiting it (errors are logged, not thrown).
using System.Threading.Tasks;

namespace Tesserae
{
    public static class TaskEx
    {
        public static void FireAndForget(Task task) => task.FireAndForget();
    }
}
