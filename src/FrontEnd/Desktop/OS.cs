using H5;

namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>
    /// The OS where the app is running
    /// </summary>
    [Enum(Emit.StringName)]
    public enum OS
    {
        /// <summary>
        /// Emit.StringName makes each member appear as its name string in JavaScript, so renaming a
        /// member changes the emitted value.
        /// </summary>
        Windows,
        MacOS,
        Linux
    }
}
