/*
 * Wraps an admin settings editor for a SettingsHolder with a shared validator and an optional Save
 * button. The editor is built lazily after the admin package loads.
 */
using Mosaik.FrontEnd.Admin;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Components
{
    public class TaskSettingsEditor
    {
        private ScheduledTaskType _taskType { get; set; }
        public IComponent Content { get; private set; }

        public Button SaveBtn { get; private set; }
        public Validator Validator { get; set; }

        private IComponent CreateEditor(SettingsHolder settings)
        {
            return Tesserae.UI.Defer(async () =>
            {
                // First Step is load UI.Admin
                await AdminBridge.LoadAdminPackage();
                return AdminBridge.CreateSettingsHolderEditor(Validator, settings, null, null, null);
            }).WS();
        }

        public TaskSettingsEditor(SettingsHolder settings, Func<Task> onSave = null)
        {
            // Created before the editor because the deferred editor is bound to this validator.
            Validator = Tesserae.UI.Validator();
            Content = CreateEditor(settings).S();
            Validator.Revalidate();

            // Without onSave, SaveBtn stays null and no button is created.
            if (onSave != null)
            {
                SaveBtn = Tesserae.UI.Button("Save")
                    .SetIcon(UIcons.TAKE)
                    .Primary();
                // Save stays disabled while the form is invalid, and the click handler checks
                // IsValid again before calling onSave.
                Validator.OnValidation((Tesserae.ValidationState validity)
                    => SaveBtn.Disabled(validity == ValidationState.Invalid));
                SaveBtn.OnClickSpinWhile(async () =>
                {
                    if (Validator.IsValid)
                        await onSave();
                });
            }
        }
    }
}
