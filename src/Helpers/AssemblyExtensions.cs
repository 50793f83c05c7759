using System.Reflection;

namespace Mosaik.Helpers
{
    public static class AssemblyExtensions
    {
        /// <summary>The assembly's informational version (the build's version text), else its version number.</summary>
        public static string GetVersion(this Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            return string.IsNullOrEmpty(info) ? assembly.GetName().Version?.ToString() : info;
        }
    }
}
