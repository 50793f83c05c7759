/*
 * Shows a modal that lists the Outlook Desktop stores found on this machine, each with a checkbox,
 * and turns the user's choices into connector tasks to create or delete. The modal shell is built
 * in the constructor. Its body is deferred, so LoadStores queries the available stores and the
 * existing spaces only when that body is rendered. Checkbox handlers record pending changes in two
 * sets, and nothing is sent before Save. On Save, SaveOutlookSettings disconnects the marked
 * tasks, creates one task per newly checked store, and then runs each new task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;
using static TNT.T;
using UID;

namespace Mosaik.Components {
    public class ConfigureOutlookDesktop {
        private readonly Modal                _modal;
        /// <summary>
        /// Holds the ids of stores that were unchecked at load and have been checked since.
        /// Unchecking such a store again removes its id, so only net additions remain.
        /// </summary>
        private readonly HashSet<string>      _storesToConnect      = new();
        /// <summary>
        /// Holds the uids of tasks that were connected at load and whose checkbox has been cleared.
        /// Checking the box again removes the uid.
        /// </summary>
        private readonly HashSet<UID128> _tasksToDelete = new();

        public ConfigureOutlookDesktop() {
            _modal = Tesserae.UI.Modal(
                                  Tesserae.UI.TextBlock(t("Available Outlook Desktop Accounts"))
                                     .SemiBold()
                                     .Medium()
                                     .TextCenter()
                                     .WS())
                             .HideCloseButton()
                             .LightDismiss()
                             .PT(16)
                             .PB(16);

            // The modal is capped at 60% of the viewport height, while the store list inside it is
            // 40% tall and scrolls vertically.
            _modal.Content(
                      Tesserae.UI.Defer(BuildContent)
                              .W(450)
                              .PT(32)
                              .PL(16)
                              .PR(16)
                              .MaxHeight(60.vh()));
        }

        /// <summary>
        /// LoadStores is awaited before returning, so the store rows are already in the scroll area
        /// when the Save and Cancel row appears.
        /// </summary>
        private async Task<IComponent> BuildContent() {
            var content = ScrollBar.ScrollY(UI.VStack().WS().H(40.vh()));
            await LoadStores(content);

            return Tesserae.UI.VStack().S().Children(
                content,
                Tesserae.UI.HStack()
                       .WS()
                       .PT(48)
                       .JustifyContent(ItemJustify.Between)
                       .AlignItemsCenter()
                       .Children( 
                                 Tesserae.UI.Button(t("Save")) 
                                         .Primary()
                                         .OnClickSpinWhile(SaveAndClose),
                                 Tesserae.UI.Button(t("Cancel"))
                                         .OnClick(
                                                  () => _modal.Hide()
                                                 )
                                 )
                      );
        }

        /// <summary>
        /// The modal hides only after every disconnect, task creation and run has completed.
        /// </summary>
        private async Task SaveAndClose() {
            await SaveOutlookSettings();
            _modal.Hide();
        }

        private async Task LoadStores(Stack stack) {
            var available = await Desktop.GetOutlookDesktopStores();
            
            var existing = SpacesView.Spaces.Value;
            
            // An empty result adds only the help text, so no checkboxes are created and no changes
            // can be recorded.
            if (available.Count == 0) {
                stack.Add(UI.TextBlock(t("No accounts found. Make sure you have Outlook Desktop open. If you still don't see anything here, please open Outlook Desktop, restart Curiosity and try again.")));
                return;
            }
            
            // Maps each existing space's task uid to the StoreID setting of an OutlookDesktopTask,
            // where the first matching setting wins. Any other task type, or a task without that
            // setting, maps to null. ToDictionary throws if two spaces share a TaskUID.
            var existingToStoreId = existing.ToDictionary(
                                                          kv => kv.Value.TaskUID,
                                                          kv => {
                                                              {
                                                                  
                                                                  if (kv.Value is UserDataConnectorTask { TaskTypeName: "OutlookDesktopTask" } task) {
                                                                      if (task.Settings != null) {
                                                                          foreach (var setting in task.Settings) {
                                                                              if (setting.Name == "StoreID")
                                                                                  return setting.Value;
                                                                          }
                                                                      }
                                                                  }
                                                                  
                                                                  return (string?) null;
                                                              }
                                                          });
            
            // Inverts the map to StoreID → task uid and drops null or empty ids. Two tasks bound
            // to the same store would make this ToDictionary throw.
            var alreadyConnected = existingToStoreId
                                  .Where(kv => !string.IsNullOrEmpty(kv.Value))
                                  .ToDictionary(
                                                kv => kv.Value!,
                                                kv => kv.Key);

            foreach (var kv in available) {
                // In available, keys serve as store ids for matching and saving, and values are
                // the names shown beside each checkbox.
                var isAlreadyConnected = alreadyConnected.ContainsKey(kv.Key);
                
                var hs = Tesserae.UI.HStack().WS().AlignItemsCenter();
                
                var checkbox = UI.CheckBox("")
                                 .Checked(isAlreadyConnected)
                                 .OnChange((cb, e) => {
                                               // isAlreadyConnected is captured per row, so each
                                               // change is compared with the state at load rather
                                               // than with the previous click.
                                               if (isAlreadyConnected) {
                                                   var task = alreadyConnected[kv.Key]; 
                                                   
                                                   // we are toggling a checkbox that was already checked
                                                   // this means we want to delete this connection
                                                   if (cb.IsChecked) {
                                                       _tasksToDelete.Remove(task);
                                                   } else {
                                                       _tasksToDelete.Add(task);
                                                   }
                                               } else {
                                                   // was originally unchecked
                                                   if (cb.IsChecked) {
                                                       _storesToConnect.Add(kv.Key);
                                                   } else {
                                                       _storesToConnect.Remove(kv.Key);
                                                   }
                                               }
                                           });
                                 
                hs.Add(checkbox);
                hs.Add(UI.TextBlock(kv.Value).SemiBold().W(10).Grow());

                stack.Add(hs);   
            }
        }

        private async Task SaveOutlookSettings() {

            // Disconnects run one at a time and all finish before any new task is created.
            foreach (var toDelete in _tasksToDelete) {
                await DataSources.DisconnectUser(toDelete);
            }

            HashSet<UID128> toRun = new();
            
            foreach (var toConnect in _storesToConnect) {
                // Default options are fetched separately for each store, and their StoreID setting
                // is set to that store's id before the task is created.
                var settings = await DataSources.GetDefaultOptions(ScheduledTaskType.OutlookDesktop);
                
                foreach (var setting in settings) {
                    if (setting.Name == "StoreID") {
                        setting.Value = toConnect;
                    }
                }
                
                var task = await DataSources.NewTask(ScheduledTaskType.OutlookDesktop, settings);

                toRun.Add(task);
            }

            // New tasks start only after all of them have been created, each run awaited in turn.
            foreach (var task in toRun) {
                await DataSources.RunImmediately(task);
            }
        }
        
        public void Show() {
            _modal.Show();
        }

    }
}
