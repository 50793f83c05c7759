using H5;

namespace Mosaik
{
    /// <summary>Ready-made toast messages in the "type;message" form that the app shows (see DefaultRouting.TryToastAToastString).</summary>
    public static class ToastPackets
    {
        public static ToastPacket SchedulerNotRunning()
            => new ToastPacket("w", TNT.T.t("The background scheduler of the workspace is not running: new data will not be processed until it is restarted."));

        public sealed class ToastPacket
        {
            private readonly string _type;
            private readonly string _message;

            public ToastPacket(string type, string message)
            {
                _type = type;
                _message = message;
            }

            public override string ToString() => _type + ";" + Script.Write<string>("encodeURIComponent({0})", _message);

            /// <summary>Shows the toast in this window.</summary>
            public void Send() => App.DefaultRouting.TryToastAToastString(ToString());
        }
    }
}
