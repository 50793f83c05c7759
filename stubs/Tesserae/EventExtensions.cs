// Stand-in for the Tesserae UI library: e.StopEvent() on an event, as UI.StopEvent(e).
using static H5.Core.dom;

namespace Tesserae
{
    public static class EventExtensions
    {
        public static void StopEvent(this Event e) => UI.StopEvent(e);
    }
}
