/*
 * Builds a modal editor that creates, edits, deletes or resets an AI assistant template: its
 * image, name, two prompts, temperature and knowledge-source spaces. The constructor used decides
 * the mode by whether a template is passed in. Show then builds the controls, fills them from that
 * template or from built-in default prompts, and wires the action buttons to ChatAI calls.
 * Observables hold the image and the temperature, so their controls re-render on change, and the
 * image picker popup writes into the same image observable. Knowledge sources are saved at once
 * when editing, but when creating they are kept locally and attached after AddAssistant returns
 * the new assistant.
 */
using H5;
using H5.Core;
using Mosaik;
using Mosaik.API;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Components.Data
{
    public class AIAssistantTemplateEditor
    {
        /// <summary>
        /// Shared by three parts: the profile button in Show re-renders from it, the picker in
        /// ShowImgSelector reads and writes it, and Add, Update and Reset save or reset its value.
        /// </summary>
        private SettableObservable<string> _imageValue;
        /// <summary>
        /// Called after the modal is hidden. It gets the added, updated or deleted template, or
        /// null on Cancel.
        /// </summary>
        private Action<AIAssistantTemplate> _onHide;
        /// <summary>
        /// Null means create mode: the Add button shows and there are no Delete or Reset buttons.
        /// After a successful Update or Reset it is swapped for a new object with the same UID and
        /// the values just saved.
        /// </summary>
        private AIAssistantTemplate _aiAssistantTemplate = null;

        /// <summary>
        /// Entries shown by Help. The keys are the same ${...} placeholders used in the default
        /// prompts below, so the help text matches what the defaults contain.
        /// </summary>
        private readonly Dictionary<string, string> ChatAIVariableTypes = new Dictionary<string, string>
        {
            { "${LANGUAGE}", T.t("Language used by the app.") },
            { "${FIRSTNAME}", T.t("Your first name..") },
            { "${TODAY}", T.t("The current date.") },
            { "${ASSISTANTNAME}", T.t("The name of the assistant.") },
        };

        private readonly string[] _catAINames = new[]
        {
            "Whisker",
            "Mittens",
            "Luna",
            "Simba",
            "Gizmo",
            "Pixel",
            "Felix",
            "Shadow",
            "Ginger",
            "Tigger",
            "Paws",
            "Misty"
        };

        /// <summary>
        /// Create mode: no template is given, so the image observable starts at the default AI
        /// icon.
        /// </summary>
        public AIAssistantTemplateEditor(Action<AIAssistantTemplate> onHide)
        {
            _onHide = onHide;
            _aiAssistantTemplate = null;
            _imageValue = new(_aiAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg");
        }

        /// <summary>
        /// Edit mode: the image starts from the template's Image, or the default icon if that is
        /// null.
        /// </summary>
        public AIAssistantTemplateEditor(Action<AIAssistantTemplate> onHide, AIAssistantTemplate aiAssistantTemplate)
        {
            _onHide = onHide;
            _aiAssistantTemplate = aiAssistantTemplate;
            _imageValue = new(_aiAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg");
        }

        /// <summary>
        /// Builds a new modal and all its controls each time it is called. Everything lives in
        /// local closures, except the fields and whatever Update or Reset write back to
        /// _aiAssistantTemplate.
        /// </summary>
        public void Show()
        {
            // Chooses between the Delete and Reset buttons at the bottom: the default assistant
            // gets Reset and can't be deleted, while other existing templates get Delete.
            bool isDefaultGPT = _aiAssistantTemplate?.UID == AIAssistantSettings.DefaultAIAssistantUID;

            var md = SimpleModal.Modal();
            var content = SimpleModal.ContentStack().PT(0);

            var promptForChat = UI.TextArea("").H(250).ScrollY();
            var promptForContext = UI.TextArea("").H(250).ScrollY();
            // Render exposes the underlying element, so the monospace font is set straight on the
            // text area's style. This keeps prompt placeholders and line breaks easy to read.
            promptForChat.Render().style.fontFamily = "monospace";
            promptForContext.Render().style.fontFamily = "monospace";

            var name = SimpleModal.BigTextBox(T.t("Name..."), _aiAssistantTemplate?.Name)
                .Tooltip(T.t("Assistant name"), placement: TooltipPlacement.Top);

            var helpBtn = UI.Button("").W(32).SetIcon(UIcons.Question)
                .Tooltip(Help(), hideOnClick: false);

            // DeferSync rebuilds the profile button each time _imageValue changes, so a pick made
            // in the popup shows here at once.
            content.Add(UI.HStack().WS().AlignItemsCenter().Children(
                UI.DeferSync(_imageValue, currentImageValue => UI.Button("").ReplaceContent(UI.Image(currentImageValue).W(48).H(48)).Class("chat-profile").OnClick((b, e) => ShowImgSelector(b))),
                name.PL(8).W(200).Grow(1)
            ));

            content.Add(UI.Pivot().PT(12).WS()
                .Pivot("prompt-chat",
                    () => UI.Button("").SetText(T.t("Chat Prompt")).NoBorder().NoBackground().SemiBold().Ellipsis(),
                    () => promptForChat.WS())
                .Pivot("prompt-qa",
                    () => UI.Button("").SetText(T.t("Context Prompt")).NoBorder().NoBackground().SemiBold().Ellipsis(),
                    () => promptForContext.WS())
            );

            // A PromptChat of null falls back to the default chat prompt. An empty string counts
            // as set and is kept, and the Add/Update check later rejects it.
            promptForChat.SetText(_aiAssistantTemplate?.PromptChat != null ? _aiAssistantTemplate.PromptChat: "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                "Today is: ${TODAY}.\r\n" +
                "You're talking to ${FIRSTNAME}.\r\n" +
                "Your answers are helpful, informative, and concise.\r\n" +
                "When answering, use the user's preferred language (${LANGUAGE}), unless the user spoke to you in a different language. \r\n" +
                "If needed, use markdown in your answer.\r\n");

            promptForContext.SetText(_aiAssistantTemplate?.PromptQA != null ? _aiAssistantTemplate.PromptQA : 
                "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                "Your answers are helpful, informative, and based on context data given to you.\r\n" +
                "You always answer as concisely as possible, in an unbiased, comprehensive, and scholarly tone.\r\n" +
                "If needed, answer using markdown formatting, and  try to use direct quotes from the input to support arguments.\r\n" +
                "Write an answer for the question below based on the provided context.\r\n" +
                "If the context provides insufficient information, reply 'I cannot answer'.\r\n");

            // Edit mode starts from the template's temperature; create mode starts at Normal.
            var temperatureValue = new SettableObservable<AIAssistantTemperature>(_aiAssistantTemplate?.Temperature ?? AIAssistantTemperature.Normal);
            // The button row is rebuilt on each change. Clicking a button sets temperatureValue,
            // which re-renders the row with only that button marked Primary. This gives one button
            // per enum value, acting like a radio group.
            var temperature = UI.DeferSync(temperatureValue, currentTemp => UI.HStack().Children(((AIAssistantTemperature[])Enum.GetValues(typeof(AIAssistantTemperature))).Select(t =>
            {
                var btn = UI.Button(t.ToString()).OnClick(() => temperatureValue.Value = t);
                if (currentTemp == t)
                    btn.Primary();
                return btn;
            })));

            // Holds the chosen spaces in create mode only, since no assistant UID exists yet to
            // attach them to. The Add handler applies them after the assistant is created.
            var spacesToAddAsSource = new HashSet<UID128>();
            // Declared before it is assigned so the lambdas inside the Defer can call Refresh on
            // the very component they build.
            IDefer sourcesButton = null;

            // The lambda runs again on each Refresh. In edit mode it reads the current sources
            // from the assistant's outgoing "_HasKnowledgeSource" edges. In create mode it uses
            // spacesToAddAsSource, which the closure reads by variable, so a set reassigned below
            // shows on the next refresh.
            sourcesButton = UI.Defer(SpacesView.Spaces, async sp =>
            {
                var knowledgeSources = _aiAssistantTemplate != null ? (await Query.StartAt(_aiAssistantTemplate.UID).Out(null, "_HasKnowledgeSource").TakeAll().GetUIDsAsync()).UIDs.ToHashSet() : spacesToAddAsSource;

                // Only UserDefinedSpaceMetadata spaces are offered. An item is preselected when
                // its TaskUID is already among the sources.
                var allSpaces = sp.Values.Where(s => s is UserDefinedSpaceMetadata).Select(s => s.As<UserDefinedSpaceMetadata>())
                    .Select(s => UI.DropdownItem(SpacesView.TinySpaceLabel(s)).SetData(s).SelectedIf(knowledgeSources.Contains(s.TaskUID)))
                    .ToArray();

                // With no user-defined spaces there is nothing to choose from, so a Create Space
                // button takes the dropdown's place.
                return allSpaces.Any() ? (IComponent)UI.Dropdown().W(200).Multi().Items(allSpaces).OnChange((dd, evnt) =>
                {
                    // Builds the full new selection on each change, not a difference, so the set
                    // of sources is replaced as a whole.
                    var spacesToBeAdded = dd.SelectedItems.Select(i => i.Data).Select(s => s.TaskUID).ToArray().As<UID128[]>();

                    // Edit mode saves the new source list at once and refreshes only after the
                    // server call completes, so the dropdown reloads from saved edges. Create mode
                    // stores the selection locally and refreshes at once.
                    if (_aiAssistantTemplate != null)
                        ChatAI.SetKnowledgeSources(_aiAssistantTemplate.UID, spacesToBeAdded!).ContinueWith(a =>
                        {
                            // refresh button
                            sourcesButton.Refresh();
                        }).FireAndForget();
                    else
                    {
                        spacesToAddAsSource = spacesToBeAdded.ToHashSet();

                        sourcesButton.Refresh();
                    }
                })
                    : UI.Button("").W(200).SetText("Create Space").Tooltip(T.t("Create a space and add content to it to give the assistant a knowledge source."), placement: TooltipPlacement.Top)
                    .OnClick(() => SpaceEditorModal.NewSpaceModal(async s =>
                    {
                        // A newly created space becomes the only source passed: in edit mode it is
                        // sent as the single UID, and in create mode the local set is replaced,
                        // not added to.
                        if (_aiAssistantTemplate != null)
                            await ChatAI.SetKnowledgeSources(_aiAssistantTemplate.UID, s.TaskUID);
                        else
                        {
                            spacesToAddAsSource = new HashSet<UID128>();
                            spacesToAddAsSource.Add(s.TaskUID);
                        }

                        // Reruns the Defer lambda. The new space now exists, so the dropdown
                        // branch appears in place of the Create Space button.
                        sourcesButton.Refresh();
                    }, null, false, name.Text, false));
            });

            // Three columns: two equal fractions for the setting controls, plus a fixed 32px
            // column for the help button. The six cells added below fill two rows, labels on top
            // and controls under them.
            var settingsGrid = UI.Grid().Columns(1F.fr(), 1F.fr(), 32.px())
                .PT(32);
            settingsGrid.RowGap(12.px());
            settingsGrid.ColumnGap(12.px());

            settingsGrid.Add(UI.TextBlock(T.t("Conversation style:")).SemiBold());
            settingsGrid.Add(UI.TextBlock(T.t("Knowledge Source:")).SemiBold());
            settingsGrid.Add(UI.Empty());
            settingsGrid.Add(temperature);
            settingsGrid.Add(sourcesButton.PT(4));
            settingsGrid.Add(helpBtn);

            content.Add(settingsGrid.WS());

            content.Add(UI.HStack().PT(24).WS().JustifyContent(ItemJustify.End).Children(
                UI.Button(_aiAssistantTemplate == null ? T.t("Add") : T.t("Update")).Primary().OnClickSpinWhile(async () =>
                {
                    // Checks run in order and stop at the first failure: name, then chat prompt,
                    // then context prompt. Each failure shows a toast and leaves the modal open
                    // with nothing saved.
                    if (string.IsNullOrWhiteSpace(name.Text))
                    {
                        UI.Toast().Error(T.t("Please give a name to the AI Assistant"));
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(promptForChat.Text))
                    {
                        UI.Toast().Error(T.t("Please enter a chat prompt for the AI Assistant"));
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(promptForContext.Text))
                    {
                        UI.Toast().Error(T.t("Please enter a Q&A prompt for the AI Assistant"));
                        return;
                    }

                    // Create path: add the assistant first, because knowledge sources need the UID
                    // it returns.
                    if (_aiAssistantTemplate == null)
                    {
                        try
                        {
                            var aiTemplate = await ChatAI.AddAssistant(new AIAssistantTemplate
                            {
                                Image = _imageValue.Value,
                                Name = name.Text,
                                PromptChat = promptForChat.Text,
                                PromptQA = promptForContext.Text,
                                Temperature = temperatureValue.Value
                            });

                            // Sources are only set when some were picked. An empty set means no
                            // extra call.
                            if (spacesToAddAsSource.Any())
                            {
                                await ChatAI.SetKnowledgeSources(aiTemplate.UID, spacesToAddAsSource.ToArray());
                            }

                            // The modal closes only once both calls succeed. The callback then
                            // gets the template returned by AddAssistant.
                            md.Hide();

                            _onHide(aiTemplate);
                        }
                        catch (Exception e)
                        {
                            // Any exception from AddAssistant or SetKnowledgeSources ends up here.
                            // The modal stays open, so the user can change values and press Add
                            // again.
                            UI.Toast().Error(e.Message);
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Knowledge sources aren't part of this update. In edit mode they were
                            // already saved by the dropdown handler.
                            await ChatAI.UpdateAssistant(_aiAssistantTemplate.UID, new AIAssistantTemplate
                            {
                                Image = _imageValue.Value,
                                Name = name.Text,
                                PromptChat = promptForChat.Text,
                                PromptQA = promptForContext.Text,
                                Temperature = temperatureValue.Value
                            });

                            // Makes a new local copy with the old UID and the values just sent, so
                            // the callback and any later action in this modal use current data.
                            _aiAssistantTemplate = new AIAssistantTemplate
                            {
                                UID = _aiAssistantTemplate.UID,
                                Image = _imageValue.Value,
                                Name = name.Text,
                                PromptChat = promptForChat.Text,
                                PromptQA = promptForContext.Text,
                                Temperature = temperatureValue.Value
                            };

                            md.Hide();

                            _onHide(_aiAssistantTemplate);
                        }
                        catch (Exception e)
                        {
                            // Same failure handling as Add: a toast, and the modal stays open.
                            UI.Toast().Error(e.Message);
                            return;
                        }
                    }
                }),

                UI.If(_aiAssistantTemplate != null && !isDefaultGPT, UI.Button(T.t("Delete")).SetIcon(UIcons.Trash, "var(--tss-danger-background-color)").OnClickSpinWhile(async () =>
                {
                    // No try/catch here, unlike Add/Update. The modal hides and the callback runs
                    // only if the delete call completes.
                    await ChatAI.DeleteAssistant(_aiAssistantTemplate.UID);
                    md.Hide();
                    // The callback gets the template that was deleted, so the caller can tell
                    // which assistant to drop.
                    _onHide(_aiAssistantTemplate);
                })),

                UI.If(isDefaultGPT, UI.Button(T.t("Reset")).SetIcon(UIcons.Undo, "var(--tss-danger-background-color)").OnClickSpinWhile(async () =>
                {
                    // Reset keeps the modal open. It writes fixed defaults to the server, rebuilds
                    // the local template, and then pushes the same values into every control so
                    // the open form matches what was saved.
                    try
                    {
                        await ChatAI.UpdateAssistant(_aiAssistantTemplate.UID, new AIAssistantTemplate
                        {
                            Image = "./assets/img/icons/ai.svg",
                            Name = "AI Assistant",
                            PromptChat = "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                            "Today is: ${TODAY}.\r\n" +
                            "You're talking to ${FIRSTNAME}.\r\n" +
                            "Your answers are helpful, informative, and concise.\r\n" +
                            "When answering, use the user's preferred language (${LANGUAGE}), unless the user spoke to you in a different language. \r\n" +
                            "If needed, use markdown in your answer.\r\n",
                            PromptQA = "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                            "Your answers are helpful, informative, and based on context data given to you.\r\n" +
                            "You always answer as concisely as possible, in an unbiased, comprehensive, and scholarly tone.\r\n" +
                            "If needed, answer using markdown formatting, and  try to use direct quotes from the input to support arguments.\r\n" +
                            "Write an answer for the question below based on the provided context.\r\n" +
                            "If the context provides insufficient information, reply 'I cannot answer'.\r\n",
                            Temperature = AIAssistantTemperature.Normal
                        });

                        // Keeps the UID and replaces every other field, so a later Update in this
                        // same modal starts from the reset values.
                        _aiAssistantTemplate = new AIAssistantTemplate
                        {
                            UID = _aiAssistantTemplate.UID,
                            Image = "./assets/img/icons/ai.svg",
                            Name = "AI Assistant",
                            PromptChat = "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                            "Today is: ${TODAY}.\r\n" +
                            "You're talking to ${FIRSTNAME}.\r\n" +
                            "Your answers are helpful, informative, and concise.\r\n" +
                            "When answering, use the user's preferred language (${LANGUAGE}), unless the user spoke to you in a different language. \r\n" +
                            "If needed, use markdown in your answer.\r\n",
                            PromptQA = "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                            "Your answers are helpful, informative, and based on context data given to you.\r\n" +
                            "You always answer as concisely as possible, in an unbiased, comprehensive, and scholarly tone.\r\n" +
                            "If needed, answer using markdown formatting, and  try to use direct quotes from the input to support arguments.\r\n" +
                            "Write an answer for the question below based on the provided context.\r\n" +
                            "If the context provides insufficient information, reply 'I cannot answer'.\r\n",
                            Temperature = AIAssistantTemperature.Normal
                        };

                        name.Text = "AI Assistant";
                        // Setting the observable re-renders the profile button through DeferSync;
                        // the text boxes are set directly below.
                        _imageValue.Value = "./assets/img/icons/ai.svg";

                        promptForChat.Text =
                            "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                            "Today is: ${TODAY}.\r\n" +
                            "You're talking to ${FIRSTNAME}.\r\n" +
                            "Your answers are helpful, informative, and concise.\r\n" +
                            "When answering, use the user's preferred language (${LANGUAGE}), unless the user spoke to you in a different language. \r\n" +
                            "If needed, use markdown in your answer.\r\n";

                        promptForContext.Text = "You are ${ASSISTANTNAME}, an AI assistant by Northbeam, based on a large language model.\r\n" +
                            "Your answers are helpful, informative, and based on context data given to you.\r\n" +
                            "You always answer as concisely as possible, in an unbiased, comprehensive, and scholarly tone.\r\n" +
                            "If needed, answer using markdown formatting, and  try to use direct quotes from the input to support arguments.\r\n" +
                            "Write an answer for the question below based on the provided context.\r\n" +
                            "If the context provides insufficient information, reply 'I cannot answer'.\r\n";

                        // Triggers the temperature row to redraw with Normal marked Primary.
                        temperatureValue.Value = AIAssistantTemperature.Normal;
                    }
                    catch (Exception e)
                    {
                        UI.Toast().Error(e.Message);
                        return;
                    }
                })),

                UI.Button(T.t("Cancel")).OnClick(() =>
                {
                    // Nothing is saved. The callback gets null, unlike the save and delete paths,
                    // which pass a template.
                    md.Hide();

                    _onHide(null);
                })
            ));

            md.Content(content);
            md.Show();
        }

        /// <summary>
        /// Makes the tooltip shown by the help button. SelectMany turns each variable entry into
        /// two cells, key and description, so the two-column grid (1fr to 3fr) fills one row per
        /// variable.
        /// </summary>
        IComponent Help()
        {
            var helpStack = UI.VStack().P(8).Children(
                UI.TextBlock(T.t("You can use these variables in your prompt:")).SemiBold(),
                UI.Grid(1F.fr(), 3F.fr()).WS().Children(ChatAIVariableTypes.SelectMany(kv => new TextBlock[]
                {
                    UI.TextBlock(kv.Key).WS().Ellipsis().SemiBold(),
                    UI.TextBlock(kv.Value).WS().Ellipsis().PL(16),
                }).ToArray())
            );

            return helpStack;
        }

        /// <summary>
        /// Opens a popup anchored to the profile button. Observe rebuilds the grid whenever
        /// _imageValue changes, so the active highlight follows each click without reopening the
        /// popup.
        /// </summary>
        void ShowImgSelector(Button imgBtn)
        {
            var imgSelectContent = UI.HStack().Wrap().W(310).H(160).ScrollY();

            Tippy.ShowFor(imgBtn, imgSelectContent, out _);
            _imageValue.Observe(currentImageValue =>
            {
                imgSelectContent.Clear();

                // Runs from 0 through 32 inclusive, which gives 33 choices. Index 0 is the default
                // icon and 1–32 are numbered images; for example, i = 5 gives
                // "./assets/img/catgpt/catgpt-5.jpeg".
                for (int i = 0; i <= 32; i++)
                {
                    var img = i == 0 ? "./assets/img/icons/ai.svg" : $"./assets/img/catgpt/catgpt-{i}.jpeg";
                    var btn = UI.Button("").ReplaceContent(UI.Image(img).W(48).H(48)).Class("chat-profile");
                    
                    // The saved value is a path string, so it is matched against each path by
                    // exact comparison. A custom image outside this set leaves no button
                    // highlighted.
                    if (img == currentImageValue)
                        UI.Class(btn, "chat-profile-active");
                    
                    // img is declared inside the loop body, so each click handler keeps its own
                    // path. Setting the value updates the profile button and redraws this grid.
                    btn.OnClick(() => _imageValue.Value = img);
                    imgSelectContent.Add(btn);
                }
            });
        }
    }
}
