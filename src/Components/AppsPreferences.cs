/*
 * Shows the apps preferences modal: a sidebar of pages on the left and, on the right, whatever
 * component the observable _content holds, rendered through UI.Defer. The constructor, SwitchTo
 * and the sidebar clicks each pick a page by calling one of the Show builders, which also mark the
 * matching sidebar button selected, and store the result in _content. A static field remembers the
 * last instance built in full, so constructing again while that modal is still visible reuses it
 * instead of opening a second modal. ShowLimitReached is static and can be called on its own.
 */
using System;
using System.Collections.Generic;
using H5;
using Mosaik.Components.Data;
using Mosaik.FrontEnd.Components;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
	public class AppsPreferences
	{
		public enum Mode
		{
			ConnectApps,
			ConfigureApps,
		}

		private readonly Modal _modal;
		private readonly SettableObservable<IComponent> _content;
		/// <summary>
		/// Set only at the end of a full construction, so an instance that reuses an open modal
		/// never replaces it here.
		/// </summary>
		private static AppsPreferences _opened = null;

		private readonly SidebarButton _connectedApps;
		private readonly SidebarButton _availableApps;
		private readonly SidebarButton _privacy;
		/// <summary>
		/// Only navigates away; the Show builders never mark this button selected.
		/// </summary>
		private readonly SidebarButton _allowedApps;

		/// <summary>trigger names the app type whose connection starts at once.</summary>
		public AppsPreferences(Mode mode, string trigger, bool limitReached = false) : this(mode, null, trigger, limitReached)
		{
		}

		/// <summary>
		/// selectedDataSourceUID and triggerConnect are captured by the sidebar click handlers, so
		/// reopening a page from the sidebar passes the same values again.
		/// </summary>
		public AppsPreferences(Mode mode, UID.UID128 selectedDataSourceUID = null, string triggerConnect = null, bool limitReached = false)
		{
			// When an earlier instance is still mounted and visible, it switches page in place and
			// returns early; this instance shares only the open modal, so Show, Hide or OnClose on
			// it act on that modal.
			if (_opened != null && _opened.IsVisible())
			{
				_modal = _opened._modal;
				_opened.SwitchTo(mode, selectedDataSourceUID, triggerConnect, limitReached);
				return;
			}

			var modal = UI.Modal()
				.W(80.vw()).H(80.vh())
				.MaxWidth(1000.px()).MaxHeight(800.px())
				.LightDismiss().NoContentPadding();

			// Starts null, which the deferred view renders as the "Select an item" card until a
			// page is stored.
			_content = new SettableObservable<IComponent>(null);

			var sideBar = UI.Sidebar();

			sideBar.AddHeader(
				new SidebarText("APPS", "Apps".t()).PT(16).PB(32).PL(8)
			);

			_connectedApps = new SidebarButton("CONNECT_APPS", UIcons.Connect_plug_3, "Connected Apps".t());
			_availableApps = new SidebarButton("AVAILABLE_APPS", UIcons.Add_puzzle_1, "Available Apps".t());
			_privacy = new SidebarButton("PRIVACY", UIcons.Privacy_1_a, "Privacy".t());
			_allowedApps = new SidebarButton("PRIVACY", UIcons.Domain_verification, "Allowed Apps".t());

			_connectedApps.OnClick(() => _content.Value = ShowConnectedApps(selectedDataSourceUID));
			_availableApps.OnClick(() => _content.Value = ShowAvailableApps(triggerConnect));
			_privacy.OnClick(() => _content.Value = ShowPrivacy());
			// Closes the modal before routing to the admin page rather than showing content inside
			// it.
			_allowedApps.OnClick(() =>
			{
				modal.Hide();
				Router.Navigate("#/admin/allowed-apps");
			});

			sideBar.AddContent(_connectedApps);
			sideBar.AddContent(_availableApps);

			// Desktop builds get the Privacy page; otherwise only admins get the Allowed Apps
			// link, so at most one of the two is added.
			if(App.IsDesktopApp)
			{
				sideBar.AddContent(_privacy);
			}
			else if (CurrentUser.IsAdmin)
			{
				sideBar.AddContent(_allowedApps);
			}

			// A mode value outside these two cases leaves _content null.
			switch (mode)
			{
				case Mode.ConnectApps:
					_content.Value = ShowAvailableApps(triggerConnect);
					break;

				case Mode.ConfigureApps:
					_content.Value = ShowConnectedApps(selectedDataSourceUID);
					break;
			}

			var stack = UI.HStack().Children(
				sideBar.HS(),
				UI.Defer(_content, page => page == null ? UI.CenteredCardWithBackground(UI.TextBlock("Select an item")).AsTask() :
						UI.VStack().S().ScrollY().Children(page.WS()).AsTask()
				).HS().W(1).Grow()
			).S();

			modal.Content(stack);

			// Runs after the first page is chosen but before any caller has shown the modal.
			if (limitReached)
			{
				ShowLimitReached();
			}

			sideBar.AddFooter(
				new SidebarCommands("CLOSE_MODAL",
					new SidebarCommand(UIcons.Cancel_bold).OnClick(() => _modal.Hide())
				)
			);

			// IsVisible checks this field, so the instance counts as open only once it is set
			// here.
			_modal = modal;
			_opened = this;
		}

		public void OnClose(Action onClose)
		{
			// Each call adds another handler; the argument of the hide event is ignored.
			_modal.OnHide(a => onClose());
		}

		public void Show()
		{
			_modal.Show();
		}

		public void Hide()
		{
			_modal.Hide();
		}

		internal IComponent GetContent()
		{
			return _content.Value;
		}

		/// <summary>
		/// Same page choice as the constructor, used on an instance that is already open; the limit
		/// notice follows the page change in either mode.
		/// </summary>
		private void SwitchTo(Mode mode, UID.UID128 selectedDataSourceUID, string triggerConnect, bool limitReached)
		{
			switch (mode)
			{
				case Mode.ConnectApps:
					_content.Value = ShowAvailableApps(triggerConnect);
					if (limitReached)
					{
						ShowLimitReached();
					}
					break;

				case Mode.ConfigureApps:
					_content.Value = ShowConnectedApps(selectedDataSourceUID);
					if (limitReached)
					{
						ShowLimitReached();
					}
					break;
			}
		}

		/// <summary>
		/// Replaces the current route, then shows a toast on Setapp builds and otherwise starts the
		/// upgrade dialog without awaiting it.
		/// </summary>
		public static void ShowLimitReached()
		{
			Router.Replace("#/spaces/connect-apps");

			if (App.IsSetapp)
			{
				UI.Toast().Information("License limit reached.".t());
			}
			else
			{
				UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SourceLimit).FireAndForget();
			}

		}

		private IComponent ShowPrivacy()
		{
			_connectedApps.IsSelected = false;
			_availableApps.IsSelected = false;
			_privacy.IsSelected = true;

			var card = UI.CenteredCardWithBackground(
					ConnectedApps.CreatePrivacyContent(false)
				);

			return card;
		}

		/// <summary>
		/// Builds a searchable list of apps that can still be created and connected; the search box
		/// is passed into the list so it filters it.
		/// </summary>
		private IComponent ShowAvailableApps(string triggerConnect)
		{
			_connectedApps.IsSelected = false;
			_availableApps.IsSelected = true;
			_privacy.IsSelected = false;

			var searchBox = UI.SearchBox("").W(300).H(32).PR(16).SetPlaceholder("Search apps".t()).SetIcon($"{UIcons.Search} tss-fontcolor-secondary");

            IComponent apps;
            // A trigger that parses as a ScheduledTaskType limits the list to that type and
            // removes the trigger query parameter from the route; a blank or unparsable trigger
            // lists every type.
            if (!string.IsNullOrWhiteSpace(triggerConnect) && Enum.TryParse(triggerConnect, out ScheduledTaskType parsedConnectType))
            {
                Router.ReplaceQueryParameters(p => p.Remove("trigger"));

                apps = UI.Defer(async () => await ConnectedApps.CreateAppsList(null, onlyAvailableToCreate: true, hideUpgradeMessageForAdmins: true, onlyConnectable: true, limitTypeTo: parsedConnectType, searchBox, sortOnlyInstalled: false, skipPrivacyPanel: true, embedded: false, hideSections: false));
            }
            else
            {
                apps = UI.Defer(async () => await ConnectedApps.CreateAppsList(null, onlyAvailableToCreate: true, hideUpgradeMessageForAdmins: true, onlyConnectable: true, limitTypeTo: null, searchBox: searchBox, sortOnlyInstalled: false, skipPrivacyPanel: true, embedded: false, hideSections: false));
            }

			var content = UI.HubStack("Available Apps".t(), null, null, null, new[] { searchBox })
				.Section(apps.S().PR(8), true, false, "")
				.PT(32);

			return content;
		}

		/// <summary>
		/// Lists only configured quick-access apps, passing selectedDataSourceUID through to
		/// CreateAppsList.
		/// </summary>
		private IComponent ShowConnectedApps(UID.UID128 selectedDataSourceUID)
		{
			_connectedApps.IsSelected = true;
			_availableApps.IsSelected = false;
			_privacy.IsSelected = false;

			var searchBox = UI.SearchBox("").W(300).H(32).PR(16).SetPlaceholder("Search apps".t()).SetIcon($"{UIcons.Search} tss-fontcolor-secondary");

			var apps = UI.Defer(async () => await ConnectedApps.CreateAppsList(selectedDataSourceUID, onlyQuickAccess: true, hideUnconfiguratedApps: true, searchBox: searchBox, limitTypeTo: null, sortOnlyInstalled: false, hideInstallSections: true, skipPrivacyPanel: true));

			var content = UI.HubStack("Connected Apps".t(), null, null, null, new[] { searchBox })
				.Section(apps.S().PR(8), true, false, "")
				.PT(32);

			return content;
		}

		/// <summary>
		/// True only when the modal exists, is mounted and is showing; anything else lets the next
		/// constructor build a fresh modal.
		/// </summary>
		private bool IsVisible()
		{
			return _modal != null && UI.IsMounted(_modal) && _modal.IsVisible;
		}
	}
}
