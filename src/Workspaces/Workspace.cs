/*
 * Talks to a host shell through a global window.workspaces object, sending named messages with
 * send and receiving replies through on. Listing workspaces is the only exchange that waits for an
 * answer. Each caller gets a task parked in the shared _pending list, and a single listener,
 * registered on the first call, resolves every parked task when a reply arrives. The other methods
 * just send a message and return. Every method except HasWorkspaces uses window.workspaces
 * directly, so it needs HasWorkspaces to be true first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using H5;
using H5.Core;
using Mosaik;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.Workspaces
{
    /// <summary>
    /// Shape of each entry in the parsed reply to "workspaces-list"; as an object literal it maps
    /// onto the plain JSON objects without conversion.
    /// </summary>
    [ObjectLiteral]
    public class WorkspaceDefinition
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string DataIcon { get; set; }
        public string Version { get; set; }
        public bool IsDesktop { get; set; }
        public bool IsOnline { get; set; }
        public string Url { get; set; }
    }

    public static class Workspace
    {
        /// <summary>
        /// Stays null until the first GetAvailableWorkspaces call, so null also means the reply
        /// listener is not yet registered.
        /// </summary>
        static List<TaskCompletionSource<ReadOnlyArray<WorkspaceDefinition>>> _pending;
        
        public static bool HasWorkspaces()
        {
            // Checks only that the global exists, not that it has the send or on functions used
            // below.
            return Script.Write<bool>(@"(typeof window.workspaces !== 'undefined')");
        }

        /// <summary>
        /// Returns all the workspaces this user can connect to, done by Desktop App
        /// </summary>
        /// <returns></returns>
        public static Task<ReadOnlyArray<WorkspaceDefinition>> GetAvailableWorkspaces()
        {
           

            // The listener is registered only on this first call; later calls skip this block and
            // only add their task.
            if (_pending == null)
            {
                _pending = new List<TaskCompletionSource<ReadOnlyArray<WorkspaceDefinition>>>();

                // on first call we need to register the on response event!
                Action<string> workspaceResponse = (t) =>
                {
                    // One reply resolves every task waiting at that moment with the same parsed
                    // array. If two calls go out before a reply, the first reply answers both, and
                    // the second reply finds the list empty. TrySetResult keeps a task that
                    // already has a result from throwing.
                    foreach (var p in _pending)
                        p.TrySetResult(es5.JSON.parse(t).As<ReadOnlyArray<WorkspaceDefinition>>());

                    _pending.Clear();
                };

                // Forwards the reply's second argument, the JSON text, to the C# handler and
                // ignores the event object.
                Script.Write(@"window.workspaces.on({0}, (e, arg) => { {1}(arg); });", "workspaces-list-response", workspaceResponse);
            }

            // The task is parked before the request is sent, so the reply handler finds it in the
            // list.
            var result = new TaskCompletionSource<ReadOnlyArray<WorkspaceDefinition>>();
            _pending.Add(result);
            Script.Write(@"window.workspaces.send({0});", "workspaces-list");
            
            return result.Task;
        }


        public static void SwitchTo(string id)
        {
            Script.Write(@"window.workspaces.send({0}, {1});", "workspaces-switch-to", id);
        }

        public static void TriggerSearch(SearchRequest searchRequest)
        {
            // A null request sends an empty string instead of a query.
            Script.Write("window.workspaces.send({0}, {1});", "workspaces-trigger-search", searchRequest?.ToURIQuery() ?? "");
        }

        public static void OpenConnectWorkspace(string url)
        {
            Script.Write("window.workspaces.send({0}, {1});", "workspaces-connect", url);
        }

        public static void OpenCommandBar()
        {
            Script.Write(@"window.workspaces.send({0});", "workspaces-open-command-bar");
        }

        public static void CloseCommandBar()
        {
            Script.Write(@"window.workspaces.send({0});", "workspaces-close-command-bar");
        }

        public static void DisconnectWorkspace() 
        {
            Script.Write(@"window.workspaces.send({0});", "workspaces-disconnect");
        }

        /// <summary>
        /// Same message as the parameterless overload, plus the id of the workspace to disconnect.
        /// </summary>
        public static void DisconnectWorkspace(string id)
        {
            Script.Write(@"window.workspaces.send({0}, {1});", "workspaces-disconnect", id);
        }

        public static void ChangeWindowBackground(Color color)
        {
            // The color travels as its hex string form from ToHex.
            Script.Write(@"window.workspaces.send({0}, {1});", "workspaces-change-window-background", color.ToHex());
        }
    }
}
