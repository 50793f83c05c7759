/*
 * Builds the settings page for the AI chat feature: an on/off dropdown, a model picker with a
 * runner status indicator and per-model options, and a row of assistant template cards. Picking a
 * model or toggling the feature goes through Set, which connects the scheduled task behind that
 * model's backend, disconnects the other two, loads that task's stored settings, adds defaults and
 * queued user edits, and saves them back. Set is serialized by a single-slot semaphore. Edits from
 * the option controls are queued in a shared list and flushed by a debounced call to Set. On
 * construction the stored settings of the three tasks are probed in the background to infer the
 * current model, and the templates are loaded, then reloaded whenever one is created, edited or
 * re-rendered by its card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using Mosaik.Core.Shared;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;
using static H5.Core.dom;
using static TNT.T;

namespace Mosaik.Components.Data;

using UI = Tesserae.UI;

/// <summary>
/// Shared state between the constructor's UI callbacks and Set is the last loaded backend settings,
/// the selected model, the enabled flag and the queue of pending edits.
/// </summary>
public class AIAssistantSettings : IComponent
{
    /// <summary>
    /// Identifier of the built-in assistant. Cards with this UID get fixed display values, and it
    /// is the fallback default when the interface settings name no selected template. The
    /// expression-bodied property builds a new value on each read.
    /// </summary>
    public static UID.UID128 DefaultAIAssistantUID => new UID.UID128("defaULtAiASSistaNt1111");
    public static UID.UID128 DefaultAIAssistantCommandUID => new UID.UID128("deFAULtaiasSiStAntCmD1");

    /// <summary>
    /// The whole page, built once in the constructor and returned by Render.
    /// </summary>
    private readonly IComponent _content;
    /// <summary>
    /// Assistant cards. RefreshAsync clears and refills the list, and the Assistants area redraws
    /// its card row on every change to it.
    /// </summary>
    private readonly ObservableList<AIAssistantTemplateComponent> _templates;
    /// <summary>
    /// Stored settings of the backend task read last. It is null until the background probe or Set
    /// assigns it. GetModelSettings takes initial control values from it, and Set hands it to
    /// SetSettings to be completed and saved.
    /// </summary>
    private SettingsHolder? _currentModelSettings;
    /// <summary>
    /// Null until settings were loaded. Only the explanatory text reads it, to decide whether the
    /// on-device note appears.
    /// </summary>
    private bool? _hasLlamaOption;
    /// <summary>
    /// Deferred status indicator for the model runner. It is refreshed after each model change so
    /// that it queries the runner state again.
    /// </summary>
    private readonly IDefer _checkModelButton;
    /// <summary>
    /// Page parameter whose value is parsed as a template UID; a matching template's editor opens
    /// shortly after the page is built.
    /// </summary>
    public const string CHAT_SELECTOR_PARAMETER = "chat";
    
    /// <summary>
    /// Scheduled-task identifiers of the three backends. GetSettings and SetSettings map every
    /// model to exactly one of them, and all on-device models share the last one.
    /// </summary>
    private static UID.UID128 LLamaServerTaskUID => new UID.UID128("LLamaServer11111111111");
    private static UID.UID128 LLamaTaskUID => new UID.UID128("LLamA11111111111111111");
    private static UID.UID128 ChatGPTTaskUID => new UID.UID128("ChatGPT111111111111111");
    /// <summary>
    /// These defaults are written by SetSettings only when the stored on-device settings lack the
    /// key. The controls also show them when the key is absent. The timeout is in minutes, matching
    /// the TimeoutMinutes key.
    /// </summary>
    private const bool _defaultUseGPU = false;
    private const int _defaultGpuLayers = 1000;
    private const int _defaultContext = 2048;
    private const int _defaultTimeout = 15;

    /// <summary>
    /// Turns the feature on with the given model, or off. Enabling leaves at most one backend task
    /// connected, then loads, completes and saves that task's settings and selects the model.
    /// Disabling disconnects all three tasks. If any chat exists, the user must first confirm a
    /// dialog warning that chats will be deleted; on any other answer nothing is disconnected.
    /// Either way the interface settings are reloaded afterwards, and the enabled flag is taken
    /// from them.
    /// </summary>
    private async Task Set(bool enable, AIModel? model)
    {
        // A second call, for example from the debounced save while a dialog from this call is
        // still open, waits here until this call finishes. The finally block releases the slot
        // even after the early return in the catch.
        await _once.WaitAsync();
        try
        {
            try
            {
                if (enable)
                {
                    // If no model has been inferred or picked yet, enabling falls back to GPT-3.5.
                    model ??= AIModel.ChatGptGpt35Turbo;

                    // Deactivate all other schedulers
                    switch (model.Value)
                    {
                        // The chosen backend is connected before the others are disconnected. An
                        // unlisted model throws in the default case before any settings are read.
                        case AIModel.ChatGptGpt35Turbo:
                        case AIModel.ChatGptGpt4:
                            await DataSources.SimpleConnect(ScheduledTaskType.ChatGPT);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaEmbedded);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaServer);
                            break;
                        case AIModel.LLamaServer:
                            await DataSources.SimpleConnect(ScheduledTaskType.LLamaServer);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaEmbedded);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.ChatGPT);
                            break;
                        // All on-device models run on the one embedded runner task. Which model
                        // file it uses is set through the ModelPath value that SetSettings writes.
                        case AIModel.LLama2GpuMetaSevenChatQ3KM:
                        case AIModel.LLama2GpuMetaThirteenChatQ3KM:
                        case AIModel.LLama2GpuMetaSeventyChatQ3KM:
                        case AIModel.MistralGpuSevenInstructQ3KM:
                        case AIModel.MistralGpuLiteSevenQ3KM:
                        case AIModel.MistralGpuSmallQ3KM:
                        case AIModel.PhiWindowsQuentin2FP16BIN:
                        case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
                        case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
                            await DataSources.SimpleConnect(ScheduledTaskType.LLamaEmbedded);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.ChatGPT);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaServer);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(model), model, null);
                    }

                    // Settings are read fresh from the chosen backend's task. If that task is not
                    // found, GetSettings returns an empty holder, which SetSettings then fills and
                    // saves.
                    _currentModelSettings = await GetSettings(model.Value);
                    _hasLlamaOption = HasLlamaOption(_currentModelSettings);
                    // Writes model-specific values, applies and clears the queued edits, then
                    // saves to the task.
                    await SetSettings(model.Value, _currentModelSettings, userSettings);
                    // Changing the selected model rebuilds the options panel and the explanatory
                    // text from the settings just loaded.
                    _selectedModel.Value = model.Value;
                    _checkModelButton.Refresh();
                }
                else
                {
                    // Only whether any chat exists matters here, so at most 20 are fetched.
                    var chats = await ChatAI.ListChats(20, 0);
                    if (chats.Length > 0)
                    {
                        var delete = await UI
                            .Dialog(
                                T.t("Disabling this feature will delete all existing AI chats."),
                                true
                            )
                            .OkCancelAsync(b => b.SetText("Disable feature").Danger());

                        // Any response other than OK leaves all three tasks as they were.
                        if (delete == Dialog.Response.OK)
                        {
                            await DataSources.SimpleDisconnect(ScheduledTaskType.ChatGPT);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaEmbedded);
                            await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaServer);
                        }
                    }
                    else
                    {
                        await DataSources.SimpleDisconnect(ScheduledTaskType.ChatGPT);
                        await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaEmbedded);
                        await DataSources.SimpleDisconnect(ScheduledTaskType.LLamaServer);
                    }
                }

                // Reloads the interface settings so that HasChatAI reflects the connect or
                // disconnect just made.
                await App.RefreshUISettings(true, false, true);

                // Assigning the flag re-runs its observer, which rebuilds the on/off items and
                // shows or fades the model and assistant areas.
                _enabled.Value = App.InterfaceSettings.HasChatAI;
                _checkModelButton.Refresh();
            }
            catch (Exception e)
            {
                // On failure, the stored settings are reloaded for the requested model (or GPT-3.5
                // if none), so the option panel and the status indicator reflect what is stored.
                // The selected model and the enabled flag are not reset here.
                console.error("Failed to set model", e);

                _currentModelSettings = await GetSettings(model ?? AIModel.ChatGptGpt35Turbo);
                _hasLlamaOption = HasLlamaOption(_currentModelSettings);
                _checkModelButton.Refresh();
                return;
            }
        }
        finally
        {
            _once.Release();
        }
    }
    
    /// <summary>
    /// Any of these keys marks the settings as belonging to the on-device runner.
    /// </summary>
    private bool HasLlamaOption(SettingsHolder ls)
    {
        // Only the presence of a key matters, not its value. An empty holder gives false.
        return ls.TryGet("UseGPU", out _) ||
               ls.TryGet("LayersOnGPU", out _) ||
               ls.TryGet("LowMemory", out _) ||
               ls.TryGet("TimeoutMinutes", out _);
    }

    /// <summary>
    /// Infers the model from one task's settings by checking, in order: a ChatGPT model name under
    /// Model, then a ServerUrl key, then a ModelPath mapped through LlamaModelHelper. It returns
    /// null when none apply, for example for the empty holder used when no task was found.
    /// </summary>
    private AIModel? GetModel(SettingsHolder modelSettings)
    {
        // A Model value that does not parse as ChatGPTModel falls through to the later checks. A
        // value that parses to something other than the two listed members throws.
        if (modelSettings.TryGet("Model", out var modelSetting) && Enum.TryParse<ChatGPTModel>(modelSetting.Value, out var chatGptModel))
        {
            switch (chatGptModel)
            {
                case ChatGPTModel.Gpt35Turbo:
                    return AIModel.ChatGptGpt35Turbo;
                case ChatGPTModel.Gpt4:
                    return AIModel.ChatGptGpt4;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // The presence of the key alone selects the hosted server; its value is not inspected.
        if (modelSettings.TryGet("ServerUrl", out _))
        {
            return AIModel.LLamaServer;
        }

        if (modelSettings.TryGet("ModelPath", out var modelPath))
        {
            return LlamaModelHelper.AIModelFromPath(modelPath.Value);
        }

        return null;
    }

    /// <summary>
    /// Maps the model to its backend task and fetches that task's stored settings. A missing task
    /// yields an empty holder instead of an error, so the caller can fill it and save. Other
    /// failures propagate, and an unlisted model throws.
    /// </summary>
    private static async Task<SettingsHolder> GetSettings(AIModel model)
    {
        try
        {
            switch (model)
            {
                case AIModel.ChatGptGpt35Turbo:
                case AIModel.ChatGptGpt4:
                    return await Scheduling.GetSettings(ChatGPTTaskUID);
                case AIModel.LLamaServer:
                    return await Scheduling.GetSettings(LLamaServerTaskUID);
                case AIModel.LLama2GpuMetaSevenChatQ3KM:
                case AIModel.LLama2GpuMetaThirteenChatQ3KM:
                case AIModel.LLama2GpuMetaSeventyChatQ3KM:
                case AIModel.MistralGpuSevenInstructQ3KM:
                case AIModel.MistralGpuLiteSevenQ3KM:
                case AIModel.MistralGpuSmallQ3KM:
                case AIModel.PhiWindowsQuentin2FP16BIN:
                case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
                case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
                    return await Scheduling.GetSettings(LLamaTaskUID);
                default:
                    throw new ArgumentOutOfRangeException(nameof(model), model, null);
            }
        }
        catch (REQ.NotFoundException)
        {
            return new SettingsHolder(Array.Empty<Setting>());
        }
    }

    /// <summary>
    /// Completes the holder for the model and saves it to that backend's task. The ChatGPT models
    /// overwrite Model. The hosted server adds nothing of its own. Each on-device model overwrites
    /// ModelPath and PromptTemplate and adds the four runner keys only when they are absent, so
    /// values chosen earlier survive a switch between on-device models. Queued user edits run after
    /// these writes and before the save, so they take precedence.
    /// </summary>
    private static async Task SetSettings(AIModel model, SettingsHolder ls, List<Action<SettingsHolder>> userSettings)
    {
        switch (model)
        {
            case AIModel.ChatGptGpt35Turbo:
                ls.Get("Model").Value = ChatGPTModel.Gpt35Turbo.ToString();
                ApplyUserSettings();
                await DataSources.UpdateSettings(ChatGPTTaskUID, ls);
                break;
            case AIModel.ChatGptGpt4:
                // Example: picking GPT-4 stores Model = "Gpt4", the enum member's name.
                ls.Get("Model").Value = ChatGPTModel.Gpt4.ToString();
                ApplyUserSettings();
                await DataSources.UpdateSettings(ChatGPTTaskUID, ls);

                break;
            case AIModel.LLamaServer:
                ApplyUserSettings();
                await DataSources.UpdateSettings(LLamaServerTaskUID, ls);

                break;
            case AIModel.LLama2GpuMetaSevenChatQ3KM:
            case AIModel.LLama2GpuMetaThirteenChatQ3KM:
            case AIModel.LLama2GpuMetaSeventyChatQ3KM:
                // Example: for Llama2 7B, a stored holder that already has UseGPU = "True" keeps
                // it, while a missing ContextSize becomes "2048" and a missing LayersOnGPU becomes
                // "1000".
                ls.Get("ModelPath").Value = AIModelPath(model);
                // The prompt template is fixed per model family (AlpacaWithContext here; ChatML,
                // Llama3 and AmazonMistral below). No control on this page queues a PromptTemplate
                // edit.
                ls.Get("PromptTemplate").Value = "AlpacaWithContext";
                // Absent keys get their defaults as text: "False", "1000", "2048" and "15".
                if(!ls.TryGet("UseGPU", out _)) ls.Get("UseGPU").Value = _defaultUseGPU.ToString();
                if(!ls.TryGet("LayersOnGPU", out _)) ls.Get("LayersOnGPU").Value = _defaultGpuLayers.ToString();
                if(!ls.TryGet("ContextSize", out _)) ls.Get("ContextSize").Value = _defaultContext.ToString();
                if(!ls.TryGet("TimeoutMinutes", out _)) ls.Get("TimeoutMinutes").Value = _defaultTimeout.ToString();
                ApplyUserSettings();
                await DataSources.UpdateSettings(LLamaTaskUID, ls);
                break;
            // Same steps as the Llama2 group above, with the ChatML template.
            case AIModel.MistralGpuSevenInstructQ3KM:
            case AIModel.MistralGpuSmallQ3KM:
            case AIModel.PhiWindowsQuentin2FP16BIN:
                ls.Get("ModelPath").Value = AIModelPath(model);
                ls.Get("PromptTemplate").Value = "ChatML";
                if(!ls.TryGet("UseGPU", out _)) ls.Get("UseGPU").Value = _defaultUseGPU.ToString();
                if(!ls.TryGet("LayersOnGPU", out _)) ls.Get("LayersOnGPU").Value = _defaultGpuLayers.ToString();
                if(!ls.TryGet("ContextSize", out _)) ls.Get("ContextSize").Value = _defaultContext.ToString();
                if(!ls.TryGet("TimeoutMinutes", out _)) ls.Get("TimeoutMinutes").Value = _defaultTimeout.ToString();
                ApplyUserSettings();
                await DataSources.UpdateSettings(LLamaTaskUID, ls);
                break;
            // Same steps, with the Llama3 template.
            case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
            case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
                ls.Get("ModelPath").Value = AIModelPath(model);
                ls.Get("PromptTemplate").Value = "Llama3";
                if(!ls.TryGet("UseGPU", out _)) ls.Get("UseGPU").Value = _defaultUseGPU.ToString();
                if(!ls.TryGet("LayersOnGPU", out _)) ls.Get("LayersOnGPU").Value = _defaultGpuLayers.ToString();
                if(!ls.TryGet("ContextSize", out _)) ls.Get("ContextSize").Value = _defaultContext.ToString();
                if(!ls.TryGet("TimeoutMinutes", out _)) ls.Get("TimeoutMinutes").Value = _defaultTimeout.ToString();
                ApplyUserSettings();
                await DataSources.UpdateSettings(LLamaTaskUID, ls);
                break;
           // Same steps, with the AmazonMistral template.
           case AIModel.MistralGpuLiteSevenQ3KM:
                ls.Get("ModelPath").Value = AIModelPath(model);
                ls.Get("PromptTemplate").Value = "AmazonMistral";
                if(!ls.TryGet("UseGPU", out _)) ls.Get("UseGPU").Value = _defaultUseGPU.ToString();
                if(!ls.TryGet("LayersOnGPU", out _)) ls.Get("LayersOnGPU").Value = _defaultGpuLayers.ToString();
                if(!ls.TryGet("ContextSize", out _)) ls.Get("ContextSize").Value = _defaultContext.ToString();
                if(!ls.TryGet("TimeoutMinutes", out _)) ls.Get("TimeoutMinutes").Value = _defaultTimeout.ToString();
                ApplyUserSettings();
                await DataSources.UpdateSettings(LLamaTaskUID, ls);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(model), model, null);
        }

        return;

        // Runs the queued edits in the order they were made, so a later edit to a key overwrites
        // an earlier one. For example, typing two server addresses within the debounce window
        // saves only the second.
        void ApplyUserSettings()
        {
            foreach (var op in userSettings)
            {
                op(ls);
            }

            // Empties the shared queue in place, since the list is held in a readonly field and
            // cannot be replaced; queued edits are therefore applied to exactly one save and never
            // replayed on the next one.
            userSettings.Clear();
        }
    }

    /// <summary>
    /// Mirrors HasChatAI, read at construction and again after each Set. Its observer drives the
    /// on/off dropdown and the visibility of the model and assistant areas.
    /// </summary>
    private readonly SettableObservable<bool> _enabled = new(App.InterfaceSettings.HasChatAI);
    /// <summary>
    /// Null until the background probe infers a model or Set picks one. The model dropdown and the
    /// options panel observe it, and the options panel in turn refreshes the text.
    /// </summary>
    private readonly SettableObservable<AIModel?> _selectedModel = new(null);

    /// <summary>
    /// Each queued closure captures the control's value at the moment it changed, not at the moment
    /// the save runs.
    /// </summary>
    private readonly List<Action<SettingsHolder>> userSettings = [];
    /// <summary>
    /// Single-slot lock held for the whole of Set, including any dialog Set shows.
    /// </summary>
    private readonly SingleSemaphoreSlim _once = new SingleSemaphoreSlim();

    /// <summary>
    /// Builds every part of the page and wires the observers. It starts the background probe of
    /// stored settings and the first template load without awaiting them. When the chat parameter
    /// is present, it opens that template's editor after a 500 ms debounce.
    /// </summary>
    public AIAssistantSettings(Parameters state)
    {
        _templates = new ObservableList<AIAssistantTemplateComponent>([]);

        // Explanatory text under the model picker. It is rebuilt only when deferModel refreshes
        // it, so it reads _hasLlamaOption as it stands at that moment.
        var text = UI.DeferSync(() =>
        {
            // For the ChatGPT models, the on-device alternative is mentioned only when the loaded
            // settings carry an on-device key.
            if (_selectedModel.Value == AIModel.ChatGptGpt35Turbo || _selectedModel.Value == AIModel.ChatGptGpt4)
            {
                return UI.VStack().WS().Children(
                    UI.TextBlock(TNT.T.t("This feature leverages ChatGPT models from OpenAI to generate text in response to your questions. To do so, the app will send some of your data to OpenAI, which may retain it for up to 30 days for abuse monitoring purposes. Please note that your data won't be used to train any AI models. For more information on OpenAI's privacy policies, you can check out their <a href='https://openai.com/policies/api-data-usage-policies'>website</a>."), true)
                        .Wrap().TextCenter().Secondary().Class("onboarding-note").AlignCenter(),
                    UI.If(_hasLlamaOption.HasValue && _hasLlamaOption.Value,
                        UI.TextBlock(TNT.T.t("You can also choose to use a local AI model for a private, on-device experience. This will increase the app CPU and memory usage when interacting with the AI features."), true).Wrap().TextCenter().Secondary().Class("onboarding-note").AlignCenter())
                    );
            }
            else if (_selectedModel.Value == AIModel.LLamaServer)
            {
                return UI.VStack().WS().Children(
                    UI.TextBlock(TNT.T.t("This feature leverages an externally hosted Quillhaven instance to generate text in response to your questions"), true)
                        .Wrap().TextCenter().Secondary().Class("onboarding-note").AlignCenter());
            }
            else
            {
                // Also reached when no model is selected. The on-device note then appears only if
                // the loaded settings carry an on-device key; otherwise nothing is shown.
                return UI.If(_hasLlamaOption.HasValue && _hasLlamaOption.Value,
                        UI.TextBlock(TNT.T.t(
                                "This feature leverages a local AI model to generate text in response to your questions. None of your data will be sent to the cloud with this model. This will increase the app CPU and memory usage when interacting with the AI features."), true)
                            .Wrap().TextCenter().Secondary().Class("onboarding-note").AlignCenter());
            }
        });

        // Probes the three scheduled tasks in a fixed order. Each success overwrites the previous
        // result, so the last task that exists wins: the on-device task over the hosted server,
        // and the hosted server over ChatGPT. Failures are ignored. If all three fail, the
        // settings are an empty holder, as for a task that has never been configured.
        Task.Run(async () =>
        {
            try
            {
                _currentModelSettings = await Scheduling.GetSettings(ChatGPTTaskUID);
            }
            catch
            {
            }

            try
            {
                _currentModelSettings = await Scheduling.GetSettings(LLamaServerTaskUID);
            }
            catch
            {
            }

            try
            {
                _currentModelSettings = await Scheduling.GetSettings(LLamaTaskUID);
            }
            catch
            {
            }

            // Example: if the ChatGPT task exists but the other two are not found, the ChatGPT
            // settings remain, and GetModel reads the model from their Model value.
            _currentModelSettings ??= new SettingsHolder(Array.Empty<Setting>());
            _hasLlamaOption = HasLlamaOption(_currentModelSettings);
            // Assigning the inferred model rebuilds the options panel and the text. A null result
            // makes the model dropdown show its error.
            _selectedModel.Value = GetModel(_currentModelSettings);
        });

        // The _enabled observer replaces its items each time the flag changes, so the shown
        // selection follows the flag.
        var enableAIDropdown = UI.Dropdown();

        // Refreshes the text before returning the new panel, so both describe the same model.
        var deferModel = UI.Defer(_selectedModel, async (currentSelectedModel) =>
        {
            text.Refresh();
            return GetModelSettings(currentSelectedModel);
        });

        // Queries the runner state and shows one icon per state. While the model is not
        // downloaded, it shows a download button that turns into a progress bar. Refreshes are
        // debounced by one second, and a spinner shows while the state loads.
        _checkModelButton = UI.Defer(async () =>
            {
                var state = await ChatAI.GetModelRunnerState();

                var downloading = new SettableObservable<bool>(false);
                var pg = UI.ProgressIndicator().Indeterminated().Tooltip(TNT.T.t("Downloading AI model")).H(8).W(40);

                // Messages have the form type|number|rest, split into at most three parts. Only
                // ModelDownload messages move the bar and switch the button to it; for example,
                // "ModelDownload|0.5|x" passes 0.5 to the bar. A message with fewer than three
                // parts or an unknown type throws and is only logged.
                Websocket.Subscribe(_checkModelButton, SocketMsgType.ChatGPTResponse, msg =>
                {
                    try
                    {
                        var parts = msg.Split(new[] { '|' }, 3, StringSplitOptions.None);
                        var t = (ProgressMessages)Enum.Parse(typeof(ProgressMessages), parts[0]);
                        var f = float.Parse(parts[1]);
                        var h = parts[2];

                        if (t == ProgressMessages.ModelDownload)
                        {
                            pg.Progress(f);
                            downloading.Value = true;
                        }
                    }
                    catch
                    {
                        console.error("failed to deserialize message status: " + msg);
                    }

                });

                var mr = state.State;
                switch (mr)
                {
                    case ChatAIModelRunnerState.NotConnected:
                        return UI.Icon(Icons.Error, color: "var(--tss-danger-background-color)", size: TextSize.Small)
                            .Tooltip(TNT.T.t("Could not connect to the Model Server"));
                    case ChatAIModelRunnerState.IncorrectSecret:
                        return UI.Icon(Icons.Key, color: "var(--tss-danger-background-color)", size: TextSize.Small)
                            .Tooltip(TNT.T.t("Incorrect secret"));
                    case ChatAIModelRunnerState.ModelNotDownloaded:
                    {
                        // Switches between the button and the bar as the flag changes. Clicking
                        // the button triggers the download and shows the bar immediately, without
                        // waiting for the first progress message.
                        return UI.DeferSync(downloading, currentlyDownloading =>
                        {
                            return currentlyDownloading
                                ? (IComponent)pg
                                : UI.Button("").SetIcon(Icons.CloudDownload, size: TextSize.Small).Primary().OnClickSpinWhile(
                                    async () =>
                                    {
                                        await ChatAI.TriggerDownloadModels();
                                        downloading.Value = true;
                                    });
                        });
                    }
                    case ChatAIModelRunnerState.Ready:
                        return UI.Icon(Icons.Check, color: "var(--tss-success-background-color)", size: TextSize.Small)
                            .Tooltip(TNT.T.t("Available"));
                    case ChatAIModelRunnerState.NotRunning:
                        return UI.Icon(Icons.Close, color: "var(--tss-danger-background-color)", size: TextSize.Small)
                            .Tooltip(TNT.T.t("Not available"));
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }, UI.Spinner())
            .Debounce(1000)
            .PL(8)
            .PR(8);

        // Model area: the picker with the status indicator beside it, then the options panel, then
        // the explanatory text.
        var modelSettingsArea = Mosaik.UI
            .SettingArea(
                T.t("Model"),

                UI.VStack()
                    .Children(
                        UI.HStack()
                            .WS()
                            .AlignItemsCenter()
                            .Children(
                                ModelSelectorDropdown(_selectedModel, SelectModel).W(200).Grow(),
                                UI.HStack()
                                    .JustifyContent(ItemJustify.Center)
                                    .Children(
                                        _checkModelButton
                                    )
                            ),
                        deferModel,
                        text
                    )
            );

        // Redrawn on every change to _templates. The default card comes first, the others are
        // sorted by name, and a card for creating a new assistant comes last.
        var aiAssistantSettingsArea = Mosaik.UI
            .SettingArea(
                T.t("Assistants"),
                UI.DeferSync(_templates, (currentSupportedScheduledTasks) =>
                {
                    // Creating an assistant reloads all templates through RefreshAsync.
                    var addNewAssistantButton =
                        UI.Button("")
                            .W(110).H(110)
                            .Tooltip(T.t("Create a new AI Assistant"))
                            .Class("assistant-card")
                            .SetIcon(Icons.Plus, size: TextSize.Medium)
                            .OnClick(() =>
                                new AIAssistantTemplateEditor(OnAssistantCreateCallback).Show());

                    return UI.HStack()
                        .Wrap()
                        .Children(currentSupportedScheduledTasks.OrderBy(a => a.IsDefault ? 0 : 1)
                            .ThenBy(a => a.Name)
                            .Select((n) =>
                            {
                                return n.Render().W(250).H(120);
                            }).Append(addNewAssistantButton).ToArray());
                }));

        _enabled.Observe(currentlyEnabled =>
        {
            // Both items are recreated so that SelectedIf matches the new flag. Picking one calls
            // Set with the currently selected model.
            enableAIDropdown.Items(
                UI.DropdownItem(T.t("Enabled"), "")
                    .SelectedIf(currentlyEnabled)
                    .OnSelected(SetAI),
                UI.DropdownItem(T.t("Disabled"), "")
                    .SelectedIf(!currentlyEnabled)
                    .OnSelected(SetNoAI)
            );

            // When disabled, the two areas are faded rather than hidden.
            if (currentlyEnabled)
            {
                modelSettingsArea.Show();
                aiAssistantSettingsArea.Show();
            }
            else
            {
                modelSettingsArea.LightFade();
                aiAssistantSettingsArea.LightFade();
            }
        });

        // Page order: the benefits text and the on/off switch, then the assistants, then the model
        // settings.
        _content = Mosaik.UI.SettingsPage(
            Mosaik.UI.SettingArea(
                UI.VStack()
                    .Children(
                        ChatAIView.AIAssistantBenefits(),
                        enableAIDropdown.PT(12.px())
                    )
            ),
            aiAssistantSettingsArea,
            modelSettingsArea
        );
        // First template load, started without awaiting it.
        RefreshAsync().FireAndForget();

        if (state.ContainsKey(CHAT_SELECTOR_PARAMETER))
        {
            // The lookup runs 500 ms later against whatever _templates holds at that point. If the
            // load has not finished, no template matches and no editor opens.
            Debouncer.Debounce("AIAssistantSettingsopen-chat", () =>
            {
                var chatUID = new UID.UID128(state[CHAT_SELECTOR_PARAMETER]);

                if (_templates.Value.TryGetFirst(at => at.UID.Equals(chatUID), out var template) == true)
                {
                    new AIAssistantTemplateEditor(OnAssistantEditCallback, template).Show();
                }

                // The parameter is removed after the attempt, whether or not a template matched.
                state.Remove(CHAT_SELECTOR_PARAMETER);
            }, 500);
        }

        return;

        // The create and edit callbacks ignore the template they receive and reload every card.
        void OnAssistantCreateCallback(AIAssistantTemplate createdAssistantUID)
        {
            RefreshAsync().FireAndForget();
        }

        void OnAssistantEditCallback(AIAssistantTemplate createdAssistantUID)
        {
            RefreshAsync().FireAndForget();
        }

        // Both handlers pass the current selection. When the selection is null, enabling falls
        // back to GPT-3.5 inside Set.
        void SetAI(Dropdown.Item _)
        {
            Set(true, _selectedModel.Value).FireAndForget();
        }

        void SetNoAI(Dropdown.Item _)
        {
            Set(false, _selectedModel.Value).FireAndForget();
        }
    }

    /// <summary>
    /// The page is built once, so each call renders the same component tree.
    /// </summary>
    public HTMLElement Render()
    {
        return _content.Render();
    }

    /// <summary>
    /// Clears the cards immediately, then loads the assistants and adds one card for each. All
    /// cards from one load share a single observable holding the default template UID, so marking
    /// one card as default updates every card's button. The choice is saved two seconds after the
    /// last change, and the interface settings are then reloaded.
    /// </summary>
    private async Task RefreshAsync()
    {
        _templates.Clear();

        // Falls back to the built-in assistant when the interface settings, or their selected
        // template, are null.
        var defaultAIAssistantTemplate =
            new SettableObservable<UID.UID128>(App.InterfaceSettings?.SelectedAIAssistantTemplate?.UID ??
                                               DefaultAIAssistantUID);

        // Only later changes are saved, not the initial value. The debounce key is a fixed string,
        // so quick successive picks save only the last one.
        defaultAIAssistantTemplate.ObserveFutureChanges((updatedDefaultAIAssistantTemplate) =>
        {
            Debouncer.Debounce(
                nameof(AIAssistantSettings) + nameof(updatedDefaultAIAssistantTemplate), async () =>
                {
                    await ChatAI.SetDefaultAIAssistantTemplate(updatedDefaultAIAssistantTemplate);
                    await App.RefreshUISettings(true, false, true);
                }, 2000);
        });

        var assistantTemplates = await ChatAI.ListAssistants();

        // Each card receives a callback that reloads every card; it runs after that card's editor
        // saves.
        var assistantTemplateComponents = assistantTemplates.Select((at) => new AIAssistantTemplateComponent(at,
            () => RefreshAsync().FireAndForget(), defaultAIAssistantTemplate));

        _templates.AddRange(assistantTemplateComponents);
    }

    /// <summary>
    /// Dropdown label for each model. Every model that AvailableModels yields needs a case here, or
    /// building the dropdown throws.
    /// </summary>
    private static string AIModelText(AIModel model)
    {
        switch (model)
        {
            case AIModel.ChatGptGpt35Turbo:
                return T.t("GPT-3.5 (OpenAI)");
            case AIModel.ChatGptGpt4:
                return T.t("GPT-4 (OpenAI, pro feature)");
            case AIModel.PhiWindowsQuentin2FP16BIN:
                return T.t("Phi 2B (on-device, needs 2.5GB disk space, beta)");
            case AIModel.LLama2GpuMetaSevenChatQ3KM:
                return T.t("Llama2 7B (on-device, needs 5GB disk space, beta)");
            case AIModel.LLama2GpuMetaThirteenChatQ3KM:
                return T.t("Llama2 13B (on-device, needs 10GB disk space, beta)");
            case AIModel.LLama2GpuMetaSeventyChatQ3KM:
                return T.t("Llama2 70B (on-device, needs 50GB disk space, beta)");
            case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
                return T.t("Llama3 8B (on-device, needs 5GB disk space, beta)");
            case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
                return T.t("Llama3 70B (on-device, needs 50GB disk space, beta)");
            case AIModel.MistralGpuSevenInstructQ3KM:
                return T.t("Mistral 7B (on-device, needs 5GB disk space, beta)");
            case AIModel.MistralGpuLiteSevenQ3KM:
                return T.t("MistralLite 7B (on-device, needs 5GB disk space, beta)");
            case AIModel.MistralGpuSmallQ3KM:
                return T.t("Mixtral 8x7B (on-device, needs 35GB disk space, beta)");
            case AIModel.LLamaServer:
                return T.t("Externally hosted model");
            default:
                throw new ArgumentOutOfRangeException(nameof(model), model, null);
        }
    }

    /// <summary>
    /// Location stored as ModelPath for each on-device model; GetModel maps a stored value back
    /// through LlamaModelHelper. The ChatGPT and hosted-server models have no entry and throw.
    /// </summary>
    private static string AIModelPath(AIModel model)
    {
        switch (model)
        {
            case AIModel.LLama2GpuMetaSevenChatQ3KM:
                return
                    "https://models.quillhaven.example/llama-2-7b.gguf";
            case AIModel.LLama2GpuMetaThirteenChatQ3KM:
                return
                    "https://models.quillhaven.example/llama-2-13b.gguf";
            case AIModel.LLama2GpuMetaSeventyChatQ3KM:
                return
                    "https://models.quillhaven.example/llama-2-70b.gguf";
            case AIModel.MistralGpuSevenInstructQ3KM:
                return
                    "https://models.quillhaven.example/mistral-7b.gguf";
            case AIModel.MistralGpuLiteSevenQ3KM:
                return
                    "https://models.quillhaven.example/mistrallite-7b.gguf";
            case AIModel.MistralGpuSmallQ3KM:
                return
                    "https://models.quillhaven.example/mixtral-8x7b.gguf";
            case AIModel.PhiWindowsQuentin2FP16BIN:
                return
                    "https://models.quillhaven.example/phi-2b.gguf";
            case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
                return
                    "https://models.quillhaven.example/llama-3-8b.gguf";
            case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
                return
                    "https://models.quillhaven.example/llama-3-70b.gguf";
            default:
                throw new ArgumentOutOfRangeException(nameof(model), model, null);
        }
    }

    /// <summary>
    /// Asks for confirmation before enabling an on-device model. Re-picking the model already
    /// selected does nothing. Only OK or Yes goes on to Set.
    /// </summary>
    private async Task SelectAfterMessage(string modelName, string modelSize, AIModel modelToSelect)
    {
        if (_selectedModel.Value != modelToSelect)
        {
            // The size is used twice in the message, once as the download size and once as the
            // memory needed. For example, Llama2 13B shows "10GB" in both places.
            var result = await UI.Dialog(UI.TextBlock(t(
                        $"This feature uses an on-device AI model. When you first use the AI assistant, the app will automatically download a {modelSize} model onto your device. Additionally, when in use, the AI model will also require approximately {modelSize} of memory to ensure optimal performance."))
                    .MaxWidth(500.px()).PT(8).PB(8).BreakSpaces(), UI.TextBlock(t($"On-device AI Assistant using {modelName}")).SemiBold(),
                true).OkCancelAsync(b => b.SetText(t("Continue")).Primary());

            switch (result)
            {
                case Dialog.Response.Yes:
                case Dialog.Response.OK:
                    await Set(true, modelToSelect);
                    break;
            }
        }
    }

    /// <summary>
    /// On desktop, enables the model only for plans other than Personal and Lifetime. Personal gets
    /// the upgrade dialog and Lifetime gets a notice. Outside the desktop app the model is enabled
    /// without any plan check.
    /// </summary>
    private async Task SelectIfPro(AIModel modelToSelect)
    {
        if (App.IsDesktopApp)
        {
            var currentPlan = await Desktop.GetCurrentPlan();
            var isPro = currentPlan.PlanType != PlanType.Personal;
            if (isPro)
            {
                if (currentPlan.PlanType == PlanType.Lifetime)
                {
                    _selectedModel.Update((v) => _selectedModel.Value = v);
                    UI.Toast().Information("This feature is not available for lifetime licenses");
                }
                else
                {
                    await Set(true, modelToSelect);
                }
            }
            else
            {
                _selectedModel.Update((v) => _selectedModel.Value = v);
                // Records the pending action under a fixed key in user storage before the upgrade
                // dialog opens.
                UserStorage.Set("post-upgrade-action", "enable-gpt-4");
                await UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.AISearch);
            }
        }
        else
        {
            await Set(true, modelToSelect);
        }
    }

    /// <summary>
    /// Builds one item per available model, keyed by model so the observer can select the matching
    /// item. A pick runs setModel in a background task. If it throws, an error toast appears and
    /// the items that were selected when the task started are selected again.
    /// </summary>
    private static Dropdown ModelSelectorDropdown(ReadOnlyObservable<AIModel?> selectedModel,
        Func<AIModel, Task> setModel)
    {
        var dropdown = UI.Dropdown();
        var items = AvailableModels().ToDictionary(m => m, m => UI.DropdownItem(AIModelText(m), "")
            .OnSelected(i =>
            {
                Task.Run(async () =>
                {
                    var currentSelected = dropdown.SelectedItems;

                    try
                    {
                        await setModel(m);
                    }
                    catch (Exception e)
                    {
                        UI.Toast().Error(e.Message);
                        foreach (var item in currentSelected)
                        {
                            item.Selected();
                        }
                    }
                }).FireAndForget();
            }));

        dropdown.Items(items.Values.ToArray());

        // A null model, or one not offered on this machine, leaves the current item in place and
        // sets the dropdown's error text instead.
        selectedModel.Observe((currentSelectedModel) =>
        {
            if (currentSelectedModel.HasValue && items.TryGetValue(currentSelectedModel.Value, out var item))
                item.Selected();
            else
                dropdown.Error = T.t("No model selected");
        });

        return dropdown;
    }

    /// <summary>
    /// Routes a dropdown pick. The hosted server and GPT-3.5 enable directly. GPT-4 goes through
    /// the plan check, which is started but not awaited. Each on-device model first shows the size
    /// confirmation.
    /// </summary>
    private async Task SelectModel(AIModel model)
    {
        switch (model)
        {
            case AIModel.LLamaServer:
                await Set(true, model);
                return;
            case AIModel.ChatGptGpt35Turbo:
                await Set(true, model);
                return;
            case AIModel.ChatGptGpt4:
                SelectIfPro(AIModel.ChatGptGpt4).FireAndForget();
                return;
            case AIModel.PhiWindowsQuentin2FP16BIN:
                // Name and size are plain text for the dialog only; here the dialog states 2GB for
                // both download and memory.
                await SelectAfterMessage("Phi 2B", "2GB", model);
                return;
            case AIModel.LLama2GpuMetaSevenChatQ3KM:
                await SelectAfterMessage("Llama2 7B", "5GB", model);
                return;
            case AIModel.LLama2GpuMetaThirteenChatQ3KM:
                await SelectAfterMessage("Llama2 13B", "10GB", model);
                return;
            case AIModel.LLama2GpuMetaSeventyChatQ3KM:
                await SelectAfterMessage("Llama2 70B", "50GB", model);
                return;
            case AIModel.MistralGpuSevenInstructQ3KM:
                await SelectAfterMessage("Mistral 7B", "5GB", model);
                return;
            case AIModel.MistralGpuLiteSevenQ3KM:
                await SelectAfterMessage("MistralLite 7B", "5GB", model);
                return;
            case AIModel.MistralGpuSmallQ3KM:
                await SelectAfterMessage("Mixtral 8x7B 7B", "36GB", model);
                return;
            case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
                await SelectAfterMessage("Llama3 8B", "6GB", model);
                return;
            case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
                await SelectAfterMessage("Llama3 70B", "50GB", model);
                return;
            default:
                throw new ArgumentOutOfRangeException(nameof(model), model, null);
        }
    }

    /// <summary>
    /// On desktop the list depends on total memory. Both ChatGPT models are always offered; Phi
    /// needs a value above 12,000,000,000. Llama2 7B and 13B, Llama3 8B, Mistral 7B and MistralLite
    /// need more than 15,000,000,000, Mixtral more than 30,000,000,000, and the two 70B models more
    /// than 60,000,000,000. The hosted server is offered only outside the desktop app, where every
    /// enum value is listed.
    /// </summary>
    private static IEnumerable<AIModel> AvailableModels()
    {
        if (App.IsDesktopApp)
        {
            yield return AIModel.ChatGptGpt35Turbo;
            yield return AIModel.ChatGptGpt4;
            
            if(ElectronBridge.TotalMemory > 12000000000) yield return AIModel.PhiWindowsQuentin2FP16BIN;

            // Example: a reported 16,000,000,000 yields eight models: the two ChatGPT models, Phi,
            // Llama2 7B and 13B, Llama3 8B, Mistral 7B and MistralLite.
            if (ElectronBridge.TotalMemory > 15000000000)
            {
                yield return AIModel.LLama2GpuMetaSevenChatQ3KM;
                yield return AIModel.LLama2GpuMetaThirteenChatQ3KM;
                yield return AIModel.LLama3GpuMetaEightInstructFP16GGUF;
            }
            if(ElectronBridge.TotalMemory > 60000000000) yield return AIModel.LLama2GpuMetaSeventyChatQ3KM;
            if(ElectronBridge.TotalMemory > 60000000000) yield return AIModel.LLama3GpuMetaSeventyInstructFP16GGUF;

            if(ElectronBridge.TotalMemory > 15000000000)
            {
                yield return AIModel.MistralGpuSevenInstructQ3KM;
                yield return AIModel.MistralGpuLiteSevenQ3KM;
            }

            if(ElectronBridge.TotalMemory > 30000000000) yield return AIModel.MistralGpuSmallQ3KM;
        }
        else
        {
            foreach (var m in Enum.GetValues(typeof(AIModel)).As<AIModel[]>())
            {
                yield return m;
            }
        }
    }

    /// <summary>
    /// Called after each queued edit. The save runs one second after the last edit as a full Set
    /// with the selected model, so connecting, defaults and the queued edits all run again. The
    /// status indicator is refreshed at once here, and again by Set.
    /// </summary>
    private void DebounceSaveSettings()
    {
        Debouncer.Debounce("save-settings", () => Set(true, _selectedModel.Value).FireAndForget(), 1000);
        _checkModelButton?.Refresh();
    }

    /// <summary>
    /// Builds the options panel for a model from _currentModelSettings as loaded when it runs. Each
    /// control change queues an edit and schedules a save; it does not write into the loaded
    /// settings itself. The ChatGPT models and null get an empty panel.
    /// </summary>
    private IComponent GetModelSettings(AIModel? model)
    {
        switch (model)
        {
            case AIModel.LLamaServer:
            {
                // If Get returns null, the box starts empty.
                var urlSetting = UI.TextBox(_currentModelSettings.Get("ServerUrl")?.Value ?? "").OnChange(
                    (tb, e) =>
                    {
                        // All trailing slashes are dropped before the value is stored, so a value
                        // ending in "//" loses both.
                        var urlValue = tb.Text?.TrimEnd('/');
                        // The value is captured now, and the closure writes it when the next save
                        // applies the queue.
                        userSettings.Add(sh => sh.Get("ServerUrl").Value = urlValue);
                        DebounceSaveSettings();
                    }
                );

                var authSetting = UI.TextBox(_currentModelSettings.Get("AuthToken")?.Value ?? "").OnChange(
                    (tb, e) =>
                    {
                        var authValue = tb.Text;
                        userSettings.Add(sh => sh.Get("AuthToken").Value = authValue);
                        DebounceSaveSettings();
                    }
                );

                return UI.VStack().WS()
                    .Children(
                        UI.Label("Server Address:").Inline().AutoWidth()
                            .SetContent(urlSetting),
                        UI.Label("Secret:").Inline().AutoWidth()
                            .SetContent(authSetting)
                    );
            }
            case AIModel.ChatGptGpt35Turbo:
            case AIModel.ChatGptGpt4:
                return UI.Empty();
            case AIModel.LLama2GpuMetaSevenChatQ3KM:
            case AIModel.LLama2GpuMetaThirteenChatQ3KM:
            case AIModel.LLama2GpuMetaSeventyChatQ3KM:
            case AIModel.MistralGpuSevenInstructQ3KM:
            case AIModel.MistralGpuLiteSevenQ3KM:
            case AIModel.MistralGpuSmallQ3KM:
            case AIModel.LLama3GpuMetaEightInstructFP16GGUF:
            case AIModel.LLama3GpuMetaSeventyInstructFP16GGUF:
            case AIModel.PhiWindowsQuentin2FP16BIN:
            {
                // Initial values come from the stored keys, or from the class defaults when
                // GetBoolValue or GetIntValue give null.
                var useGpuCheckbox = UI.CheckBox("")
                    .Checked(_currentModelSettings.GetBoolValue("UseGPU") ?? _defaultUseGPU)
                    .OnChange((cb, e) =>
                    {
                        // Stored as the text of the checked state.
                        var isChecked = cb.IsChecked.ToString();
                        userSettings.Add(sh => sh.Get("UseGPU").Value = isChecked);
                        DebounceSaveSettings();
                    });

                // No minimum, maximum or step is set on this picker, unlike the two below.
                var contextSize = UI
                    .NumberPicker(_currentModelSettings.GetIntValue("ContextSize") ?? _defaultContext)
                    .OnChange((cb, e) =>
                    {
                        var contextSizeValue = cb.Value.ToString();
                        userSettings.Add(sh => sh.Get("ContextSize").Value = contextSizeValue);
                        DebounceSaveSettings();
                    });

                // Reads and writes "LayersOnGPU", the key the defaults in SetSettings use. The
                // picker is limited to 0–100 in steps of 5.
                var layersOnGpuSetting = UI
                    .NumberPicker(_currentModelSettings.GetIntValue("LayersOnGPU") ?? _defaultGpuLayers)
                    .SetMin(0)
                    .SetMax(100)
                    .SetStep(5)
                    .OnChange((n, e) =>
                    {
                        var gpuLayers = n.Value.ToString();
                        userSettings.Add(sh => sh.Get("LayersOnGPU").Value = gpuLayers);
                        DebounceSaveSettings();
                    });

                // Range is 10 to 1440 minutes (24 × 60), in steps of 30.
                var timeoutMinutes = UI
                    .NumberPicker(_currentModelSettings.GetIntValue("TimeoutMinutes") ?? _defaultTimeout)
                    .SetMin(10)
                    .SetMax(24 * 60)
                    .SetStep(30)
                    .OnChange((n, e) =>
                    {
                        var timeoutValue = n.Value.ToString();
                        userSettings.Add(sh => sh.Get("TimeoutMinutes").Value = timeoutValue);
                        DebounceSaveSettings();
                    });

                // Unloads the model by cancelling the on-device task's chat. On success the button
                // collapses and stays collapsed until the panel is rebuilt, for example by a model
                // change.
                var stopEngine = UI.Button(T.t("Unload AI model"))
                    .SetIcon(Icons.Stop, size : TextSize.Small);
                stopEngine.OnClickSpinWhile(async () =>
                {
                    await ChatAI.CancelChat(LLamaTaskUID);
                    stopEngine.Collapse();
                    UI.Toast().Success(T.t("AI Model unloaded"));

                });

                return UI.VStack().WS()
                    .Children(
                        UI.Label("Use GPU (if available):").Inline().AutoWidth().SetContent(useGpuCheckbox),
                        UI.Label("Context Size:").Inline().AutoWidth().SetContent(contextSize),
                        UI.Label("Offload Layers to GPU:").Inline().AutoWidth().SetContent(layersOnGpuSetting),
                        UI.Label("Keep model in memory for:").Inline().AutoWidth().SetContent(
                            UI.HStack().WS().AlignItemsCenter()
                                .Children(
                                    timeoutMinutes,
                                    UI.TextBlock("minutes").PL(4),
                                    stopEngine.PL(16)
                                )
                        )
                    );
            }
            default:
                return UI.Empty();
        }
    }

    /// <summary>
    /// Card for one assistant template. It copies the template's fields, replacing them with
    /// built-in values for the default assistant, and shows an edit button plus a button that
    /// either marks the card as default or shows that it already is.
    /// </summary>
    private class AIAssistantTemplateComponent : AIAssistantTemplate, ISearchableItem
    {
        private readonly Stack _content;
        private readonly IDefer _isDefaultCheckbox;
        private readonly Action _onChange;

        public bool IsDefault { get; private set; }

        public AIAssistantTemplateComponent(AIAssistantTemplate at, Action onChange, SettableObservable<UID.UID128> defaultAIAssistantTemplate)
        {
            // The built-in assistant always shows a fixed image, name, both prompts and a balanced
            // temperature, whatever the stored template holds. The ${...} placeholders stay as
            // text here.
            var isDefaultAssistant = at.UID.Equals(DefaultAIAssistantUID);
            UID = at.UID;
            Image = isDefaultAssistant ? "./assets/img/icons/ai.svg" : at.Image;
            Name = isDefaultAssistant ? "AI Assistant" : at.Name;
            PromptChat = isDefaultAssistant ? "You are ${ASSISTANTNAME}, an AI assistant by Quillhaven, based on a large language model.\r\nToday is: ${TODAY}.\r\nYou're talking to ${FIRSTNAME}.\r\nYour answers are helpful, informative, and concise.\r\nWhen answering, use the user's preferred language (${LANGUAGE}), unless the user spoke to you in a different language. \r\nIf needed, use markdown in your answer.\r\n" : at.PromptChat;
            PromptQA = isDefaultAssistant ? "You are ${ASSISTANTNAME}, an AI assistant by Quillhaven, based on a large language model.\r\nYour answers are helpful, informative, and based on context data given to you.\r\nYou always answer as concisely as possible, in an unbiased, comprehensive, and scholarly tone.\r\nIf needed, answer using markdown formatting, and  try to use direct quotes from the input to support arguments.\r\nWrite an answer for the question below based on the provided context.\r\nIf the context provides insufficient information, reply 'I cannot answer'.\r\n" : at.PromptQA;
            Temperature = isDefaultAssistant ? AIAssistantTemperature.Balanced : at.Temperature;
            _content = UI.VStack().S().JustifyContent(ItemJustify.Between);
            _onChange = onChange;
            // Initial value used for sorting; the defer below keeps it current when the shared
            // default changes.
            IsDefault = defaultAIAssistantTemplate?.Value?.Equals(UID) ?? false;

            // Rebuilt whenever the shared default UID changes. Clicking "Set as default" writes
            // this card's UID, which flips every card's button and schedules the save set up in
            // RefreshAsync.
            _isDefaultCheckbox = UI.DeferSync(defaultAIAssistantTemplate, currentDefaultAIAssistantTemplate =>
            {
                var isDefault = currentDefaultAIAssistantTemplate?.Equals(UID) ?? false;
                IsDefault = isDefault;
                return UI.If(isDefault,
                    UI.Button(T.t("Default")).Class("no-pointer-events"),
                    UI.Button(T.t("Set as default")).Class("assistant-make-default").OnClick(() => defaultAIAssistantTemplate.Value = UID));
            });

            SetContent();
        }

        /// <summary>
        /// Case-insensitive substring match on the name; an empty term matches every card.
        /// </summary>
        public bool IsMatch(string searchTerm)
        {
            var lowerSearchTerm = searchTerm.ToLower();
            return Name.ToLower().Contains(lowerSearchTerm);
        }

        /// <summary>
        /// Clears and rebuilds the card body: the image (skipped when blank or whitespace), the
        /// name, the edit button, then the default button.
        /// </summary>
        private void SetContent()
        {
            _content.Clear();

            var header = UI.HStack().WS().JustifyContent(ItemJustify.Between).AlignItemsCenter();

            if (!string.IsNullOrWhiteSpace(Image))
            {
                header.Add(UI.Image(Image).W(48).H(48).PR(8).Contain());
            }

            header.Add(UI.TextBlock(Name));
            // The editor receives this card as its template. Saving runs the reload callback from
            // RefreshAsync, which replaces every card, this one included.
            header.Add(UI.Button("").Compact()
                .Tooltip(T.t("Edit assistant"))
                .SetIcon(Icons.Pencil, size: TextSize.Small)
                .OnClick(() => new AIAssistantTemplateEditor(createdAssistantUID => _onChange(), this).Show()));

            _content.Add(header);
            _content.Add(_isDefaultCheckbox);
        }

        /// <summary>
        /// Wraps the card's single body in a new card on each call.
        /// </summary>
        public IComponent Render()
        {
            return UI.Card(_content).NoAnimation().Class("assistant-card");
        }
    }
}
