/*
 * Builds and shows a modal for connecting a new scheduled data-source task of a given type. The
 * public static entry point validates the incoming task, fills the title, icon and documentation
 * link from the task type, then fetches that type's default settings in the background before
 * opening the modal. The modal edits those settings, and Save validates them on the server,
 * creates the task, runs it once and refreshes the sidebar. The type and the display fields are
 * fixed at construction and read later by the Save handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tesserae;
using static Tesserae.UI;
using static TNT.T;
using Mosaik.FrontEnd.Core;
using Mosaik.Schema;
using Mosaik.Components.Data;

namespace Mosaik.Components
{
    public class AppCreateModal
    {
        private string DisplayName;
        private string DocsUrl;
        private string Image;
        private ScheduledTaskType TaskType;
        private FolderPathsSelector _folderPathsSelector = null;

        static readonly Dictionary<ScheduledTaskType, DataSourcesMeta.ScheduledTaskDataSource> AvailableSources = DataSourcesMeta.ExternalSourceTypes.Where(i => i.ResponsibleForScheduledTaskType is ScheduledTaskType).ToDictionary(i => i.ResponsibleForScheduledTaskType.Value);

        /// <summary>
        /// Maps each task type to its source description for the modal's help text. Sources with no
        /// task type are left out, and two sources claiming the same type would make ToDictionary
        /// throw when the class is first used.
        /// </summary>
        static readonly Dictionary<ScheduledTaskType, string> ScheduledTaskDescription = DataSourcesMeta.ExternalSourceTypes.Where(s => s.ResponsibleForScheduledTaskType.HasValue).ToDictionary(s => s.ResponsibleForScheduledTaskType.Value, s => s.Description);

        private AppCreateModal(UserDataConnectorTask task)
        {
            // Only tasks without a UID are accepted, because this modal only creates new tasks and
            // never edits existing ones.
            if (!UID.UID128.IsNull(task.TaskUID))
            {
                throw new ArgumentNullException("TaskUID", "Should only be used to create a task");
            }

            var taskType = UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName);
            if (!taskType.HasValue)
            {
                throw new ArgumentException("TaskTypeName", "unknown task type");
            }
            // The type is stored before the display fields are filled, since GetDefaultSettings
            // and the Save handler read it later.
            TaskType = taskType.Value;
            InitFromTaskType(TaskType, task.DisplayName);
        }

        void InitFromTaskType(ScheduledTaskType taskType, string name)
        {
            switch (taskType)
            {
                case ScheduledTaskType.Email:
                    // An optional name goes in parentheses: "Work" gives "Email (Work)", while a
                    // blank or whitespace name gives just "Email".
                    DisplayName = "Email" + (string.IsNullOrWhiteSpace(name) ? "" : $" ({name})");
                    Image = "./assets/img/icons/email.svg";
                    DocsUrl = "https://docs.example/en/article/other-email-imap-17gsrnf/";
                    break;
                case ScheduledTaskType.OutlookDesktop:
                    DisplayName = "Outlook Desktop";
                    Image = "./assets/img/icons/logos/outlook.svg";
                    // An empty string hides the Documentation button, the same as null, because
                    // Show tests it with IsNullOrEmpty.
                    DocsUrl = "";
                    break;
                case ScheduledTaskType.HackerNews:
                    DisplayName = "Hacker News";
                    Image = "./assets/img/icons/logos/hackernews.svg";
                    DocsUrl = null;
                    break;
                case ScheduledTaskType.OpenAI:
                    DisplayName = "ChatGPT";
                    Image = "./assets/img/icons/logos/chatgpt.svg";
                    DocsUrl = "https://platform.openai.com/account/api-keys";
                    break;
                case ScheduledTaskType.LLama:
                    DisplayName = "Llama";
                    Image = "./assets/img/icons/logos/llama.svg";
                    DocsUrl = "https://github.com/ggerganov/llama.cpp";
                    break;
                case ScheduledTaskType.FTP:
                    DisplayName = "FTP";
                    Image = "./assets/img/icons/ftp.svg";
                    DocsUrl = null;
                    break;
                // DocsUrl is not set here, so it stays null and no Documentation button appears
                // for unknown types.
                default:
                    DisplayName = "Unknown DataSource Type";
                    Image = "";
                    break;
            }
        }

        /// <summary>
        /// Only the listed types get server defaults. Any other type, including Outlook Desktop,
        /// returns null, which is passed on to the settings editor.
        /// </summary>
        private async Task<SettingsHolder> GetDefaultSettings()
        {
            switch (TaskType)
            {
                case ScheduledTaskType.FTP:
                case ScheduledTaskType.Email:
                case ScheduledTaskType.HackerNews:
                case ScheduledTaskType.OpenAI:
                case ScheduledTaskType.LLama:
                    return await API.DataSources.GetDefaultOptions(TaskType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The constructor runs on the caller's thread, so a bad task throws right away. The
        /// settings fetch and the call to Show run later on a background task.
        /// </summary>
        public static void ShowAppSpaceCreateModal(UserDataConnectorTask task)
        {
            var modal = new AppCreateModal(task);

            Task.Run(async () =>
            {
                var defaultSettings = await modal.GetDefaultSettings();
                modal.Show(defaultSettings);
            });
        }

        void Show(SettingsHolder defaultSettings)
        {
            var img = UI.Image(Image).Contain().MaxWidth(100.percent()).MaxHeight(100.percent());

            var md = UI.TutorialModal()
                .SetTitle(t($"Connect {DisplayName}"))
                .SetImage(img)
                .Width(800.px())
                .Height(600.px());

            // The help text is set only for types that have a description, so a missing type
            // leaves the modal without help text.
            if (ScheduledTaskDescription.ContainsKey(TaskType))
            {
                md.SetHelpText(ScheduledTaskDescription[TaskType]);
            }

            // The editor and the Save handler share the same defaultSettings instance, and that
            // instance is what gets validated and sent to NewTask.
            var taskSettingsEditor = new TaskSettingsEditor(defaultSettings);

            md.SetContent(ScrollBar.ScrollY(VStack().S()).Children(taskSettingsEditor.Content));

            md.SetFooterCommands(HStack().WS().JustifyContent(ItemJustify.End).Children(
                    UI.If(!string.IsNullOrEmpty(DocsUrl), UI.Button(t("Documentation")).SetIcon(UIcons.Book)
                        .OnClick(delegate { FrontEnd.Desktop.ElectronBridge.OpenNewWindow(DocsUrl); })),

                    Button(t("Save")).Primary().SetIcon(UIcons.Disk).OnClickSpinWhile(async () =>
                    {
                        // A non-blank string from ValidateSettings means the settings failed
                        // validation. The modal then stays open so the user can fix them.
                        var validateError = await API.DataSources.ValidateSettings(TaskType, defaultSettings);
                        if (!string.IsNullOrWhiteSpace(validateError))
                        {
                            Toast().Error(validateError);
                            // If the error mentions a certificate or SSL, in any letter case, the
                            // class is added to the editor so its hidden settings show and the
                            // user can change them.
                            if (validateError.ToLower().Contains("certificate") || validateError.ToLower().Contains("ssl"))
                            {
                                UI.Class(taskSettingsEditor.Content, "setting-editor-show-hidden");
                            }
                            return;
                        }

                        var newTaskUid = await API.DataSources.NewTask(TaskType, defaultSettings);

                        // The new task runs once right away with runSetup set to false. The modal
                        // closes only after that call finishes.
                        await API.DataSources.RunImmediately(newTaskUid, runSetup: false);
                        md.Hide();
                        App.Sidebar.Rebuild();
                        // The sidebar is rebuilt first so that it already has an entry for the new
                        // task UID when the confetti is shown.
                        App.Sidebar.ConfettiForApp(newTaskUid);
                    }, "Checking...", (b, e) => Toast().Error(t("Failed to validate settings. ") + (string.IsNullOrWhiteSpace(e.Message) ? "" : e.Message))))
            );

            md.Show();
        }
    }
}
