/*
 * Builds two sections of the preferences screen as Tesserae components. OtherSettings reads the
 * user's preferences and a hidden-node count, then adds only the rows whose conditions hold; each
 * dropdown choice writes one field through a shared setting saver. FilesOverviewPreferences reads
 * the file content settings and builds a weekly grid with three states per slot, two concurrency
 * sliders that keep each other consistent, and a battery-pause dropdown. It then registers
 * one-time tutorial tips on those pieces. Both methods await their data before building anything,
 * so the controls show the values as they were at load time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using Mosaik.FrontEnd.Components;
using Mosaik.Schema;
using Tesserae;
using T = TNT.T;

namespace Mosaik.Settings
{
	public partial class PreferencesView
	{
		/// <summary>
		/// Returns a vertical stack that can be empty when there are no hidden items, contacts are
		/// disabled and the flag is false.
		/// </summary>
		public static async Task<IComponent> OtherSettings(bool hasAutoMarkAsReadApp)
		{
			var settings = await User.GetPreferences();

			// Only needs to know whether any hidden node exists, so a non-empty Hidden array is
			// enough to add the row.
			var extra = await Nodes.GetHiddenNodesAsync(0, 1);
			var hasHiddenItems = (extra.Hidden.Length > 0);


			var r = UI.VStack().WS();

			if (hasHiddenItems)
			{
				r.Add(
					UI.Label(T.t("Hidden Items"))
						.WS()
						.Inline()
						.AutoWidth()
						.SetContent(UI.Button(T.t("View hidden items"))
							.SetIcon(UIcons.Eye)
							.OnClick(() => ShowHiddenItemsModal())
						)
				);
			}


			// One saver serves every dropdown below, and each selection calls Update with a lambda
			// that sets a single field.
			var settingSaver = User.SettingSaverForUserPreferences();

			// SelectedIf uses the flag and its negation, so exactly one of the two items starts
			// selected.
			if (App.InterfaceSettings.EnableContacts)
			{
				r.Add(
					UI.Label(T.t("Contacts"))
						.Inline()
						.AutoWidth()
						.SetContent(UI.Dropdown().Items(
							UI.DropdownItem(T.t("Show all contacts"))
								.SelectedIf(settings.ShowEmptyContactsAndOrganizations)
								.OnSelected(_ => settingSaver.Update(p => p.ShowEmptyContactsAndOrganizations = true)),
							UI.DropdownItem(T.t("Hide contacts with no related data"))
								.SelectedIf(!settings.ShowEmptyContactsAndOrganizations)
								.OnSelected(_ => settingSaver.Update(p => p.ShowEmptyContactsAndOrganizations = false))
						))
				);
			}

			// Shown only when the caller reports that an auto-mark-as-read app is present; the
			// choices toggle AutoMarkEmailAsRead the same way as the contacts row.
			if (hasAutoMarkAsReadApp)
			{
				r.Add(
					UI.Label(T.t("Emails"))
						.WS()
						.Inline()
						.AutoWidth()
						.SetContent(UI.Dropdown().Items(
							UI.DropdownItem("Mark as read after opening")
								.SelectedIf(settings.AutoMarkEmailAsRead)
								.OnSelected(_ => settingSaver.Update(p => p.AutoMarkEmailAsRead = true)),
							UI.DropdownItem("Don't mark as read")
								.SelectedIf(!settings.AutoMarkEmailAsRead)
								.OnSelected(_ => settingSaver.Update(p => p.AutoMarkEmailAsRead = false))
						))
				);
			}

			return r;
		}

		/// <summary>
		/// Initial values come from Desktop.GetFileContentSettings, while every edit goes through
		/// the saver the caller passes in.
		/// </summary>
		public static async Task<IComponent> FilesOverviewPreferences(SettingSaver<FileContentPreferences> settingSaver)
		{
			var fileContentSettings = await Desktop.GetFileContentSettings();

			var slotsPerHour = 3;

			// Hour labels map 0 to "12 AM", 11 to "11 AM", 12 to "12 PM" and 13 to "1 PM". The
			// stored schedule seeds the grid, and any change writes the whole grid state back as
			// IndexingSpeed[][].
			var when = UI.GridPicker(
				Enumerable.Range(0, 24).Select(n =>
					n < 12
						? T.t($"{(n == 0 ? 12 : n)} AM")
						: T.t($"{(n == 12 ? n : n - 12)} PM")
				).ToArray(),
				new[]
				{
						T.t("Monday"),
						T.t("Tuesday"),
						T.t("Wednesday"),
						T.t("Thursday"),
						T.t("Friday"),
						T.t("Saturday"),
						T.t("Sunday"),
				},
				slotsPerHour,
				fileContentSettings.Schedule.As<int[][]>(),
				(btn, state, previousState) =>
				{
					// Each state keeps exactly one of three classes by removing the other two. A
					// state other than 0, 1 or 2 leaves the classes unchanged. The legend swatches
					// reuse these class names, so they match the grid colours.
					switch (state)
					{
						case 0:
							UI.Class(btn.RemoveClass("time-scheduler-on").RemoveClass("time-scheduler-ludicrous"), "time-scheduler-off");
							break;
						case 1:
							UI.Class(btn.RemoveClass("time-scheduler-off").RemoveClass("time-scheduler-ludicrous"), "time-scheduler-on");
							break;
						case 2:
							UI.Class(btn.RemoveClass("time-scheduler-off").RemoveClass("time-scheduler-on"), "time-scheduler-ludicrous");
							break;
					}
				},
				new[] { 96.px(), 24.px() },
				24.px()
			)
			.Class("time-scheduler")
			.OnChange((GridPicker a, H5.Core.dom.Event __) => settingSaver.Update(settings => settings.Schedule = a.GetState().As<IndexingSpeed[][]>()));

			// Both sliders range from 1 up to this limit.
			int maxFilesToExtract = App.IsDesktopApp ? 8 : 32;

			var lblBalanced = UI.TextBlock().Wrap().WS().SemiBold();
			var lblFastest = UI.TextBlock().Wrap().WS().SemiBold();

			// Pluralises from the count, so 1 gives "file" and 4 gives "files"; updateFastest does
			// the same for its own label.
			Action<int> updateBalanced = (int i) => lblBalanced.Text = T.t($"Balanced (up to {i} {(i > 1 ? T.t("files") : T.t("file"))} at the same time)");

			Action<int> updateFastest = (int i) => lblFastest.Text = T.t($"Performance (up to {i} {(i > 1 ? T.t("files") : T.t("file"))} at the same time)");

			var sliderBalanced = UI.Slider(fileContentSettings.BackgroundMaxExtractorCount, 1, maxFilesToExtract);
			var sliderFastest = UI.Slider(fileContentSettings.ExpressMaxExtractorCount, 1, maxFilesToExtract);

			// Sets the label text from the stored values, because the slider callbacks only fire
			// once the user interacts.
			updateBalanced(fileContentSettings.BackgroundMaxExtractorCount);
			updateFastest(fileContentSettings.ExpressMaxExtractorCount);

			// Holds five fixed thresholds: 1, 90, 75, 50 and 99. A stored value outside this set
			// leaves no item selected.
			var l1 = UI.Dropdown().Items(
				UI.DropdownItem(T.t("Never pause on battery"), "").SelectedIf(fileContentSettings.StopIndexingAtBatteryLevel == 1).OnSelected(_ => settingSaver.Update(settings => settings.StopIndexingAtBatteryLevel = 1)),
				UI.DropdownItem(T.t("Pause when battery is below 90%"), "").SelectedIf(fileContentSettings.StopIndexingAtBatteryLevel == 90).OnSelected(_ => settingSaver.Update(settings => settings.StopIndexingAtBatteryLevel = 90)),
				UI.DropdownItem(T.t("Pause when battery is below 75%"), "").SelectedIf(fileContentSettings.StopIndexingAtBatteryLevel == 75).OnSelected(_ => settingSaver.Update(settings => settings.StopIndexingAtBatteryLevel = 75)),
				UI.DropdownItem(T.t("Pause when battery is below 50%"), "").SelectedIf(fileContentSettings.StopIndexingAtBatteryLevel == 50).OnSelected(_ => settingSaver.Update(settings => settings.StopIndexingAtBatteryLevel = 50)),
				UI.DropdownItem(T.t("Always pause on battery"), "").SelectedIf(fileContentSettings.StopIndexingAtBatteryLevel == 99).OnSelected(_ => settingSaver.Update(settings => settings.StopIndexingAtBatteryLevel = 99))
			);

			// These bare swatches only show the grid colours, and they also anchor the tutorial
			// tips below.
			var scheduleOff = UI.Raw().Class("time-scheduler-off").Class("sample-schedule-gridpicker");
			var scheduleOn = UI.Raw().Class("time-scheduler-on").Class("sample-schedule-gridpicker");
			var scheduleExpress = UI.Raw().Class("time-scheduler-ludicrous").Class("sample-schedule-gridpicker");


			// While dragging, OnInput only refreshes the label. Saving happens in OnChange, which
			// also adjusts the other slider.
			var extractionLegend =

				UI.VStack()
					.P(8)
					.AlignItemsCenter()
					.Children(
						UI.HStack()
							.WS()
							.Wrap()
							.AlignItemsCenter()
							.JustifyContent(ItemJustify.Between)
							.Class("file-extraction-legend")
							.Children(

								// legend
								UI.VStack().Children(
									UI.TextBlock(T.t("Paused")).WS().SemiBold(),
									UI.HStack().WS().Children(scheduleOff, l1.PL(8))
								),

								// balanced
								UI.VStack().Children(
									lblBalanced,
									UI.HStack().WS().AlignItemsCenter().Children(
										scheduleOn,
										sliderBalanced.ML(8).MR(8).W(10).Grow(1)
											.Tooltip( T.t("Configure how many files can be processed at the same time for this level. Drag to change."), delayShow: SCROLL_DELAY)
											.OnInput((Slider s, H5.Core.dom.Event a) => updateBalanced(s.Value))
											.OnChange((s, a) => settingSaver.Update(settings => {
												// Keeps Background at or below Express. For example,
												// with express at 4 and balanced moved to 6, express
												// becomes 6 and the other slider is moved to match.
												settings.BackgroundMaxExtractorCount = s.Value;
												settings.ExpressMaxExtractorCount = Math.Max(settings.BackgroundMaxExtractorCount, settings.ExpressMaxExtractorCount);

												updateBalanced(settings.BackgroundMaxExtractorCount);
												updateFastest(settings.ExpressMaxExtractorCount);
												sliderFastest.Value = settings.ExpressMaxExtractorCount;
											}))
									)
								),

								// express
								UI.VStack().Children(
									lblFastest,
									UI.HStack().WS().AlignItemsCenter().Children(
										scheduleExpress,
										sliderFastest.ML(8).MR(8).W(10).Grow(1)
											.Tooltip( T.t("Configure how many files can be processed at the same time for this level. Drag to change."), delayShow: SCROLL_DELAY)
											.OnInput((Slider s, H5.Core.dom.Event a) => updateFastest(s.Value))
											.OnChange((s, a) => settingSaver.Update(settings => {
												// Applies the same rule from the other side. With
												// balanced at 5 and express moved to 3, balanced
												// drops to 3.
												settings.ExpressMaxExtractorCount = s.Value;
												settings.BackgroundMaxExtractorCount = Math.Min(settings.BackgroundMaxExtractorCount, settings.ExpressMaxExtractorCount);

												updateBalanced(settings.BackgroundMaxExtractorCount);
												updateFastest(settings.ExpressMaxExtractorCount);
												sliderBalanced.Value = settings.BackgroundMaxExtractorCount;
											}))
									)
								)
							)
					);


			// The grid and its help text sit in a horizontally scrolling stack so the wide grid
			// stays reachable, and the legend follows beneath it.
			var r = UI.VStack().WS().Children(

				// schedule
				UI.VStack().WS().ScrollX().Children(

					when.AlignCenter().PR(48),

					UI.TextBlock(T.t("Click on the schedule grid to change when and how quickly the app will processes files. You can click and drag the mouse to change multiple slots at the same time. Note that the processing speed you choose can affect your computer's performance and resource usage. You can click and drag to change multiple days at the same time.")).Secondary().TextCenter().MaxWidth(600.px()).AlignCenter().PT(16).PB(16)

				),

				( extractionLegend.WS() )

			);


			// Each tip is passed once: true and is attached to the grid, a swatch or the battery
			// dropdown built above.
			Tutorial.RegisterTip(UserTips.FilesOverview_ConfigureGrid, when, TutorialItem.Tooltip(T.t("Indexing Schedule"), T.t("Click and drag over the grid to enable or disable when the app is indexing your files.")), once: true);
			Tutorial.RegisterTip(UserTips.FilesOverview_ConfigurePause, scheduleOff, TutorialItem.Tooltip(T.t("Pause indexing"), T.t("Set a time and day in the grid to grey to pause file indexing on that day.")), once: true);
			Tutorial.RegisterTip(UserTips.FilesOverview_ConfigureBalanced, scheduleOn, TutorialItem.Tooltip(T.t("Balanced indexing"), T.t("Set a time and day in the grid to light blue for indexing using the balanced limits.")), once: true);
			Tutorial.RegisterTip(UserTips.FilesOverview_ConfigurePerformance, scheduleExpress, TutorialItem.Tooltip(T.t("Performance indexing"), T.t("Set a time and day in the grid to dark blue for indexing using the performance limits.")), once: true);
			Tutorial.RegisterTip(UserTips.FilesOverview_OptionsPause, l1, TutorialItem.Tooltip(T.t("Pause on battery"), T.t("You can also set the app to always pause when on battery.")), once: true);

			return r;
		}
	}
}
