using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;
using static TNT.T;

namespace Mosaik.Components
{
    /// <summary>Edits the settings of a connected app (a data connector task) and saves them on the server.</summary>
    public static class AppEditModal
    {
        /// <summary>
        /// Shows the options of the app's type filled with the values the task holds now; saving
        /// validates them, stores them on the task and runs it once.
        /// </summary>
        public static void ShowAppSpaceEditorModal(UserDataConnectorTask task)
        {
            Task.Run(async () =>
            {
                var taskType = UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName);
                var settings = (taskType.HasValue ? await API.DataSources.GetDefaultOptions(taskType.Value) : null) ?? new SettingsHolder();
                foreach (var current in task.Settings ?? new TaskSetting[0])
                {
                    settings.Get(current.Name).Value = current.Value;
                }

                Modal modal = null;
                var editor = new TaskSettingsEditor(settings, async () =>
                {
                    if (taskType.HasValue)
                    {
                        var error = await API.DataSources.ValidateSettings(taskType.Value, settings);
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            UI.Toast().Error(error);
                            return;
                        }
                    }
                    await API.DataSources.UpdateSettings(task.TaskUID, settings);
                    await API.DataSources.RunImmediately(task.TaskUID, runSetup: false);
                    modal.Hide();
                    App.Sidebar.Rebuild();
                });

                modal = UI.Modal(t($"Configure {task.DisplayName}"))
                    .W(800.px())
                    .Content(ScrollBar.ScrollY(UI.VStack().S().Children(editor.Content)))
                    .SetFooterCommands(editor.SaveBtn)
                    .Show();
            }).FireAndForget();
        }
    }
}
