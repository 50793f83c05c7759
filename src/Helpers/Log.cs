using System;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    /// <summary>Writes failures to the browser console.</summary>
    public static class Log
    {
        public static void Exception(Exception ex) => console.error(ex?.ToString());
    }
}
