/*
 * Runs a modal where the user lists websites as name and URL pairs before saving them as scheduled
 * crawl tasks. One observable list drives both the site list and the footer, which switches
 * between Close and Save & Close. Saving creates one crawler task per site and reports progress in
 * a progress modal. It then asks whether to run the created tasks immediately, and closes the
 * modal either way.
 */
using H5;
using H5.Core;
using Mosaik.API;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using UID; 
namespace Mosaik.Components
{
	public class WebCrawlerModal
	{
		private class WebInfo
		{
			public string Url { get; set; }
			public string Name { get; set; }
		}
		readonly TutorialModal _modal;
		readonly Nav _nav;
		/// <summary>
		/// Every add or remove re-renders both deferred views built from this list.
		/// </summary>
		readonly ObservableList<WebInfo> _selected;
		public WebCrawlerModal()
		{
			_modal = UI.TutorialModal()
				.SetTitle("Crawl a website")
				.SetHelpText(T.t("You can crawl websites your application has direct access to."))
				.SetImageSrc("./assets/img/icons/website.svg", 16.px())
				.LightDismiss()
				.Height(80.vh())
				.Width(80.vw());

			var documentation = UI.Link("https://docs.example", UI.Button(T.t("Open Documentation"))
				.SetIcon(Theme.DocumentIcon)
				.Primary())
				.OpenInNewTab();

			_selected = new ObservableList<WebInfo>();

			var footer = UI.HStack()
				.WS()
				.Children
				(
					UI.Raw()
						.W(10)
						.Grow(1),
					UI.Defer(_selected, sel =>
					{
						// An empty list only offers Close; otherwise the button saves the current
						// list, showing a spinner while it runs.
						if (sel.Count == 0)
						{
							return UI.Button(T.t("Close"))
									.OnClick(() => _modal.Hide())
									.Primary()
									.AsTask();
						}
						return UI.Button(T.t("Save & Close"))
								.SetIcon(Theme.Save)
								.Success()
								.OnClickSpinWhile(() => SaveSelectedAsync(sel))
								.AsTask();
					}).WS()
				);

			_nav = UI.Nav()
				.Compact()
				.NoLinkStyle();

			var validator = UI.Validator();

			var txtName = UI.TextBox("")
				.Required()
				.Validation(Validation.NotEmpty, validator);

			var txtUrl = UI.TextBox("")
				.Required()
				.Validation(Validation.NotEmpty, validator);

			var btnAdd = UI.Button("")
				.SetIcon(IconNames.Add)
				.Primary()
				.Disabled();

			var addPanel = UI.HStack()
				.AlignItemsCenter()
				.Children
				(
					UI.Label("Source Name:")
						.Inline()
						.SetContent(txtName)
						.Grow(1),
					UI.Label("URL:")
						.Inline()
						.SetContent(txtUrl)
						.Grow(1),
					btnAdd
				);

			// Add stays disabled until both text boxes pass the NotEmpty validation.
			validator.OnValidation(validity => btnAdd.IsEnabled = validity == ValidationState.EveryValidationHasPassed);

			btnAdd.OnClick(() =>
			{
				// Values are trimmed before storing. Duplicates are not checked, so the same URL
				// can be added twice.
				_selected.Add(new WebInfo() { Name = txtName.Text.Trim(), Url = txtUrl.Text.Trim() });
				txtName.Text = "";
				txtUrl.Text = "";
			});

			var selectedContent = UI.Defer(_selected, sel =>
			{
				if(sel.Count == 0)
				{
					return UI.TextBlock(T.t("Add a website to crawl its contents.")).AsTask();
				}

				return UI.VStack()
					.Children(sel.Select(s => GetButtonForSite(s)))
					.WS()
					.AsTask();
			});



			var contents = UI.VStack()
				.S()
				.Children
				(
					addPanel.WS(),
					ScrollBar.ScrollY(selectedContent.WS().H(10).Grow(1)),
					footer
				);

			_modal.SetContent(contents);
		}

		/// <summary>
		/// Runs one site at a time: fetch default options, set Source and StartingUrl, create the
		/// task, and append an outcome line to a running message.
		/// </summary>
		async Task SaveSelectedAsync(IReadOnlyList<WebInfo> sel)
		{
			var pm = UI.ProgressModal()
				.Title(T.t("Configuring Web Crawler"));

			pm.Show();

			string message = "";

			var tasks = new List<UID128>();
 
			foreach (var site in sel)
			{
				// Fetched inside the loop, so each site gets its own settings object.
				var settings = await Scheduling.GetDefaultOptions(ScheduledTaskType.SimpleWebCrawler);

				settings.AddProperty("Source", site.Name, "string");
				settings.AddProperty("StartingUrl", site.Url, "string");
				// Only holds the values passed to NewTask; the object itself is not sent.
				var replacement = new Scheduling.ScheduledTask()
				{
					TaskType = ScheduledTaskType.SimpleWebCrawler.ToString(),
					IsEnabled = true,
					Schedule = "0 1 * * *",
					Name = "Crawl " + site.Url
				};

				// A failing site is recorded as failed and the loop continues; its UID is not
				// added to tasks.
				try
				{
					var taskUID = await Scheduling.NewTask(ScheduledTaskType.SimpleWebCrawler, replacement.Schedule, replacement.IsEnabled, replacement.Name, settings);

					tasks.Add(taskUID);

					message = message + site.Url + " - configured!\n";
				}
				catch
				{
					message = message + site.Url + " - failed!\n";
				}

				// Shows the whole cumulative message after each site.
				pm.Message(UI.TextBlock(message).WS().BreakSpaces());
			}

			pm.Hide();

			var response = await UI.Dialog()
				.Title(UI.TextBlock("Web Crawler")
					.SemiBold()
					.Primary())
				.Content(UI.TextBlock(message + "\n\n" + T.t("All set! Should we already begin crawling now?"))
					.BreakSpaces()
				)
				.YesNoAsync(b => b.SetIcon(Theme.Crawl).SetText(T.t("Start Now")), b => b.SetIcon(Theme.Later).SetText(T.t("Start Later")));

			// Yes runs only the successfully created tasks, awaited one after another.
			if (response == Dialog.Response.Yes)
			{
				foreach (var task in tasks)
				{
					await Scheduling.RunTaskOnce(task);
				}

				UI.Toast().Information(T.t("Your web crawling tasks will start now."));
			}
			else
			{
				UI.Toast().Information(T.t("Your web crawling tasks will start in about an hour."));
			}

			// The modal closes whatever the answer; the selected list is not cleared.
			_modal.Hide();
		}

		async Task LoadExistingCrawlers()
		{
		}

		/// <summary>
		/// Builds a row with remove, name and URL buttons. Removal matches by URL, so every entry
		/// sharing that URL is removed together.
		/// </summary>
		IComponent GetButtonForSite(WebInfo f)
		{
			return UI.HStack()
				.WS()
				.AlignItemsCenter()
				.Children
				(
					UI.Button("")
						.SetIcon(IconNames.CloseCircle, Theme.DangerBackgroundColor)
						.OnClick(() => _selected.RemoveAll(r => r.Url == f.Url))
						.PR(4),
					UI.Button(f.Name)
						.SetIcon(IconNames.User),
					UI.Icon(IconNames.CaretLeft),
					UI.Button(f.Url)
						.SetIcon(IconNames.User)
				);
		}

		public void Show()
		{
			LoadExistingCrawlers().FireAndForget();
			_modal.Show();
		}
	}
}
