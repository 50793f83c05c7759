/*
 * Registers the frontend handlers for five socket message types: navigate, toast, user-storage
 * update, progress status and upgrade. Each handler gets the raw message string, runs inside a
 * try/catch, and logs the message to the console when the work fails instead of throwing.
 */
using H5;
using static H5.Core.dom;
using Mosaik;
using Mosaik.FrontEnd.AppSystem;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Components;
using Mosaik.Schema;
using Newtonsoft.Json;
using UID;
using Tesserae;
using Mosaik.Core.Shared;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>
        /// Handles the messages sent from the backend to the frontend via websockets
        /// </summary>
        static void PrepareSocket()
        {
            // The raw message string is the navigation target.
            Tesserae.Components.Socket.Handlers[Tesserae.Components.SocketMsgType.NAVIGATE] = msg => {
                try
                {
                    // navigate
                    Router.Navigate(msg, false);
                }
                catch
                {
                    console.error("failed to deserialize message status SocketMsgType.NAVIGATE: " + msg);
                }
            
            };

            // The raw string is passed on to the toast helper unparsed.
            Tesserae.Components.Socket.Handlers[Tesserae.Components.SocketMsgType.TOAST] = msg => {
                try
                {
                    // view confirmation
                    DefaultRouting.TryToastAToastString(msg);
                }
                catch
                {
                    console.error("failed to deserialize message status SocketMsgType.TOAST: " + msg);
                }
            };

            Tesserae.Components.Socket.Handlers[Tesserae.Components.SocketMsgType.USER_STORAGE_UPDATE] = msg => {
                try
                {
                    // The payload is JSON with a Key and a Value; a null Value means the key was
                    // removed on the backend, so the local copy is removed too.
                    var parsed = JsonConvert.DeserializeObject<Mosaik.Schema.UserDataUpdate>(msg);
                    if(parsed.Value == null)
                    {
                        UserStorage.ReceivedRemove(parsed.Key);
                    }
                    else
                    {
                        UserStorage.ReceivedUpdate(parsed.Key, parsed.Value);
                    }
                }
                catch
                {
                    console.error("failed to deserialize message status SocketMsgType.USER_STORAGE_UPDATE: " + msg);
                }
            };

            Tesserae.Components.Socket.Handlers[Tesserae.Components.SocketMsgType.PROGRESS_STATUS_UPDATE] = msg => {
                try
                {
                    // A deserialization failure or an exception from UpdateStatus both land in the
                    // catch below.
                    var parsed = JsonConvert.DeserializeObject<DesktopExtractorStatus>(msg);

                    SidebarBusyStatus.UpdateStatus(parsed, false);
                }
                catch
                {
                    console.error("Failed to deserialize message status: " + msg);
                }
            };

            // The message content is not read; any upgrade message shows the limit-reached prompt.
            Tesserae.Components.Socket.Handlers[Tesserae.Components.SocketMsgType.UPGRADE] = msg => {
                try
                {
                    AppsPreferences.ShowLimitReached();
                }
                catch
                {
                    console.error("failed to deserialize message status SocketMsgType.UPGRADE: " + msg);
                }

            };
        }
    }
}
