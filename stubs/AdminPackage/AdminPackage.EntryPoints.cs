/*
 * LoadEntryPoints puts the builders below into AdminBridge's delegate slots, which hold them only
 * after it has run. Each dialog comes from Dialog as a 480px light-dismiss modal. Its primary
 * button checks the input and shows a warning toast instead of calling out. It then awaits an API
 * call and, on failure, shows an error toast and leaves the modal open. CreateSettingsHolderEditor
 * edits the Setting objects in place, and RenderTasksList sorts the requested task to the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;
using ScheduledTask = Mosaik.API.Scheduling.ScheduledTask;
using T = TNT.T;

namespace Mosaik.FrontEnd.Admin
{
    /// <summary>
    /// Stand-in for the admin package's entry points (the admin package is built apart from the front end, not in the
    /// tree): small working versions of the modals and editors AdminBridge exposes, written from their callers, doing
    /// their work through the API layer. TaskEditor and ShowNewSchema have no caller and stay unfilled.
    /// </summary>
    public static partial class AdminPackage
    {
        static void LoadEntryPoints()
        {
            AdminBridge.ShowAbbreviationTeachModal = ShowAbbreviationTeachModal;
            AdminBridge.ShowNotifyGroupModal = ShowNotifyGroupModal;
            AdminBridge.ShowNodeEditorModal = ShowNodeEditorModal;
            AdminBridge.ShowSuggestionModal = ShowSuggestionModal;
            AdminBridge.CreateSettingsHolderEditor = CreateSettingsHolderEditor;
            AdminBridge.RenderTasksList = RenderTasksList;
        }

        static Modal Dialog(string title) => UI.Modal(T.t(title)).Width(480.px()).LightDismiss().ShowCloseButton();

        /// <summary>Rows of a short form (several may be given, comma-separated) and its meaning; a row with only one of them, or none filled, is refused.</summary>
        static void ShowAbbreviationTeachModal(Action onAdded)
        {
            var modal = Dialog("Import Abbreviations");
            var rows = new List<(TextBox Short, TextBox Meaning)>();
            var list = UI.VStack().WS();
            void AddRow()
            {
                var row = (UI.TextBox("").SetPlaceholder(T.t("Short form, e.g. CSV")), UI.TextBox("").SetPlaceholder(T.t("What it stands for")));
                rows.Add(row);
                list.Add(UI.HStack().WS().Class("abbreviation-row").Children(row.Item1.W(140.px()).PR(8), row.Item2.Grow()));
            }
            AddRow(); AddRow();

            var import = UI.Button(T.t("Import")).Primary().OnClickSpinWhile(async () =>
            {
                var filled = rows.Where(r => !string.IsNullOrWhiteSpace(r.Short.Text) || !string.IsNullOrWhiteSpace(r.Meaning.Text)).ToList();
                if (filled.Count == 0 || filled.Any(r => string.IsNullOrWhiteSpace(r.Short.Text) || string.IsNullOrWhiteSpace(r.Meaning.Text)))
                {
                    UI.Toast().Warning(T.t("Each abbreviation needs a short form and what it stands for"));
                    return;
                }
                try
                {
                    foreach (var r in filled)
                        await API.NLP.AddAbbreviation(r.Short.Text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray(), r.Meaning.Text.Trim());
                }
                catch (Exception e)
                {
                    UI.Toast().Error(T.t("Failed to import abbreviations"), e.Message);
                    return;
                }
                UI.Toast().Success(T.t($"{filled.Count} abbreviations imported"));
                modal.Hide();
                onAdded?.Invoke();
            });

            modal.Content(UI.VStack().WS().Children(list, UI.Button(T.t("Add row")).SetIcon(UIcons.Plus).OnClick(() => AddRow())))
                 .SetFooterCommands(import, UI.Button(T.t("Cancel")).OnClick(() => modal.Hide()));
            modal.Show();
        }

        /// <summary>A notice (title and message) to every member of the team.</summary>
        static void ShowNotifyGroupModal(GroupNode group)
        {
            var modal = Dialog($"Notify {group.Name}");
            var title = UI.TextBox("").SetPlaceholder(T.t("Title"));
            var message = UI.TextArea("").SetPlaceholder(T.t("Message"));
            var send = UI.Button(T.t("Send")).Primary().OnClickSpinWhile(async () =>
            {
                if (string.IsNullOrWhiteSpace(title.Text) || string.IsNullOrWhiteSpace(message.Text))
                {
                    UI.Toast().Warning(T.t("Write a title and a message"));
                    return;
                }
                try
                {
                    await API.UserManagement.NotifyGroupAsync(group.UID, title.Text.Trim(), message.Text.Trim());
                    UI.Toast().Success(T.t($"Notice sent to the members of {group.Name}"));
                    modal.Hide();
                }
                catch (Exception e) { UI.Toast().Error(T.t("Failed to send the notice"), e.Message); }
            });
            modal.Content(UI.VStack().WS().Children(UI.Label(T.t("Title")).SetContent(title), UI.Label(T.t("Message")).SetContent(message)))
                 .SetFooterCommands(send, UI.Button(T.t("Cancel")).OnClick(() => modal.Hide()));
            modal.Show();
        }

        /// <summary>The node's text fields, editable; other fields shown as they are. Only changed fields are saved.</summary>
        static void ShowNodeEditorModal(Node node, Action onSaved)
        {
            var modal = Dialog("Edit node").Width(640.px());
            var editors = new List<(string Field, TextBox Box, string Old)>();
            var fields = UI.VStack().WS();
            foreach (var field in node.Fields.Keys.OrderBy(k => k))
            {
                var isText = node[field] is string;
                var box = UI.TextBox(node.GetString(field) ?? "").ReadOnly(!isText);
                if (isText) editors.Add((field, box, box.Text));
                fields.Add(UI.Label(field).SetContent(box.WS()));
            }
            var save = UI.Button(T.t("Save")).Primary().OnClickSpinWhile(async () =>
            {
                var changed = editors.Where(e => e.Box.Text != e.Old).ToDictionary(e => e.Field, e => (object)e.Box.Text);
                try
                {
                    if (changed.Count > 0) await API.Nodes.UpdateAsync(node.UID, changed);
                }
                catch (Exception e)
                {
                    UI.Toast().Error(T.t("Failed to save the node"), e.Message);
                    return;
                }
                foreach (var (field, value) in changed) node[field] = value;
                modal.Hide();
                onSaved?.Invoke();
            });
            modal.Content(UI.VStack().WS().Children(UI.TextBlock($"{node.Type} {node.UID}").Secondary().Small().PB(8), fields))
                 .SetFooterCommands(save, UI.Button(T.t("Cancel")).OnClick(() => modal.Hide()));
            modal.Show();
        }

        /// <summary>A suggested value for one of the given fields (or a new alias), sent to the workspace's admins.</summary>
        static void ShowSuggestionModal(Node node, HashSet<string> fields, bool aliases)
        {
            var modal = Dialog("Suggest a change");
            var targets = (fields ?? new HashSet<string>()).OrderBy(f => f).ToList();
            if (aliases) targets.Add(T.t("Alias"));
            var target = UI.Dropdown().Items(targets.Select((f, i) => UI.DropdownItem(f).SelectedIf(i == 0)).ToArray());
            var value = UI.TextBox("").SetPlaceholder(T.t("Suggested value"));
            var send = UI.Button(T.t("Send")).Primary().OnClickSpinWhile(async () =>
            {
                var what = target.SelectedItems.FirstOrDefault()?.Text;
                if (what == null || string.IsNullOrWhiteSpace(value.Text))
                {
                    UI.Toast().Warning(T.t("Choose what to change and write the suggested value"));
                    return;
                }
                try
                {
                    var label = node.GetString("Name") ?? node.GetString("Title") ?? node.GetString("FullName") ?? node.UID.ToString();
                    await API.Notifications.SendSuggestion(new SuggestionData { Positive = true, Title = $"{what} of {label} ({node.UID})", Text = value.Text.Trim() });
                    UI.Toast().Success(T.t("Suggestion sent"));
                    modal.Hide();
                }
                catch (Exception e) { UI.Toast().Error(T.t("Failed to send the suggestion"), e.Message); }
            });
            modal.Content(UI.VStack().WS().Children(UI.Label(T.t("Field")).SetContent(target), UI.Label(T.t("Value")).SetContent(value)))
                 .SetFooterCommands(send, UI.Button(T.t("Cancel")).OnClick(() => modal.Hide()));
            modal.Show();
        }

        /// <summary>
        /// One control per setting (a check box for a bool, a text box otherwise) writing back into the setting; an int
        /// that does not parse is reported to the validator. A title heads it when given, onlyThese limits the
        /// settings shown, onCreated is handed the stack built.
        /// </summary>
        static IComponent CreateSettingsHolderEditor(Validator validator, SettingsHolder settings, string title, string[] onlyThese, Action<Stack> onCreated)
        {
            var stack = UI.VStack().WS();
            if (!string.IsNullOrEmpty(title)) stack.Add(UI.TextBlock(title).SemiBold().PB(8));
            foreach (var setting in settings.Where(s => onlyThese == null || onlyThese.Contains(s.Name)))
            {
                IComponent control;
                if (setting.Type == "bool")
                    control = UI.CheckBox(setting.Name).Checked(setting.Value == "true").OnChange((c, _) => setting.Value = c.IsChecked ? "true" : "false");
                else
                {
                    var box = UI.TextBox(setting.Value ?? "").OnChange((tb, _) => setting.Value = tb.Text);
                    if (setting.Type == "int") box.Validation(tb => int.TryParse(tb.Text, out _) ? null : T.t("Enter a whole number"), validator);
                    control = UI.Label(setting.Name).SetContent(box.WS());
                }
                stack.Add(control);
            }
            if (!settings.Any()) stack.Add(UI.TextBlock(T.t("This task has no settings")).Secondary());
            onCreated?.Invoke(stack);
            return stack;
        }

        /// <summary>The data source's tasks: name, type, schedule and state, each with Run now and Remove; the one asked for comes first.</summary>
        static async Task<IComponent> RenderTasksList(string name, IReadOnlyList<ScheduledTask> tasks, UID128 taskToOpenInitially, ScheduledTaskType? type, Func<Task> onChange)
        {
            var list = UI.VStack().WS().Children(UI.TextBlock(name).SemiBold().PB(8));
            if (tasks == null || tasks.Count == 0) list.Add(UI.TextBlock(T.t($"No {type?.ToString() ?? name} task is set up")).Secondary());
            foreach (var task in (tasks ?? Array.Empty<ScheduledTask>()).OrderBy(t => t.UID == taskToOpenInitially ? 0 : 1))
            {
                list.Add(UI.Card(UI.HStack().WS().AlignItemsCenter().Children(
                    UI.VStack().Grow().Children(
                        UI.TextBlock(task.Name ?? task.TaskType).SemiBold(),
                        UI.TextBlock($"{task.TaskType} · {task.Schedule} · {(task.IsEnabled ? T.t("enabled") : T.t("disabled"))}").Secondary().Small()),
                    UI.Button(T.t("Run now")).OnClickSpinWhile(async () => { await API.DataSources.RunImmediately(task.UID); UI.Toast().Success(T.t("Task started")); },
                        onError: (b, e) => UI.Toast().Error(T.t("Failed to run the task"), e.Message)),
                    UI.Button(T.t("Remove")).Danger().OnClickSpinWhile(async () => { await API.DataSources.DisconnectUser(task.UID); if (onChange != null) await onChange(); },
                        onError: (b, e) => UI.Toast().Error(T.t("Failed to remove the task"), e.Message)))).Compact());
            }
            return list;
        }
    }
}
