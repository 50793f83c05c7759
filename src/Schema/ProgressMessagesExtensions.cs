/*
 * Turns a progress message into text for the user. ModelDownload and SCRCPY_STARTING get fixed
 * phrases passed through TNT.T.t. Every other member falls back to its own name run through
 * InsertSpaceBeforeUpperCase, which is not passed to T.t.
 */
namespace Mosaik.Schema
{
    public static class ProgressMessagesExtensions
    {
        /// <summary>What the user is told a job is doing.</summary>
        public static string Description(this ProgressMessages message)
        {
            switch (message)
            {
                case ProgressMessages.ModelDownload: return TNT.T.t("Downloading AI model");
                case ProgressMessages.SCRCPY_STARTING: return TNT.T.t("Starting screen mirroring");
                default: return message.ToString().InsertSpaceBeforeUpperCase();
            }
        }
    }
}
