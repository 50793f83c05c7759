/*
 * Runs the first-run onboarding wizard inside one modal, with the step bodies built on demand. A
 * SettableObservable<Step> holds the current step, and its observer, ShowStep, resets the title
 * and progress tiles through RenderProgress before swapping in the body for that step. Each step
 * body ends by calling Next. Next moves along the Step enum and skips the steps that this OS,
 * memory size or Setapp build does not offer, so the step builders never need to know which step
 * follows. The last two steps subscribe App_onNavigated, which closes the wizard when the app
 * navigates or the search box opens. ShowSubscribedMessage is a separate static thank-you modal
 * for new subscribers.
 */
using Mosaik.API;
using Mosaik.Components;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Mosaik.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;
using static Mosaik.FrontEnd.Components.Keys;

namespace Mosaik.Components
{
	public class PostOnboardingView
	{
		/// <summary>
		/// Single modal reused for every step; only _title, _modalContent and _progress change
		/// between steps.
		/// </summary>
		Modal _modal;
		Stack _modalContent;
		Stack _progress;
		TextBlock _title;

		public static PostOnboardingView Instance { get; private set; }
		/// <summary>
		/// True only when TotalMemory exceeds 3.2e10. It controls both whether the AI Search
		/// progress tile is drawn and whether Next and Previous skip Step.AI_Search, so the tiles
		/// and the reachable steps stay in agreement.
		/// </summary>
		public static bool ProposeAISearch => ElectronBridge.TotalMemory > 3.2e10f;

		/// <summary>
		/// Starts at Step.Files. Next and Previous use enum arithmetic on it, and RenderProgress
		/// compares it against enum members, so both depend on the declaration order of Step.
		/// </summary>
		SettableObservable<Step> _currentStep;

		public PostOnboardingView()
		{

			// Outside clicks cannot close the wizard here; SearchBoxIntro turns light dismiss back
			// on for the final step.
			_modal = UI.Modal()
				.Class("onboarding-modal")
				.NoLightDismiss()
				.NoFooter()
				.NoHeader()
				.Dark()
				.NoContentPadding()
				.NoAnimation();

			// The modal covers 85% of the viewport on macOS and the whole viewport elsewhere.
			if (ElectronBridge.OS is OS.MacOS)
				_modal = _modal.W(85.vw()).H(85.vh());
			else
				_modal = _modal.W(100.vw()).H(100.vh());

			_modalContent = UI.Stack(Stack.Orientation.Vertical);

			_progress = UI.HStack()
				.JustifyContent(ItemJustify.Center)
				.Class("onboarding-progress");

			_title = UI.TextBlock("")
				.Bold()
				.XLarge()
				.AlignCenter()
				.TextCenter();

			// H(10) combined with Grow(1) lets the step body take whatever height the title and
			// progress bar leave free, instead of sizing to its content.
			_modal.Content(UI.VStack()
				.S()
				.Children(
					_title.WS().PT(16),
					_modalContent.WS().H(10).Grow(1).PL(16).PR(16),
					_progress
				));

			_currentStep = new SettableObservable<Step>(Step.Files);
			// Each step change goes through ShowStep, so code elsewhere in this class switches
			// steps only by assigning _currentStep.Value.
			_currentStep.Observe(step => ShowStep(step));
		}

		void ShowStep(Step step)
		{
			// ConnectYourApps installs this routing hook. Clearing it before the new body is built
			// removes it when any other step is shown, and a fresh hook is set if the Apps step is
			// rebuilt.
			App.DefaultRouting.RedirectAppsConfirmation = null;

			RenderProgress(step);

			switch (step)
			{
				case Step.Files:
					// The Task-returning builders (ConnectFolders, EnableAISearch, UpgradeToPro)
					// go through UI.Defer; the synchronous ones are added directly.
					_modalContent.Children(UI.Defer(() => ConnectFolders()).S());
					break;
				case Step.Apps:
					_modalContent.Children(ConnectYourApps().S());
					break;
				case Step.Clipboard:
					_modalContent.Children(EnableClipboard().S());
					break;
				case Step.AI_Assistant:
					_modalContent.Children(EnableAIAssistant().S());
					break;
				case Step.AI_Search:
					_modalContent.Children(UI.Defer(() => EnableAISearch()).S());
					break;
				case Step.Upgrade:
					_modalContent.Children(UI.Defer(() => UpgradeToPro()).S());
					break;
				case Step.OpenSearchBox:
					_modalContent.Children(SearchBoxIntro().S());
					break;
			}
		}

		/// <summary>
		/// Sets the step title and redraws one tile per step that this build offers. A tile is
		/// marked done when the current step is past it. For example, at AI_Search on Windows, with
		/// ProposeAISearch true and no Setapp, the Files, Apps, Clipboard History and AI Assistant
		/// tiles are done, and AI Search, Pro and the final tile are still to do.
		/// </summary>
		void RenderProgress(Step step)
		{
			var titleConnectFiles = T.t("Connect your files");
			var titleConnectApps = T.t("Connect your apps");
			var titleClipboardHistory = T.t("Never forget anything you copied");
			var titleAIAssistant = T.t("The magic of AI at your fingertips");
			var titleAISearch = T.t("Even more powerful search");
			var titleProUpgrade = T.t("Check out Nimbus Pro");
			var titleGettingStarted = T.t("You're good to go!");

			var stepFilesSearch = T.t("Files");
			var stepConnectApps = T.t("Apps");
			var stepClipboardHistory = T.t("Clipboard History");
			var stepAIAssistant = T.t("AI Assistant");
			var stepAISearch = T.t("AI Searc");
			var stepProUpgrade = T.t("Nimbus Pro");
			var stepGettingStarted = T.t("You're good to go!");

			switch (step)
			{
				case Step.Files:
					_title.Text = titleConnectFiles;
					break;
				case Step.Apps:
					_title.Text = titleConnectApps;
					break;
				case Step.Clipboard:
					_title.Text = titleClipboardHistory;
					break;
				case Step.AI_Assistant:
					_title.Text = titleAIAssistant;
					break;
				case Step.AI_Search:
					_title.Text = titleAISearch;
					break;
				case Step.Upgrade:
					_title.Text = titleProUpgrade;
					break;
				case Step.OpenSearchBox:
					_title.Text = titleGettingStarted;
					break;
			}

			// Tiles are rebuilt on every step change, so the old ones must be removed first.
			_progress.Clear();

			// A tile that is left out does not use up a number. On Linux in a Setapp build with
			// little memory, the tiles are numbered 1 to 4: Files, Apps, AI Assistant and the
			// final tile.
			var stepNumber = 1;

			_progress.Add(CreateStepTile(step > Step.Files, stepFilesSearch, stepNumber));
			stepNumber++;

			_progress.Add(CreateStepTile(step > Step.Apps, stepConnectApps, stepNumber));
			stepNumber++;

			// These three conditions match the skip rules in Next, so every tile drawn belongs to
			// a step the user can reach.
			if (ElectronBridge.OS != OS.Linux)
			{
				_progress.Add(CreateStepTile(step > Step.Clipboard, stepClipboardHistory, stepNumber));
				stepNumber++;
			}

			_progress.Add(CreateStepTile(step > Step.AI_Assistant, stepAIAssistant, stepNumber));
			stepNumber++;

			if (ProposeAISearch)
			{
				_progress.Add(CreateStepTile(step > Step.AI_Search, stepAISearch, stepNumber));
				stepNumber++;
			}

			if (!App.IsSetapp)
			{
				_progress.Add(CreateStepTile(step > Step.Upgrade, stepProUpgrade, stepNumber));
				stepNumber++;
			}

			// The final tile counts as done only when the wizard is on that step, because no step
			// comes after it.
			_progress.Add(CreateStepTile(step == Step.OpenSearchBox, stepGettingStarted, stepNumber, final: true));
			stepNumber++;
		}

		/// <summary>
		/// Renders an empty element whose CSS class shows whether the step is complete, with the
		/// step title as its tooltip.
		/// </summary>
		internal static IComponent CreateStepTile(bool completed, string title, int number, bool final = false)
			=> UI.Empty()
				.Class(completed ? "onboarding-step-done" : "onboarding-step-todo")
				.Tooltip(title);

		/// <summary>
		/// Each skip rule calls Next again, so several skipped steps in a row are passed over in
		/// one call. For example, in a Setapp build with ProposeAISearch false, leaving AI_Assistant
		/// goes AI_Search, then Upgrade, then OpenSearchBox. Every assignment to the observable
		/// reaches ShowStep.
		/// </summary>
		void Next()
		{
			// Adding 1 moves to the next declared Step member; the skip checks below then test
			// that new value.
			_currentStep.Value += 1;

			if (_currentStep.Value is Step.Clipboard && ElectronBridge.OS is OS.Linux)
				Next();

			if (_currentStep.Value is Step.AI_Search && !ProposeAISearch)
				Next();

			if (_currentStep.Value is Step.Upgrade && App.IsSetapp)
				Next();
		}

		/// <summary>
		/// Mirrors Next, moving backwards. For example, on Linux, going back from AI_Assistant
		/// lands on Clipboard, and the recursive call then moves on to Apps.
		/// </summary>
		void Previous()
		{
			_currentStep.Value -= 1;

			if (_currentStep.Value is Step.Clipboard && ElectronBridge.OS is OS.Linux)
				Previous();

			if (_currentStep.Value is Step.AI_Search && !ProposeAISearch)
				Previous();

			if (_currentStep.Value is Step.Upgrade && App.IsSetapp)
				Previous();
		}

		/// <summary>
		/// Closes the wizard and removes itself from App.onNavigated, so each subscription fires
		/// once. On the first-time route it also replaces the current history entry with the home
		/// view and its intro.
		/// </summary>
		void App_onNavigated()
		{
			_modal.Hide();

			App.onNavigated -= App_onNavigated;

			if (window.location.href.Contains("first-time"))
				Router.Navigate("#/home?show-intro=true", addToHistory: false);
		}

		/// <summary>
		/// Only shows the modal and does not reset _currentStep, so a later call reopens the wizard
		/// at the step it last reached.
		/// </summary>
		public void ShowFirstTime()
			=> _modal.Show();

		/// <summary>
		/// Creates both buttons before awaiting the folder list. The Continue handler reads
		/// enabledFolders when it is clicked, so by then it sees the defaults added after the await
		/// together with any toggles the user made.
		/// </summary>
		async Task<IComponent> ConnectFolders()
		{
			var btnContinue = UI.Button("Continue")
				.Primary()
				.Class("btn-get-started")
				.Focus();

			var btnLater = UI.Button(T.t("Not now..."))
				.Class("btn-get-started")
				.OnClick(() => Next());

			btnLater.Focus();

			// Same FolderInfo instances as the cards use, so Contains and Remove in the click
			// handler match the entries added from defaultFolders.
			var enabledFolders = new HashSet<FolderInfo>();

			// Any click on Continue or on a folder card sets this, which stops the delayed privacy
			// hint below from appearing.
			bool userClickedOnSomething = false;

			btnContinue.OnClickSpinWhile(async () =>
			{
				userClickedOnSomething = true;

				foreach (var df in enabledFolders)
				{
					// The sync is not awaited, so Next runs at once, and a failing sync does not
					// stop the wizard.
					Scheduling.AddFolderSync(df).FireAndForget();

					Analytics.Track(Analytics.EventType.AddFolder, new
					{
						FolderType = df.Type.ToString()
					});
				}

				Next();
			});

			// Every default folder starts selected, so pressing Continue without touching anything
			// syncs all of them.
			var defaultFolders = await Scheduling.ListDefaultFoldersAsync();

			foreach (var df in defaultFolders)
				enabledFolders.Add(df);

			var folders = UI.VStack()
				.Children(defaultFolders.Select(df =>
				{
					var txt = UI.TextBlock(df.DisplayName)
						.SemiBold()
						.Ellipsis()
						.PL(5)
						.W(10)
						.Grow(1);

					if (!string.IsNullOrWhiteSpace(df.FullPath))
						txt.Tooltip(df.FullPath);

					IComponent icon;

					if (!string.IsNullOrWhiteSpace(df.Icon))
					{
						if (df.Icon.StartsWith("./assets"))
						{
							icon = UI.Image(df.Icon)
								.Contain()
								.H(96)
								.W(96);
						}
						else
						{
							icon = UI.Icon(df.Icon.AppendStyle())
								.SetTextSize(TextSize.Large);
						}
					}
					else
					{
						icon = UI.Icon("fal fa-folder")
							.SetTextSize(TextSize.Large);
					}

					// Per-card checkbox state. It starts true because every default was just
					// added, and the Defer below redraws the check icon whenever it changes.
					var markedChecked = new SettableObservable<bool>(enabledFolders.Contains(df));

					var childContent = UI.HStack()
						.AlignItemsCenter()
						.S()
						.Children(
							icon,
							txt,
							UI.VStack()
								.HS()
								.AlignItemsCenter()
								.JustifyContent(ItemJustify.Center)
								.Children(
									UI.Defer(markedChecked, currentlyChecked =>
										UI.Icon(currentlyChecked ? "fal fa-check-square" : "fal fa-square", currentlyChecked ? "var(--tss-success-background-color)" : "var(--tss-secondary-foreground-color)")
											.SetTextSize(TextSize.Large)
											.PR(4)
											.AsTask())
								));

					var button = UI.Button("")
						.H(100.px())
						.PB(24)
						.W(420.px())
						.Class("extension-grid-stack-card-small")
						.TextLeft()
						.ReplaceContent(childContent)
						.OnClick(() =>
						{
							userClickedOnSomething = true;

							if (markedChecked.Value)
							{
								enabledFolders.Remove(df);

								markedChecked.Value = false;
							}
							else
							{
								// InPlace is written only when a folder is selected again.
								// Deselecting leaves the value it already had.
								df.InPlace = App.IsDesktopApp;

								enabledFolders.Add(df);

								markedChecked.Value = true;
							}
						});

					return button;
				}));

			var btnSecurityInfo = UI.Button("")
				.SetIcon(UIcons.ShieldCheck, "", TextSize.Small)
				.NoBorder()
				.OnClick(() => ConnectedApps.ShowPrivacyModal());

			var stack = UI.VStack()
				.S()
				.Children(
					UI.HStack()
						.WS()
						.JustifyContent(ItemJustify.Center)
						.AlignItemsCenter()
						.PT(16)
						.Children(
							UI.Image("./assets/img/icons/green-shield.svg")
								.Contain()
								.H(24),
							UI.TextBlock(T.t("None of your files will leave your computer."))
								.Wrap()
								.Medium()
								.Secondary()
								.PL(12),
							btnSecurityInfo
						),
					folders
						.JustifyContent(ItemJustify.Around)
						.AlignCenter()
						.W(450)
						.H(10)
						.Grow(1)
						.ScrollY(),

					UI.TextBlock(T.t("You can add other folders later."))
						.Wrap()
						.Medium()
						.Secondary()
						.TextCenter()
						.AlignCenter()
						.WS()
						.PT(16),
					btnContinue
						.PT(16)
						.AlignCenter()
				);

			// After the body mounts, waits 5 seconds. If the body is still on screen and the user
			// has clicked nothing, a hint points at the shield button for another 5 seconds and is
			// then hidden.
			DomObserver.WhenMounted(stack.Render(), () =>
			{
				window.setTimeout((args) =>
				{
					if (UI.IsMounted(stack) && !userClickedOnSomething)
					{
						Action hide = null;

						Tippy.ShowFor(btnSecurityInfo, UI.TextBlock(T.t("👋 Click here to learn more")).Wrap().WS(), out hide, placement: TooltipPlacement.Right);

						window.setTimeout((innerArgs) =>
						{
							hide();
						}, 5000);
					}
				}, 5000);
			});

			return stack.S();
		}

		/// <summary>
		/// Continue starts collapsed and only Not now is visible. When an app gets selected, or
		/// spaces already exist, Continue is shown and Not now is collapsed. Both buttons lead to
		/// Next.
		/// </summary>
		IComponent ConnectYourApps()
		{
			var btnGetStarted = UI.Button(T.t("Continue"))
				.Class("btn-get-started")
				.Primary();

			var btnLater = UI.Button(T.t("Not now..."))
				.Class("btn-get-started");

			btnGetStarted
				.OnClick(() => Next())
				.Collapse();

			btnLater
				.OnClick(() => Next());

			btnLater.Focus();

			bool userClickedOnSomething = false;

			// Null until the routing hook below reports an app. Each new value rebuilds the
			// gallery.
			var selectedUID = new SettableObservable<UID128>(null);

			var searchBox = UI.SearchBox("")
				.W(300)
				.H(32)
				.SetPlaceholder(T.t("Search apps"));

			// Rebuilt on each change of selectedUID. A non-null value switches which buttons are
			// shown, and the selected uid is passed to CreateAppsList together with the search box
			// that list uses.
			var appGallery = UI.Defer(selectedUID, async (s) =>
			{
				if (!UID128.IsNull(s))
				{
					btnGetStarted.Show();

					btnLater.Collapse();

					btnLater
						.SetText(T.t("Continue"))
						.Primary();

					userClickedOnSomething = true;
				}

				return (await ConnectedApps.CreateAppsList(s, false, false, false, false, null, searchBox, true, true, true, false, false)).S();
			});

			// While this step is shown, app-connect confirmations from routing are caught here.
			// The selected uid then drives the gallery rebuild and counts as user activity.
			App.DefaultRouting.RedirectAppsConfirmation = (uid) =>
			{
				selectedUID.Value = uid;

				userClickedOnSomething = true;
			};

			// When at least one space already exists, Continue is offered at once and the privacy
			// hint is suppressed.
			if (Views.SpacesView.Spaces.Count > 0)
			{
				btnGetStarted.Show();

				btnLater.Collapse();

				userClickedOnSomething = true;
			}

			var btnSecurityInfo = UI.Button("")
				.SetIcon(UIcons.ShieldCheck, "", TextSize.Small)
				.LessPadding()
				.Tiny()
				.NoBorder()
				.OnClick(() => ConnectedApps.ShowPrivacyModal());

			var stack = UI.VStack()
				.S()
				.Children(
					UI.HStack()
						.WS()
						.JustifyContent(ItemJustify.Center)
						.AlignItemsCenter()
						.PL(6)
						.Children(
							UI.Image("./assets/img/icons/green-shield.svg")
								.Contain()
								.H(20),
							UI.TextBlock("Everything you connect is safe on your computer.")
								.Wrap()
								.Secondary()
								.PL(12),
							btnSecurityInfo,
							UI.Empty()
							.Grow(1),
							searchBox
						),
					appGallery
						.WS()
						.PT(8)
						.H(10)
						.Grow(1),

					UI.HStack()
						.PT(8)
						.JustifyContent(ItemJustify.Center)
						.AlignItemsCenter()
						.Children(
							btnGetStarted
								.AlignCenter(),
							btnLater
								.AlignEnd()
						)
				);

			// Same delayed privacy hint as in ConnectFolders, suppressed by the same kind of
			// activity flag.
			DomObserver.WhenMounted(stack.Render(), () =>
			{
				window.setTimeout((args) =>
				{
					if (UI.IsMounted(stack) && !userClickedOnSomething)
					{
						Action hide = null;

						Tippy.ShowFor(btnSecurityInfo, UI.TextBlock(T.t("👋 Click here to learn more")).Wrap().WS(), out hide, placement: TooltipPlacement.Right);

						window.setTimeout((innerArgs) =>
						{
							hide();
						}, 5000);
					}
				}, 5000);
			});

			return stack.S();
		}

		/// <summary>
		/// Enabling connects the OpenAI scheduled task, then refreshes the UI settings with
		/// overrideCache set before moving on. Not now advances without connecting anything.
		/// </summary>
		IComponent EnableAIAssistant()
		{
			var btnGetStarted = UI.Button(T.t("Enable AI Assistant"))
				.Class("btn-get-started")
				.Primary()
				.OnClickSpinWhile(async () =>
				{
					await DataSources.SimpleConnect(ScheduledTaskType.OpenAI);
					await App.RefreshUISettings(refreshViews: true, ignoreCache: false, overrideCache: true);

					Next();
				});

			var btnLater = UI.Button(T.t("Not now..."))
				.Class("btn-get-started")
				.OnClick(() => Next());

			btnGetStarted.Focus();

			var stack = UI.VStack()
				.AlignItemsCenter()
				.Children(
					UI.Empty()
						.Grow(1),
					UI.EmptyBenefits(T.t("AI Assistant"), "./assets/img/icons/ai.svg",
								T.t("Instant access to ChatGPT, anytime"),
								T.t("Ask questions, translate text"),
								T.t("Draft emails, write posts and more"),
								T.t("Create your own AI assistants"),
								btn1: UI.Button(T.t("Learn More"))
									.OnClick(() => ElectronBridge.OpenNewWindow("https://nimbus.example/ai-assistant", true)),
								UIcons.Robot,
								UIcons.Robot,
								UIcons.Robot,
								UIcons.Robot,
								"var(--tss-success-background-color)",
								"var(--tss-success-background-color)",
								"var(--tss-success-background-color)",
								"var(--tss-success-background-color)"
							),
					UI.Empty()
						.Grow(1),
					UI.TextBlock(T.t("This feature leverages ChatGPT models from OpenAI to generate text in response to your questions. To do so, the app will send some of your data to OpenAI, which may retain it for up to 30 days for abuse monitoring. Your data won't be used to train AI models. For more information, check out their <a href='https://openai.com/policies/api-data-usage-policies'>data usage policies</a>."), treatAsHTML: true)
						.Secondary()
						.Wrap()
						.MaxWidth(600.px())
						.TextCenter()
						.Class("onboarding-note"),
					UI.Empty()
						.Grow(1),
					btnGetStarted,
					btnLater
					);

			return stack.S();
		}

		/// <summary>
		/// Assigns a different value first, so that the AI_Search assignment is always a change.
		/// ShowStep then runs again and EnableAISearch re-reads the plan, even when the wizard was
		/// already on that step.
		/// </summary>
		internal void RefreshAIView()
		{
			_currentStep.Value = Step.AI_Assistant;
			_currentStep.Value = Step.AI_Search;
		}

		/// <summary>
		/// The plan is read once, while the step is built. On a Free plan the button opens the
		/// upgrade modal and does not advance; on any other plan it enables AI search and then
		/// calls Next.
		/// </summary>
		async Task<IComponent> EnableAISearch()
		{
			var currentPlan = await Desktop.GetCurrentPlan();

			var btnGetStarted = UI.Button(T.t("Enable AI Search"))
				.Class("btn-get-started")
				.Primary();

			var btnLater = UI.Button(T.t("Not now..."))
				.Class("btn-get-started");

			if (currentPlan.PlanType == PlanType.Free)
			{
				btnGetStarted.SetText(T.t("Upgrade to Pro to enable"));
			}

			btnGetStarted.OnClickSpinWhile(async () =>
			{
				if (currentPlan.PlanType == PlanType.Free)
				{
					// Stores a marker in UserStorage before the upgrade modal opens; it records
					// that the upgrade started from the AI search step.
					UserStorage.Set("post-upgrade-action", "enable-ai");

					await Mosaik.FrontEnd.Components.UpgradeToPro.ShowUpgradeModal(Mosaik.FrontEnd.Components.UpgradeToPro.Reason.AISearch, ignoreActiveLicenses: true);
				}
				else
				{
					await DoEnableAISearch();
					Next();
				}
			});

			btnLater
				.OnClick(() => Next());

			btnGetStarted.Focus();

			var stack = UI.VStack()
				.AlignItemsCenter()
				.Children(
					UI.Empty()
						.Grow(1),
					Settings.PreferencesView.AISearchBenefits(false),
					UI.Empty()
						.Grow(1),
					UI.TextBlock(T.t("This feature works on-device and might increase memory and CPU usage during indexing.<br>You can configure when to index later in the app preferences."), treatAsHTML: true)
						.Secondary()
						.Wrap()
						.MaxWidth(600.px())
						.TextCenter()
						.Class("onboarding-note"),
					UI.Empty()
						.Grow(1),
					btnGetStarted,
					btnLater
					);

			return stack.S();
		}

		/// <summary>
		/// Saves the enabled flag through the AI search setting saver, mirrors it into the
		/// in-memory interface settings, and then refreshes the UI settings so views pick up the
		/// change. It is public and static, so it can be called without a wizard instance.
		/// </summary>
		public static async Task DoEnableAISearch()
		{
			var settingSaver = AISearch.SettingSaver();

			await settingSaver.UpdateAsync(s => s.Enabled = true);

			App.InterfaceSettings.HasVectorSearch = true;
			App.InterfaceSettings.DisableAISearch = false;

			await App.RefreshUISettings(refreshViews: true, ignoreCache: false, overrideCache: true);
		}

		/// <summary>
		/// Read-modify-write: reading the current options first keeps every field except Enabled
		/// and Retention as it was.
		/// </summary>
		IComponent EnableClipboard()
		{
			var btnGetStarted = UI.Button(T.t("Enable Clipboard History"))
				.Class("btn-get-started")
				.Primary()
				.OnClickSpinWhile(async () =>
				{
					var clipboardOptions = await Desktop.GetClipboardOptions();

					clipboardOptions.Enabled = true;
					clipboardOptions.Retention = ClipboardRetention.Until_4_weeks_of_inactivity;

					await Desktop.SetClipboardOptions(clipboardOptions);
					await App.RefreshUISettings(refreshViews: true, ignoreCache: false, overrideCache: true);

					Next();
				});

			var btnLater = UI.Button(T.t("Not now..."))
				.Class("btn-get-started")
				.OnClick(() => Next());

			btnGetStarted.Focus();

			var stack = UI.VStack()
				.AlignItemsCenter()
				.Children(
					UI.Empty()
						.Grow(1),
					Settings.PreferencesView.ClipboardBenefits(),
					UI.Empty()
						.Grow(2),
					btnGetStarted,
					btnLater
					);

			return stack.S();
		}

		/// <summary>
		/// In a Setapp build it shows a toast and an empty body. An active plan that is not Free
		/// gets a short confirmation and advances after 1 second. Any other plan gets the Pro
		/// offer.
		/// </summary>
		async Task<IComponent> UpgradeToPro()
		{
			if (App.IsSetapp)
			{
				UI.Toast().Information(T.t("Licencse limit reached!"));

				return UI.Empty();
			}

			var currentPlan = await Desktop.GetCurrentPlan();

			if (currentPlan.Active && currentPlan.PlanType != Schema.PlanType.Free)
			{
				// if it's active do it after 1 second
				Task.Delay(1000).ContinueWith(t => Next()).FireAndForget();

				return UI.VStack()
					.Children(
						UI.Empty().Grow(1),
						UI.TextBlock("You're already have a Pro license, awesome!")
							.Large()
							.TextCenter()
							.WS(),
						UI.Empty().Grow(1)
					)
					.S();
			}

			// ShowStep calls RenderProgress before this deferred body resolves, so this assignment
			// replaces the title RenderProgress set.
			_title.Text = T.t("Upgrade to Nimbus Pro");

			var btnBookNow = UI.Button("Choose a time")
				.Primary()
				.Medium()
				.Class("btn-get-started")
				.OnClickSpinWhile(async () =>
				{
					await Desktop.OpenOnboarding();

					Next();
				});

			var btnLater = UI.Button(T.t("Not now..."))
				.Medium()
				.Class("btn-get-started")
				.OnClick(Next);

			var altOrOption = ElectronBridge.OS == OS.MacOS
				? Code.LeftOption
				: Code.LeftAlt;

			var stack = UI.VStack()
				.S()
				.AlignItemsCenter()
				.Children(
					UI.Raw().Grow(1),
					// Modal Body Container
					UI.VStack().W(500).Children(
						UI.TextBlock(T.t("More apps. Unlimited searches. GPT-4 at your fingertips. Unlock your productivity with Nimbus Pro today."))
							.Wrap()
							.PT(16)
							.PB(48)
							.TextCenter(),
						UI.TextBlock("Here's what you get with Nimbus Pro")
							.PB(32)
							.SemiBold(),
						UI.HStack()
							.WS()
							.PB(16)
							.AlignItems(ItemAlign.Center)
							.Children(
								UI.Icon(UIcons.CheckCircle)
									.W(16)
									.H(16)
									.Medium(),
								UI.TextBlock(T.t("Connect <b>as many apps as you want</b> and get access to <b>all pro integrations</b> like Sharepoint, Outlook Archives and more"), treatAsHTML: true)
									.Wrap()
									.W(10)
									.Grow(1)
									.PL(16)
							),
						UI.HStack()
							.WS()
							.PB(16)
							.AlignItems(ItemAlign.Center)
							.Children(
								UI.Icon(UIcons.Search)
									.W(16)
									.H(16)
									.Medium(),
								UI.TextBlock(T.t("Search <b>in the content</b> of files, documents and attachments, including <b>images</b> and <b>scanned PDFs</b>"), treatAsHTML: true)
									.Wrap()
									.W(10)
									.Grow(1)
									.PL(16)
							),
						UI.HStack()
							.WS()
							.AlignItems(ItemAlign.Center)
							.Children(
								UI.Icon(UIcons.Eye)
									.W(16)
									.H(16)
									.Medium(),
								UI.TextBlock(T.t("Find with ease with <b>inline document previews</b> and spot what you're looking at a glance directly from the search box"), treatAsHTML: true)
									.Wrap()
									.W(10)
									.Grow(1)
									.PL(16)
							)
					),
					UI.Raw().Grow(1),
					// Checkout Container
					UI.TextBlock(T.t("14-day money-back guarantee, cancel at any time"))
						.WS()
						.PB(16)
						.TextCenter(),
					// Btn Container
					UI.Button(T.t("I'm in 👋"))
						.Wrap()
						.Primary()
						.Medium()
						.SemiBold()
						.W(350)
						.H(64)
						.PB(8)
						.TextCenter()
						.OnClick(() => Mosaik.FrontEnd.Components.UpgradeToPro.ShowUpgradeModal(Mosaik.FrontEnd.Components.UpgradeToPro.Reason.Onboarding, ignoreActiveLicenses: true, redirectToOnboarding: false).FireAndForget()),
					UI.Button(T.t("Not now"))
						.Wrap()
						.W(100)
						.H(48)
						.PB(8)
						.TextCenter()
						.OnClick(() => Next())
				);

			// From this step on, navigating anywhere or opening the search box closes the wizard
			// through App_onNavigated.
			App.onNavigated += App_onNavigated;

#pragma warning disable CS4014
			// The returned task is not awaited; the callback runs whenever the search box is
			// opened.
			ElectronBridge.OnSearchBoxWasOpened(() => App_onNavigated());
#pragma warning restore CS4014

			return stack.S();
		}

		/// <summary>
		/// Final step. It plays confetti on the title, switches the modal to the light theme with
		/// outside-click dismiss, and shows the keyboard shortcut for opening the command bar.
		/// </summary>
		IComponent SearchBoxIntro()
		{
			Confetti.FirePride(_title);

			// On macOS the shortcut is shown as Option+Space; elsewhere it is Alt+Space.
			var altOrOption = ElectronBridge.OS == OS.MacOS
				? Code.LeftOption
				: Code.LeftAlt;

			_modal.IsDark = false;
			_modal.LightDismiss();

			// Done closes the wizard the same way App_onNavigated does on the first-time route,
			// but it navigates to the home intro whatever the current URL is.
			var btnDone = UI.Class(UI.Button("Done!"), "btn-get-started")
				.OnClick(() =>
				{
					_modal.Hide();
					Router.Navigate("#/home?show-intro=true", addToHistory: false);
				})
				.Medium()
				.Primary();

			var stack = UI.VStack()
				.S()
				.PT(16)
				.PB(16)
				.Children(
					UI.TextBlock(T.t("Open the Command Bar from anywhere with your keyboard."))
						.Medium()
						.Secondary()
						.Wrap()
						.AlignCenter()
						.TextCenter()
						.WS(),
					UI.Raw()
						.Grow(1),
					UI.TextBlock(T.t("Try it now:"))
						.Medium()
						.Secondary()
						.PT(16)
						.Wrap()
						.AlignCenter()
						.TextCenter()
						.WS(),
					UI.Keys(altOrOption, Code.Space)
						.AlignCenter()
						.Large()
						.PT(32)
						.Animated(),
					UI.Raw()
						.Grow(1),
					btnDone
						.AlignCenter()
				);

			// Opening the command bar with the shortcut, or any navigation, also closes the
			// wizard.
			App.onNavigated += App_onNavigated;

#pragma warning disable CS4014
			ElectronBridge.OnSearchBoxWasOpened(() => App_onNavigated());
#pragma warning restore CS4014

			return stack.S();
		}

		/// <summary>
		/// Closes any open upgrade modal, rebuilds the sidebar, and then shows a dark thank-you
		/// modal. The app is blurred while this modal is open and unblurred when it closes.
		/// </summary>
		public static void ShowSubscribedMessage()
		{
			Mosaik.FrontEnd.Components.UpgradeToPro.CloseModalIfAny();

			App.Sidebar.Rebuild(true);

			var md = UI.Modal()
				.LightDismiss()
				.Dark()
				.W(450)
				.NoFooter()
				.NoHeader()
				.NoPadding()
				.NoContentPadding()
				.Class("subscribed-modal");

			var title = UI.TextBlock(T.t("Thank you!"))
				.Bold()
				.XLarge()
				.AlignCenter()
				.TextCenter()
				.Primary()
				.PB(32);

			Confetti.FirePride(title);

			var btnClose = UI.Button("Close")
				.OnClick(() =>
				{
					// The modal hides first. The sidebar tutorial starts only after the settings
					// refresh has completed, because it is chained with ContinueWith.
					md.Hide();

					App.RefreshUISettings(refreshViews: true, ignoreCache: false, overrideCache: false)
						.ContinueWith(t =>
						{
							App.Sidebar.ShowBusyTutorial();
						})
						.FireAndForget();
				})
				.Primary();

			var content = UI.TextBlock(T.t("It's great to have you as a customer!\r\n\r\n" +
				"In addition to buying yourself a wonderful search app, you're supporting an independent company with interests aligned with yours.\r\n\r\n" +
				"We don't serve ads, we don't mine your data, and we will never sell anything from you. Your privacy is our mission.\r\n\r\n" +
				"If you ever need anything, get in touch at <a href='mailto:hello@nimbus.example'>hello@nimbus.example</a> or follow us at <a target='_blank' href='https://twitter.com/nimbus_app?ref_src=twsrc%5Etfw'>@nimbus_app</a>.\r\n\r\n" +
				"Thanks again and all the best,\r\n\r\n" +
				"- Nimbus Team"), treatAsHTML: true)
				.BreakSpaces()
				.WS();

			var stack = UI.VStack()
				.S()
				.P(32)
				.Children(
					title,
					content,
					btnClose
						.PT(48)
						.AlignCenter()
				);

			md.Content(stack.S());

			// Declared as null before it is assigned, so the lambda can refer to itself and
			// unsubscribe after the first navigation.
			App.NavigatedHandler onNavigated = null;

			onNavigated = () =>
			{
				md.Hide();

				App.onNavigated -= onNavigated;
			};

			App.onNavigated += onNavigated;

			md.OnShow(a =>
			{
				App.Blur();
			});

			md.OnHide(a =>
			{
				App.Unblur();
			});

			md.Show();

			// Tracked once the modal is shown; it does not wait for the user to close it.
			Analytics.Track(Analytics.EventType.Subscribed);
		}

		/// <summary>
		/// Declaration order is the wizard order. Next, Previous and the greater-than checks in
		/// RenderProgress all depend on it.
		/// </summary>
		enum Step
		{
			Files,
			Apps,
			Clipboard,
			AI_Assistant,
			AI_Search,
			Upgrade,
			OpenSearchBox
		}
	}
}
