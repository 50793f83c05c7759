/*
 * Describes the connector cards shown on a data-sources page and the modals they open. Each card
 * item wraps a card built by ConstructCardForConnectorType around its own observable list, so
 * refreshing that list through SetTasks redraws the card's active-source count. Scheduled-task
 * connectors keep only the tasks of their own ScheduledTaskType and open a modal listing those
 * tasks. The token connector opens a modal for creating and managing tokens instead.
 * AvailableSourceTypes merges both catalogs into one list sorted by name, and the static helpers
 * classify ScheduledTaskType values.
 */
namespace Mosaik.Components.Data;

using Mosaik.FrontEnd.Admin;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TNT;
using Tesserae;

public static class DataSourcesMeta
{
    /// <summary>
    /// A connector card backed by one ScheduledTaskType; a null type yields a card that reports
    /// itself unsupported and cannot be opened.
    /// </summary>
    public sealed class ScheduledTaskDataSource : ISearchableConnectorItem
    {
        /// <summary>
        /// Holds only the tasks of this connector's type. The card and the task-list modal both
        /// watch it, so replacing its contents redraws them.
        /// </summary>
        readonly ObservableList<Mosaik.API.Scheduling.ScheduledTask> _scheduledTasksForSpecifiedType;
        readonly IComponent _container;
        /// <summary>
        /// Set by SetTasks and read each time the task list renders, so the list always uses the
        /// latest callback.
        /// </summary>
        Func<Task> _onChange;

        public ScheduledTaskDataSource(string name, string image, string description, ScheduledTaskType? responsibleForScheduledTaskType)
        {
            ResponsibleForScheduledTaskType = responsibleForScheduledTaskType;
            Image = image;
            Name = name;
            Description = description;

            _scheduledTasksForSpecifiedType = new ObservableList<Mosaik.API.Scheduling.ScheduledTask>(Array.Empty<Mosaik.API.Scheduling.ScheduledTask>());
            // The card is clickable only when a type is present. A click opens the editor with no
            // task preselected.
            _container = DataSourcesMeta.ConstructCardForConnectorType(Name, Image, responsibleForScheduledTaskType.HasValue, true, _scheduledTasksForSpecifiedType, () => OpenSourceEditor(null));
        }

        /// <summary>
        /// A nullable enum matches the type pattern only when it has a value, so this is true
        /// exactly when a type was given.
        /// </summary>
        bool ISearchableConnectorItem.IsSupported => ResponsibleForScheduledTaskType is ScheduledTaskType;
        public ScheduledTaskType? ResponsibleForScheduledTaskType { get; }
        public string Image { get; }
        public string Name { get; }
        public string Description { get; }

        /// <summary>
        /// Only Name is lower-cased and the term is compared as given, so the match is
        /// case-insensitive only for a lower-case term.
        /// </summary>
        public bool IsMatch(string searchTerm) => Name.ToLower().Contains(searchTerm);

        public IComponent Render() => _container;

        /// <summary>
        /// Receives the full task lists on each refresh. Clearing before AddRange keeps the card
        /// count equal to the current matches instead of accumulating old ones.
        /// </summary>
        public void SetTasks(IEnumerable<Mosaik.API.Scheduling.ScheduledTask> latestScheduledTasks, IEnumerable<Mosaik.Schema.ExternalConnectorInfo> latestExternalConnectorTasks, UID.UID128 taskToOpenInitially, Func<Task> onChange)
        {
            _scheduledTasksForSpecifiedType.Clear();
            // Tasks are matched by comparing the string TaskType with the enum name. For example,
            // a connector for ScheduledTaskType.FTP keeps tasks whose TaskType is "FTP".
            _scheduledTasksForSpecifiedType.AddRange(latestScheduledTasks.Where(task => task.TaskType == ResponsibleForScheduledTaskType?.ToString()));

            _onChange = onChange;

            // Auto-opens the editor only for a real UID that belongs to this connector's filtered
            // tasks, so other connectors ignore it.
            if (!UID.UID128.IsNull(taskToOpenInitially) && _scheduledTasksForSpecifiedType.Any(t => t.UID == taskToOpenInitially))
                OpenSourceEditor(taskToOpenInitially);
        }

        void OpenSourceEditor(UID.UID128 taskToOpenInitially)
        {
            // Guards the card click and the initial open alike, so a type-less connector never
            // shows the modal.
            if (ResponsibleForScheduledTaskType is ScheduledTaskType)
            {
                ScheduledTaskEditorShowFor(taskToOpenInitially);
            }
        }

        void ScheduledTaskEditorShowFor(UID.UID128 taskToOpenInitially)
        {
            // The modal takes 80% of the viewport in both directions and can be dismissed by
            // clicking outside it.
            var modal = UI.TutorialModal().SetTitle(Name).SetHelpText(Description).SetImageSrc(Image, 16.px()).LightDismiss().Height(80.vh()).Width(80.vw());
            var content = RenderTasksList(taskToOpenInitially);
            var hideBtn = UI.Button(TNT.T.t("Close")).OnClick(() => modal.Hide());
            var footer = UI.HStack().WS().JustifyContent(ItemJustify.Right).Children(
                hideBtn);

            // A small base height with Grow(1) lets the list fill all space above the footer and
            // scroll inside it, rather than pushing the Close button out of view.
            modal.SetContent(UI.VStack().S().Children(
                content.H(10).Grow(1),
                footer));
            modal.Show();
        }

        /// <summary>
        /// Re-renders whenever the observable task list changes. The admin package must finish
        /// loading before its task-list renderer can be called.
        /// </summary>
        IComponent RenderTasksList(UID.UID128 taskToOpenInitially)
        {
            return UI.Defer(_scheduledTasksForSpecifiedType, async (IReadOnlyList<Mosaik.API.Scheduling.ScheduledTask> tasks) =>
            {
                await AdminBridge.LoadAdminPackage();
                return await AdminBridge.RenderTasksList(Name, tasks, taskToOpenInitially, ResponsibleForScheduledTaskType, _onChange);
            }).S();
        }
    }

    /// <summary>
    /// A connector with no scheduled task: its card always opens a modal for creating a token.
    /// </summary>
    internal sealed class TokenConnectorSource : ISearchableConnectorItem
    {
        readonly ObservableList<Mosaik.Schema.ExternalConnectorInfo> _externalConnectors;
        readonly IComponent _container;
        readonly Action _createToken;

        public TokenConnectorSource(string name, string image, string description, string msg, string docsUrl, Action createToken)
        {
            Image = image;
            Name = name;
            Description = description;
            URL = docsUrl;
            Message = msg;
            _createToken = createToken;

            _externalConnectors = new ObservableList<Mosaik.Schema.ExternalConnectorInfo>(Array.Empty<Mosaik.Schema.ExternalConnectorInfo>());
            // available is true and showMessage is false, so the card always offers Configure and
            // shows a blank description instead of a source count.
            _container = DataSourcesMeta.ConstructCardForConnectorType(Name, Image, true, false, _externalConnectors, () => OpenMessage());
        }

        bool ISearchableConnectorItem.IsSupported => true;
        /// <summary>
        /// Returns null, so IsDataSourcesScheduledTask never matches this item.
        /// </summary>
        ScheduledTaskType? ISearchableConnectorItem.ResponsibleForScheduledTaskType => default;

        public string Image { get; }
        public string Name { get; }
        public string Description { get; }
        public string Message { get; }
        public string URL { get; }

        public bool IsMatch(string searchTerm) => Name.ToLower().Contains(searchTerm);

        public IComponent Render() => _container;

        void OpenMessage()
        {
            var modal = UI.TutorialModal().SetTitle(Name).SetHelpText(Description).SetImageSrc(Image, 16.px()).LightDismiss().Height(80.vh()).Width(80.vw());
            // Opens the documentation link in a new tab so the modal stays open.
            var url = UI.Link(URL, UI.Button(TNT.T.t("Open Documentation")).SetIcon(UIcons.ArrowUpRightFromSquare).Primary()).OpenInNewTab();
            var button = UI.Button(TNT.T.t("Create Token")).Primary().SetIcon(UIcons.SignIn).OnClick(() => _createToken());
            // Opens the in-app token settings route in a new tab.
            var manageTokens = UI.Link("#/admin/settings/tokens", UI.Button(TNT.T.t("Manage Tokens")).SetIcon(UIcons.ArrowUpRightFromSquare)).OpenInNewTab();
            var content = Mosaik.UI.CenteredCardWithBackground(UI.VStack().AlignItemsCenter().Children(
                UI.TextBlock(Message),
                button,
                manageTokens,
                url.PT(16)
                )).S().Background("var(--tss-default-background-color)");

            var hideBtn = UI.Button(TNT.T.t("Close")).OnClick(() => modal.Hide());
            var footer = UI.HStack().WS().JustifyContent(ItemJustify.Right).Children(hideBtn);

            modal.SetContent(UI.VStack().S().Children(
                content.H(10).Grow(1),
                footer));
            modal.Show();
        }

        /// <summary>
        /// Tokens are not tracked as tasks, so refreshes leave this card unchanged.
        /// </summary>
        public void SetTasks(IEnumerable<Mosaik.API.Scheduling.ScheduledTask> latestScheduledTasks, IEnumerable<Mosaik.Schema.ExternalConnectorInfo> latestExternalConnectorTasks, UID.UID128 taskToOpenInitially, Func<Task> onChange)
        { }
    }


    /// <summary>
    /// Must be declared before AvailableSourceTypes. Static initializers run in text order, so
    /// AvailableSourceTypes would otherwise read a null array in its Union call.
    /// </summary>
    public static readonly ReadOnlyArray<ScheduledTaskDataSource> ExternalSourceTypes = new ScheduledTaskDataSource[]
    {
        new ScheduledTaskDataSource(T.t("Folder"), ElectronBridge.OS == OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg", T.t("Synchronizes a folder that your application has direct access too (via local storage or a network mount)."), ScheduledTaskType.FileSystemIndexer),
        new ScheduledTaskDataSource("IMAP Mailbox", "./assets/img/icons/email.svg", T.t("IMAP is a standard protocol to receive emails. This connector synchronizes emails and attachments from single email accounts."), ScheduledTaskType.IMAP3),
        new ScheduledTaskDataSource("POP3 Mailbox", "./assets/img/icons/email.svg", T.t("POP3 is a standard protocol to receive emails. This connector synchronizes emails and attachments from single email accounts."), ScheduledTaskType.POP3),
        new ScheduledTaskDataSource("FTP", "./assets/img/icons/ftp.svg", T.t("Synchronizes folders and files from an external FTP server."), ScheduledTaskType.FTP)
    };

    /// <summary>
    /// True when any card in the merged catalog handles the given type. The token card's null type
    /// never matches.
    /// </summary>
    public static bool IsDataSourcesScheduledTask(ScheduledTaskType tt) => AvailableSourceTypes.Any(connector => connector.ResponsibleForScheduledTaskType == tt);

    /// <summary>
    /// The merged list is ordered by Name, then DistinctBy keeps only the first item for each name.
    /// OrderBy is stable, so among equal names the earlier array entry wins; both Airtable entries
    /// collapse into one card. Union alone removes only identical references.
    /// </summary>
    public static readonly ReadOnlyArray<ISearchableConnectorItem> AvailableSourceTypes = new ISearchableConnectorItem[]
        {
            new ScheduledTaskDataSource("Website", "./assets/img/icons/website.svg", T.t("Quillon crawler can index websites and ingest any webpages, images or other documents and files found."), ScheduledTaskType.UrlIndexer),
            new ScheduledTaskDataSource("RSS Feed", "./assets/img/icons/logos/rss.svg", T.t("RSS feeds can be used to publish information on the web. This connector subscribes to an RSS feed and periodically ingest any new articles."), ScheduledTaskType.RssIndexer),
            new ScheduledTaskDataSource("S3 Bucket", "./assets/img/icons/logos/aws.svg", T.t("Amazon S3 is a cloud storage provider from Amazon Web Services. This connector will synchronizes files from an existing S3 Bucket."), ScheduledTaskType.S3Indexer),
            new ScheduledTaskDataSource("Azure Storage", "./assets/img/icons/logos/microsoft.svg", T.t("Azure Blob Storage is a service from Microsoft Azure to store data on the cloud. This connector will synchronizes files from an existing Azure Blob Storage account."), ScheduledTaskType.AzureStorageIndexer),
            new ScheduledTaskDataSource("Airtable", "./assets/img/icons/logos/airtable.svg", T.t("Airtable is a low-code platform for building collaborative apps. This connector can synchronize a table to a new node type in your app."), ScheduledTaskType.NODE_EXPORT_Airtable),
            new TokenConnectorSource(T.t("Zapier"), "./assets/img/icons/logos/zapier.svg", T.t("Zapier is a web platform to automate integrations across apps. You can use the Quillon integration on Zapier to ingest data on your application."), T.t("To connect Zapier to your Quillon application, you need to create an Zapier token."), "https://dev.docs-portal.example/", () => Mosaik.Settings.TokensView.NewToken("Zapier", Mosaik.API.Tokens.CreateForZapier)),
            new ScheduledTaskDataSource("Airtable", "./assets/img/icons/logos/airtable.svg", T.t("Airtable is a low-code platform for building collaborative apps. This connector can synchronize a table to a new node type in your app."), ScheduledTaskType.NODE_EXPORT_Airtable),

        }
        .Union(ExternalSourceTypes)
        .OrderBy(t => t.Name)
        .DistinctBy(t => t.Name)
        .ToArray();


    /// <summary>
    /// True for a fixed set of OAUTH_ and NODE_EXPORT_ task types and false for every other type.
    /// </summary>
    public static bool HasCuriosityOAuth(ScheduledTaskType type) => type switch
    {
        ScheduledTaskType.OAUTH_Curiosity or
        ScheduledTaskType.OAUTH_CuriosityNodeUpdated or
        ScheduledTaskType.OAUTH_CuriosityNodeCreated or
        ScheduledTaskType.OAUTH_CuriosityNodeTypeUpdated or
        ScheduledTaskType.OAUTH_CuriosityNodeTypeCreated or
        ScheduledTaskType.OAUTH_CuriosityAppUpdated or
        ScheduledTaskType.OAUTH_CuriosityDataSet or
        ScheduledTaskType.OAUTH_CuriosityBlob or
        ScheduledTaskType.OAUTH_CuriosityBlob_S3 or
        ScheduledTaskType.NODE_EXPORT_Curiosity or
        ScheduledTaskType.NODE_EXPORT_CuriosityNodeByNodeType or
        ScheduledTaskType.NODE_EXPORT_CuriosityPublicSearchIndex or
        ScheduledTaskType.NODE_EXPORT_CuriosityTextIndex or
        ScheduledTaskType.NODE_EXPORT_CuriosityVectorIndex or
        ScheduledTaskType.NODE_EXPORT_CuriosityBlob2BlobJson => true,

        _ => false
    };

    /// <summary>
    /// Wraps the card in a Defer bound to activeSources, so each list change rebuilds it with the
    /// new count.
    /// </summary>
    static IComponent ConstructCardForConnectorType<T>(string name, string image, bool available, bool showMessage, ObservableList<T> activeSources, Action onClick) =>
        UI.Defer(activeSources, async (IReadOnlyList<T> srcs) => SourceShortcut(name,
                                                               !showMessage ? UI.TextBlock("").Wrap().Secondary()
                                                               : (available == false) ? UI.TextBlock(TNT.T.t("Coming soon")).Wrap().Secondary()
                                                               : (srcs.Count == 0) ? UI.Empty()
                                                               : UI.HStack().WS().Children(
                                                                       UI.TextBlock(TNT.T.t($"Active sources: ")).Wrap().Secondary(),
                                                                       UI.Empty().W(1).Grow(1),
                                                                       Mosaik.UI.Badge(srcs.Count)
                                                                   ),
                                                               image,
                                                               available ? onClick : default)).WS().Class("d-inline-flex");

    /// <summary>
    /// Lays out the image and the title column inside a button-styled card. The action decides the
    /// card's label and click behavior.
    /// </summary>
    static IComponent SourceShortcut(string name, IComponent description, string image, Action action)
    {
        var content = UI.HStack().S().Children(
                /*Image given to the card*/
                UI.Image(image).Contain().Class("app-card-img"),
                /*Column containing title and details*/
                UI.VStack().W(10).Grow(1).HS().JustifyContent(ItemJustify.Start).PL(4).PT(10).Children(
                    /*Title above card*/

                    UI.HStack().WS().AlignItemsCenter().Children(
                        UI.VStack().W(10).Grow(1).Children(
                            UI.TextBlock(name).SemiBold().NoWrap().Ellipsis(),
                            description
                        )
                    ),
                    UI.HStack().AlignItemsCenter().JustifyContent(ItemJustify.Right).WS().Children(
                        UI.Button(action is not null ? T.t("Configure") : T.t("N/A")).NoWrap().NoBorder().Class("app-card-btn")
                    )
                )
            );

        // The card is an empty button whose content is later replaced by the layout. Its click
        // runs the action, or shows an information toast when there is none.
        var card = UI.Button("").WS().OnClick(() =>
        {
            if (action is not null)
            {
                action();
            }
            else
            {
                UI.Toast().Information("This integration is not yet available to be configured");
            }
        }).TextLeft().Class("app-card");

        return card.ReplaceContent(content);
    }

    /// <summary>
    /// The shared contract for catalog items. Each item receives the full task lists in SetTasks
    /// and decides for itself what to keep.
    /// </summary>
    public interface ISearchableConnectorItem : ISearchableItem
    {
        string Name { get; }
        bool IsSupported { get; }
        ScheduledTaskType? ResponsibleForScheduledTaskType { get; }
        void SetTasks(IEnumerable<Mosaik.API.Scheduling.ScheduledTask> latestScheduledTasks, IEnumerable<Mosaik.Schema.ExternalConnectorInfo> latestExternalConnectorTasks, UID.UID128 taskToOpenInitially, Func<Task> onChange);
    }
}
