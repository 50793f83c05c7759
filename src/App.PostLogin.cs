/*
 * Runs once the user has logged in: it registers backend message handlers and then brings up the
 * post-login interface. Metrics messages become analytics events. Graph reloads and finished tasks
 * refresh the tutorial tips. Node updates redraw the search and chat views and re-route or reopen
 * previews. Progress messages drive dismissable modals, and migration messages start a text-search
 * reindex. The handlers for metrics, tips, SSO and node updates exist before onload runs, while
 * the progress and migration handlers are registered after it. A second method builds a search
 * area from a serialized search trigger.
 */
using H5;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;
using TNT;
using Dom = H5.Core.dom;
using Task = System.Threading.Tasks.Task;

namespace Mosaik
{
    public static partial class App
    {
        public delegate void NavigatedHandler();

        /// <summary>
        /// Does the post-login setup in a fixed order. The progress modal dictionary and the
        /// migration observable are local to this call and live on only inside the handler closures
        /// that capture them.
        /// </summary>
        private static async Task PostLoginInitializeAsync(Action onload)
        {
            Views.Home.AddNodeCandidate();
            InitialSetup.FetchUserData();
            ServiceLocator.BackEnd.AddMessageHandler(Schema.JSMessageType.METRICS, json =>
            {
                try
                {
                    var um = JsonConvert.DeserializeObject<Schema.UserMetrics>(json);

                    // An aggregate is forwarded as a four-value tuple only when it has exactly
                    // four elements; null or other lengths are skipped without a log.
                    if (um.DiskSpaceAggregate is not null && um.DiskSpaceAggregate.Length == 4)
                        Analytics.Track(Analytics.EventType.DiskSpace, (um.DiskSpaceAggregate[0], um.DiskSpaceAggregate[1], um.DiskSpaceAggregate[2], um.DiskSpaceAggregate[3]));
                    if (um.RamAggregate is not null && um.RamAggregate.Length == 4)
                        Analytics.Track(Analytics.EventType.RAM, (um.RamAggregate[0], um.RamAggregate[1], um.RamAggregate[2], um.RamAggregate[3]));
                    if (um.ItemsPerSource is not null)
                    {
                        // Script.Write emits a raw script assignment, so the pairs ("a", 3) and
                        // ("b", 5) build the plain object {a: 3, b: 5}; a repeated key keeps its
                        // last value.
                        var obj = new object();
                        foreach (var (source, items) in um.ItemsPerSource)
                            Script.Write("{0}[{1}] = {2}", obj, source, items);
                        Analytics.Track(Analytics.EventType.ItemsPerSource, obj);
                    }
                    if (um.LastRuntimePerTask is not null)
                    {
                        var obj = new object();
                        foreach (var (task, time) in um.LastRuntimePerTask)
                            Script.Write("{0}[{1}] = {2}", obj, task, time);
                        Analytics.Track(Analytics.EventType.TaskTiming, obj);
                    }
                    // The contact and organization counts are tracked on every metrics message
                    // that gets this far, even when the optional fields above were null.
                    Analytics.Track(Analytics.EventType.DBCount, (um.NumContacts, um.NumOrganizations));
                }
                catch
                {
                    // Any exception in the block ends up here and logs the raw payload, including
                    // member access on a null deserialization result; Track calls made before the
                    // throw are not undone.
                    Dom.console.error($"failed to deserialize message status SocketMsgType.METRICS: {json}");
                }
            });
            ServiceLocator.BackEnd.AddMessageHandler(
                Schema.JSMessageType.RELOAD_GRAPH_SPACES,
                _ => Tutorial.FetchTips());
            ServiceLocator.BackEnd.AddMessageHandler(
                Schema.JSMessageType.TASK_FINISHED,
                msg => Tutorial.FetchTips());

            ServiceLocator.BackEnd.AddMessageHandler(
                Schema.JSMessageType.TRIGGER_SSO,
                () => ElectronBridge.TriggerLogin());
            ServiceLocator.BackEnd.AddMessageHandler(Schema.JSMessageType.NODES_UPDATED, nodeUIDString =>
            {
                var uids = nodeUIDString.Contains('\u001F') ? nodeUIDString.Split('\u001F').Select(u => new UID.UID128(u)).ToArray() : [new UID.UID128(nodeUIDString)];
                foreach(var uid in uids)
                {
                    // These redraws run before the ignore check, so search and chat refresh even
                    // for updates marked to be skipped.
                    Helpers.SearchRenderer.MaybeRedraw(uid);
                    Components.ChatAIView.MaybeRedraw(uid);
                    // Remove returns true only when the UID was present, so each entry suppresses
                    // exactly one route or preview refresh and is then used up.
                    if (_ignoreUpdateOnce.Remove(uid))
                        continue;
                    // Breaking after the route re-match means later UIDs in the same message get
                    // no redraw and no preview refresh.
                    if (Dom.window.location.href.Contains(uid))
                    {
                        Router.ForceMatchCurrent();
                        break;
                    }
                    else if (Components.NodePreview.IsOpen(uid))
                    {
                        // An open preview is refreshed by closing it and opening a new one for the
                        // same UID.
                        Components.NodePreview.CloseAny(uid);
                        Components.NodePreview.For(uid, null, true);
                    }
                }
            });

            Components.Sidebar.SetChangeProfileClick();
            Overlay.Overlay.Initialize();
            // The caller's onload runs after the sidebar and overlay are initialized, and before
            // the onboarding, what's-new and tutorial steps.
            onload();
            Views.OnboardingTasks.MaybeSpotlight();
            CheckHasShownWhatsNew();
            if (Tutorial.HasTask())
                Tutorial.AppendTaskToDocument();
            View.ResetCandidates();

            // Holds at most one modal per progress id. An entry is removed when progress reaches 1
            // or when the scrcpy countdown ends, so a later message for that id creates a fresh
            // modal.
            var progressModals = new Dictionary<Schema.ProgressMessages, (ProgressModal modal, TextBlock message)>();
            ServiceLocator.BackEnd.AddMessageHandler(Schema.JSMessageType.DISMISSABLE_PROGRESS, msg =>
            {
                try
                {
                    // The format is "id|progress|text", split into at most three parts so the text
                    // may itself contain '|': "X|0.5|a|b" gives the text "a|b". Fewer parts or a
                    // bad id or number throws and is logged below.
                    var s = msg.Split(new[] { '|' }, 3);
                    var pid = (Schema.ProgressMessages)Enum.Parse(typeof(Schema.ProgressMessages), s[0]);
                    float progress = float.Parse(s[1]);
                    string text = s[2];
                    if (!progressModals.TryGetValue(pid, out var stuff))
                    {
                        // No modal is opened for an id whose first seen message is already
                        // complete.
                        if (progress >= 1)
                            return;
                        var modal = Tesserae.UI.ProgressModal()
                            .Title(Tesserae.UI.TextBlock(Schema.ProgressMessageToText.GetText(pid)).SemiBold());
                        var message = Tesserae.UI.TextBlock("").Fade().MaxWidth(300.px()).BreakSpaces().Wrap();
                        var button = Tesserae.UI.Button(T.t("Dismiss")).Primary().OnClick(() => modal.Hide());
                        modal.Message(Tesserae.UI.VStack().Children(
                            message.PB(16),
                            button
                        ).WS().AlignItemsCenter().JustifyContent(ItemJustify.Center).PT(16));
                        modal.Show();
                        stuff = (modal, message);
                        progressModals[pid] = stuff;
                        switch (pid)
                        {
                            // This modal counts itself down from 100 by 1 every 50 ms, so it hides
                            // and removes itself after about 5 seconds. The interval handle is
                            // assigned before any tick can read it.
                            case Schema.ProgressMessages.SCRCPY_STARTING:
                                int timeBeforeDestruct = 100;
                                modal.Progress(100);
                                double interval = 0;
                                interval = Dom.window.setInterval(_ =>
                                {
                                    timeBeforeDestruct -= 1;
                                    modal.Progress(timeBeforeDestruct);
                                    if (timeBeforeDestruct <= 0)
                                    {
                                        modal.Hide();
                                        progressModals.Remove(pid);
                                        Dom.window.clearInterval(interval);
                                    }
                                }, 50);
                                break;
                        }
                    }
                    // A new modal also falls through here. Progress 0.25 shows 25, while 1 or more
                    // hides and removes the entry yet still sets the bar. A negative value
                    // switches to indeterminate mode.
                    if (progress >= 0)
                    {
                        if (progress >= 1)
                        {
                            stuff.modal.Hide();
                            progressModals.Remove(pid);
                        }
                        stuff.modal.Progress(100 * progress);
                    }
                    else
                        stuff.modal.ProgressIndeterminated();
                    // Blank text collapses the message block, and non-blank text replaces and
                    // shows it.
                    if (string.IsNullOrWhiteSpace(text))
                        stuff.message.Collapse();
                    else
                    {
                        stuff.message.Text = text;
                        stuff.message.Show();
                    }
                }
                catch
                {
                    Dom.console.error($"failed to deserialize message status SocketMsgType.DISMISSABLE_PROGRESS: {msg}");
                }
            });
            var hideIsMigrating = new SettableObservable<bool>(false);
            ServiceLocator.BackEnd.AddMessageHandler(Schema.JSMessageType.DISMISSABLE_MIGRATION, msg =>
            {
                // The payload must parse as a boolean, such as "True" or "false". The same
                // observable is passed to the reindex call, so setting it false later reaches that
                // call.
                if (bool.Parse(msg))
                {
                    hideIsMigrating.Value = true;
                    Settings.PreferencesView.ReindexTextSearch(true, hideIsMigrating).FireAndForget();
                }
                else
                    hideIsMigrating.Value = false;
            });
        }

        /// <summary>
        /// Awaits the node types for the related facet before building, so the OnSearch callback
        /// can reapply the node types facet, the query and every related facet on each search.
        /// </summary>
        static async Task<Tesserae.IComponent> BuildSearchTrigger(Schema.SearchTrigger serializedSearch)
        {
            var componentsAndTypes = await API.Aggregated.GetNodesTypesAsync(serializedSearch.RelatedFacet);
            var search = UI.SearchArea(true).OnSearch(sr =>
            {
                sr.SetBeforeTypesFacet(serializedSearch.NodeTypes);
                if (!string.IsNullOrWhiteSpace(serializedSearch.Query))
                    sr.Query = new Schema.SearchQuery { Value = serializedSearch.Query };
                foreach (var (uid, type) in componentsAndTypes)
                    sr.SetRelatedFacet(type, uid, false, false);
            });
            // A preset query hides the search box, so the user cannot change it.
            if (!string.IsNullOrWhiteSpace(serializedSearch.Query))
                search = search.NoSearchBox();
            // Only FULL_DISPLAY adds facets; any other display option leaves the search area
            // without them.
            switch (serializedSearch.FacetDisplayType)
            {
                case Schema.FacetDisplayOptions.FULL_DISPLAY:
                    search = search.WithFacets();
                    break;
            }
            return search.S();
        }
    }
}
