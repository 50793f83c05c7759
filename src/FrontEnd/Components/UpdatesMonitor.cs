/*
 * Tracks desktop update state from two sources: UPDATE_INFO websocket messages, and a single check
 * ten seconds after Initialize that runs only in the Electron desktop app. Each UpdateInformation
 * goes through UpdateFromInfo, which sets the shared static flags. If HasUpdates flips, the
 * sidebar is rebuilt; otherwise the remembered sidebar and preferences buttons are repainted in
 * place. The UpdateAt overloads store those buttons and show "Update now" or "Downloading" with
 * progress. Clicking "Update now" reaches TriggerInstall, which asks the desktop API to install.
 */
namespace Mosaik.FrontEnd.Components
{
	using H5;
	using static H5.Core.dom;
	using Mosaik.API;
	using Mosaik.FrontEnd;
	using Mosaik.FrontEnd.Desktop;
	using Mosaik.Schema;
	using Newtonsoft.Json;
	using System;
	using System.Threading.Tasks;
	using Tesserae;
	using TNT;
	using UI = Tesserae.UI; // Mosaik.API.UI is imported too

	public static class UpdatesMonitor
	{
		/// <summary>
		/// Read by UpdateAt for download progress; UpdateAt reads it only when HasUpdates is true,
		/// which UpdateFromInfo sets only after assigning this field.
		/// </summary>
		private static UpdateInformation _lastUpdateInfo;

		/// <summary>
		/// Used only to send the version with the install analytics event.
		/// </summary>
		private static UpdateInformation _readyToInstallInfo;

		/// <summary>
		/// Set by a finished download and kept through later unfinished manual-check messages, so a
		/// ready install is not shown as "Downloading" again.
		/// </summary>
		private static bool _isAvailableAndFinished;

		/// <summary>
		/// Buttons last passed to UpdateAt; passing null forgets them so they are no longer
		/// repainted.
		/// </summary>
		private static SidebarButton _lastUpdateStatus;

		private static Button _lastUpdateStatusFromPreferences;

		public static bool HasUpdates
		{
			get;
			private set;
		}

		public static void Initialize()
		{
			Websocket.Subscribe(null, SocketMsgType.UPDATE_INFO, (string json) =>
			{
				UpdatesMonitor.UpdateFromInfo(JsonConvert.DeserializeObject<UpdateInformation>(json));
			});
			// The delay is 10000 milliseconds.
			window.setTimeout((object[] _) => UpdatesMonitor.CheckIfUpdateAvailable().FireAndForget(), 10000);
		}

		private static async Task CheckIfUpdateAvailable()
		{
			if (App.IsDesktopApp && ElectronBridge.IsRunningOnElectron())
			{
				UpdatesMonitor.UpdateFromInfo(await Mosaik.API.Desktop.IsUpdateAvailable());
			}
		}

		/// <summary>
		/// When HasUpdates is false the button is stored but left as given.
		/// </summary>
		internal static void UpdateAt(SidebarButton updateStatus)
		{
			if (updateStatus == null)
			{
				UpdatesMonitor._lastUpdateStatus = null;
				return;
			}
			UpdatesMonitor._lastUpdateStatus = updateStatus;
			if (UpdatesMonitor.HasUpdates)
			{
				if (UpdatesMonitor._isAvailableAndFinished)
				{
					updateStatus.SetText(T.t("Update now")).Primary().SetIcon(Emoji.REFRESH).Tooltip(T.t("There is a new version of Curiosity available"));
					updateStatus.OnClick(() => UpdatesMonitor.TriggerInstall());
					return;
				}
				updateStatus.SetText(T.t("Downloading")).Progress(UpdatesMonitor._lastUpdateInfo.Progress).SetIcon(Emoji.REFRESH).Tooltip(T.t("There is a new version of Curiosity available! We're downloading it and will let you know when it's ready to install."));
			}
		}

		internal static void UpdateAt(Button updateStatus)
		{
			if (updateStatus == null)
			{
				UpdatesMonitor._lastUpdateStatusFromPreferences = null;
				return;
			}
			UpdatesMonitor._lastUpdateStatusFromPreferences = updateStatus;
			if (UpdatesMonitor.HasUpdates)
			{
				if (UpdatesMonitor._isAvailableAndFinished)
				{
					updateStatus.SetText(T.t("Update now")).Primary().SetIcon(Emoji.REFRESH, false).Tooltip(T.t("There is a new version of Curiosity available"));
					updateStatus.OnClick(() => UpdatesMonitor.TriggerInstall());
					return;
				}
				updateStatus.SetText(T.t("Downloading")).SetIcon(Emoji.REFRESH, false).Tooltip(T.t("There is a new version of Curiosity available! We're downloading it and will let you know when it's ready to install."));
				// While downloading, the button gets an empty click handler.
				updateStatus.OnClick(() => {
				});
				UpdatesMonitor.Progress(updateStatus, UpdatesMonitor._lastUpdateInfo.Progress);
			}
		}

		private static void Progress(Button b, float progress)
		{
			// progress is a fraction, so 0.42 formats as "42.0%": the left 42% is tinted with the
			// primary color at 0.2 alpha and the rest stays transparent.
			string str = string.Format("linear-gradient(to right, rgba(var(--tss-primary-background-color-root),0.2), rgba(var(--tss-primary-background-color-root),0.2) {0:0.0}%, transparent 0)", 100f * progress);
			b.Render().style.background = str;
		}

		private static void UpdateFromInfo(UpdateInformation updateInfo)
		{
			UpdatesMonitor._lastUpdateInfo = updateInfo;
			// The old value is compared in each branch below, choosing between a sidebar rebuild
			// and an in-place repaint.
			bool hasUpdates = UpdatesMonitor.HasUpdates;
			if (updateInfo.IsAvailable)
			{
				if (updateInfo.IsFinished || updateInfo.IsManualCheck)
				{
					if (updateInfo.IsFinished)
					{
						UpdatesMonitor._readyToInstallInfo = updateInfo;
						UpdatesMonitor._isAvailableAndFinished = true;
						UpdatesMonitor.HasUpdates = true;
						if (UpdatesMonitor.HasUpdates != hasUpdates)
						{
							App.Sidebar.Rebuild(true);
							return;
						}
						UpdatesMonitor.UpdateAt(UpdatesMonitor._lastUpdateStatus);
						UpdatesMonitor.UpdateAt(UpdatesMonitor._lastUpdateStatusFromPreferences);
					}
					else if (!UpdatesMonitor._isAvailableAndFinished)
					{
						UpdatesMonitor._isAvailableAndFinished = false;
						UpdatesMonitor._readyToInstallInfo = null;
						UpdatesMonitor.HasUpdates = true;
						if (UpdatesMonitor.HasUpdates != hasUpdates)
						{
							App.Sidebar.Rebuild(true);
							return;
						}
						UpdatesMonitor.UpdateAt(UpdatesMonitor._lastUpdateStatus);
						UpdatesMonitor.UpdateAt(UpdatesMonitor._lastUpdateStatusFromPreferences);
					}
				}
				else
				{
					// An automatic notice of an unfinished download clears all update state, so
					// nothing shows until it finishes or is checked manually.
					UpdatesMonitor._isAvailableAndFinished = false;
					UpdatesMonitor._readyToInstallInfo = null;
					UpdatesMonitor.HasUpdates = false;
					if (UpdatesMonitor.HasUpdates != hasUpdates)
					{
						App.Sidebar.Rebuild(true);
						return;
					}
					UpdatesMonitor.UpdateAt(UpdatesMonitor._lastUpdateStatus);
					UpdatesMonitor.UpdateAt(UpdatesMonitor._lastUpdateStatusFromPreferences);
				}
			}
			else if (updateInfo.IsAvailable || !updateInfo.IsManualCheck)
			{
				UpdatesMonitor.HasUpdates = false;
				if (UpdatesMonitor.HasUpdates != hasUpdates)
				{
					App.Sidebar.Rebuild(true);
				}
				UpdatesMonitor._isAvailableAndFinished = false;
				return;
			}
			else
			{
				// Only a manual check with nothing available shows this toast and clears the
				// desktop manual-update flag.
				UI.Toast().Success("You're already on the latest version ✨");
				UpdatesMonitor.HasUpdates = false;
				if (UpdatesMonitor.HasUpdates != hasUpdates)
				{
					App.Sidebar.Rebuild(true);
				}
				UpdatesMonitor._isAvailableAndFinished = false;
				Mosaik.API.Desktop.ClearManualUpdateFlag().FireAndForget();
				return;
			}
		}

		private static void TriggerInstall()
		{
			// Acts only when a finished download is known; other clicks are ignored.
			if (UpdatesMonitor._isAvailableAndFinished)
			{
				Analytics.Track(Analytics.EventType.CLICK_UPDATE, new { 
					version = UpdatesMonitor._readyToInstallInfo?.Version ?? "n/a"
				});
				Mosaik.API.Desktop.UpdateNow().FireAndForget();
				UI.Toast().Success(T.t("Preparing to update..."));
				// The update UI is hidden at once after the install is requested, and the sidebar
				// is rebuilt whatever the earlier state was.
				UpdatesMonitor.HasUpdates = false;
				App.Sidebar.Rebuild(true);
			}
		}
	}
}
