/*
 * Builds the whole application sidebar in one pass: the header and search button, the navigation
 * sections, the footer buttons and command strip, and the list of keyboard commands. Desktop mode
 * and the flags in App.InterfaceSettings decide which sections are built. Most sections follow the
 * same steps: add the nav to Current, register a closure in _sidebarRefreshSelectionItems that
 * compares window.location.hash with the section's route, and add a CommandDefinition to cmds. At
 * four fixed points, hook actions receive Current and the refresh list so other code can add its
 * own items. Child items are loaded only after every section exists. At the end, cmds goes to
 * CommandManager.SetAppCommands.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using H5;
using H5.Core;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;
using static H5.Core.dom;
using static Mosaik.App.Sidebar;
using static Tesserae.UI;

namespace Mosaik
{
	public static partial class App
	{
		public static partial class Sidebar
		{
			/// <summary>
			/// App.InterfaceSettings must be non-null on entry, because many branches read its
			/// flags directly. isDesktop chooses between desktop-only sections and the web sections
			/// gated by settings. navigationCommands is supplied by the caller and added to the
			/// footer only when not running under Electron.
			/// </summary>
			private static void BuildAppSidebarContent( bool isDesktop, SidebarCommands navigationCommands )
			{
				// Keyboard command definitions are built in parallel with the visual items, each
				// with a label, a shortcut string, an icon and an action. None is registered until
				// SetAppCommands at the end, so a skipped section contributes neither a sidebar
				// item nor a shortcut.
				var cmds = new List<CommandDefinition>();

				// This first hook runs before the header exists, so hooked code acts ahead of the
				// header and search button.
				_actionAfterSidebarPins?.Invoke( Current, _sidebarRefreshSelectionItems );
				BuildSidebarHeader( isDesktop, navigationCommands );

				// The sidebar search button opens the modal search box instead of changing the
				// route.
				var sidebarSearch =
					new SidebarButton( "SEARCH", UIcons.Search, "Search".t() )
						.Light()
						.OnClick( () => CommandManager.TryOpenModalSearchBox() )
						.Id( "sidebar-search" );
				
				
				// The search button goes into the header area, apart from the navigation content
				// added below.
				Current.AddHeader( sidebarSearch );
				
				// The keyboard command "s" navigates to the home route, while the sidebar button
				// opens the modal, so the two search entry points behave differently.
				cmds.Add( new( "Search".t(), "s", UIcons.Search, () => Router.Navigate( "#/home" ) ) );


				// Main navigation
				SidebarNav? pinnedNav = null;
				// These are declared up front and stay null when their section is disabled,
				// because all of them are passed together to SpacesView.LoadToSidebar after the
				// last section is built.
				SidebarNav? computerNav = null;
				SidebarNav? inboxNav = null;
				SidebarNav? calendarNav = null;
				SidebarNav? contactsNav = null;
				SidebarNav? appsNav = null;
				SidebarNav? spacesNav = null;
				SidebarNav? rssNav = null;
				SidebarNav? notesNav = null;

				// The second hook runs after the header and before any navigation section, and
				// gets the same refresh list so it can register its own selection checks.
				_actionAfterSidebarMainNav?.Invoke( Current, _sidebarRefreshSelectionItems );

				// Pinned items
				pinnedNav = new SidebarNav( "PINNED_NAV", "fi-sr-star", "Favorites".t() )
					.ShowDotIfEmpty();

				// Clicking the Favorites header toggles its collapse state instead of navigating.
				// The lambda uses pinnedNav, which is assigned on the statement just before.
				pinnedNav.OnClick( () => pinnedNav.Toggle() );

				// Favorites is added to the content before every other section.
				Current.AddContent( pinnedNav );
				// The drop target needs the rendered element, so it is attached inside OnRendered.
				// Each dropped node starts its own PinNode call, which is not awaited, and is
				// cleared from any search-result selection. Dropping three nodes starts three
				// independent pin requests.
				pinnedNav.OnRendered( renderedComponent =>
				{
					SpacesView.MakeDropTarget( renderedComponent,
						nodes =>
						{
							foreach ( var n in nodes )
							{
								API.Nodes.PinNode( n.UID ).FireAndForget();
								Helpers.RenderedSearchResult.UnselectAny( n.UID );
							}
						}
					);
				} );
				
				// The FavoritesOpen key stores "open", the inverse of IsCollapsed, so both the
				// read and the write negate the value. The observer is attached only after the
				// initial state is set.
				pinnedNav.IsCollapsed = !UserStorage.GetBool( FavoritesOpen );
				pinnedNav.CollapsedStatus.ObserveFutureChanges(v =>
					UserStorage.SetBool( FavoritesOpen, !v ) );

				// Computer items
				if ( isDesktop || App.InterfaceSettings.EnableApps )
				{
					// Because this check is nested in the outer EnableApps check, Mail always
					// appears on desktop and otherwise needs both EnableApps and EnableInbox.
					if ( isDesktop || App.InterfaceSettings.EnableInbox )
					{
						// The connect menu is produced by a callback, so the IsBlocked checks run
						// when that callback runs, not while the sidebar is built.
						var inboxSidebarCommands = new SidebarCommand( UIcons.Plus )
							.HookToParentContextMenu()
							.Primary()
							.Tooltip( "Connect new account".t() )
							.OnClickMenu( () =>
							{
								// A provider entry is added only when ConnectedApps.IsBlocked is
								// false for its connector type. If every type is blocked and no
								// desktop connector qualifies, the returned menu array is empty.
								var connectButtons = new List<ISidebarItem>();

								if ( !ConnectedApps.IsBlocked( UserDataConnectorTaskComponent.GMAIL ) )
									connectButtons.Add( new SidebarButton( "CONNECT_GMAIL",
											new ImageIcon( "./assets/img/icons/logos/gmail.svg" ),
											"Connect to Gmail".t() )
										.OnClick( () =>
										{
											// Open tooltip popups are closed first, then the
											// connect flow starts for this connector type.
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent( UserDataConnectorTaskComponent
													.GMAIL ) );
										} )
									);

								if ( !ConnectedApps.IsBlocked( UserDataConnectorTaskComponent.YAHOO_MAIL ) )
									connectButtons.Add( new SidebarButton( "CONNECT_YAHOO",
											new ImageIcon( "./assets/img/icons/logos/yahoo.svg" ),
											"Connect to Yahoo Mail".t() )
										.OnClick( () =>
										{
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent( UserDataConnectorTaskComponent
													.YAHOO_MAIL ) );
										} )
									);

								if ( !ConnectedApps.IsBlocked( UserDataConnectorTaskComponent.OUTLOOK_MAIL ) )
									connectButtons.Add( new SidebarButton( "CONNECT_OUTLOOK",
											new ImageIcon( "./assets/img/icons/logos/outlook.svg" ),
											"Connect to Outlook".t() )
										.OnClick( () =>
										{
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent( UserDataConnectorTaskComponent
													.OUTLOOK_MAIL ) );
										} )
									);

								if ( !ConnectedApps.IsBlocked( UserDataConnectorTaskComponent.OTHER_EMAIL ) )
									connectButtons.Add( new SidebarButton( "CONNECT_OTHER_EMAIL",
											new ImageIcon( "./assets/img/icons/email.svg" ),
											"Other email providers".t() )
										.OnClick( () =>
										{
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent( UserDataConnectorTaskComponent
													.OTHER_EMAIL ) );
										} )
									);

								// A single blocked check controls both archive entries, so they
								// appear or disappear together.
								if ( !ConnectedApps.IsBlocked( UserDataConnectorTaskComponent.PST_ARCHIVE ) )
								{
									connectButtons.Add( new SidebarButton( "CONNECT_OUTLOOK_ARCHIVE",
											new ImageIcon( "./assets/img/icons/logos/outlook.svg" ),
											"Outlook Archive (*.pst)".t() )
										.OnClick( () =>
										{
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent( UserDataConnectorTaskComponent
													.PST_ARCHIVE ) );
										} ) );

									connectButtons.Add( new SidebarButton( "CONNECT_MBOX_ARCHIVE",
											new ImageIcon( "./assets/img/icons/email.svg" ),
											"Email Archive (*.mbox)".t() )
										.OnClick( () =>
										{
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent( UserDataConnectorTaskComponent
													.PST_ARCHIVE ) );
										} ) );
								}

								// The desktop-client entry is gated differently from the others.
								// It needs IsDesktopApp and an AvailableDesktopApps list that
								// contains OUTLOOK_MAIL_D. The null check guards the Contains
								// call.
								if ( App.IsDesktopApp &&
								     App.InterfaceSettings.AvailableDesktopApps != null &&
								     App.InterfaceSettings.AvailableDesktopApps.Contains(
									     UserDataConnectorTaskComponent.OUTLOOK_MAIL_D ) )
									connectButtons.Add( new SidebarButton( "CONNECT_OUTLOOK_DESKTOP",
											new ImageIcon( "./assets/img/icons/logos/outlook.svg" ),
											"Outlook Desktop".t() )
										.OnClick( () =>
										{
											Tippy.HideAll();
											ConnectedApps.TriggerConnectForTaskOfType(
												new UserDataConnectorTaskComponent(
													UserDataConnectorTaskComponent.OUTLOOK_MAIL_D ) );
										} )
									);

								return connectButtons.ToArray();
							} );

						// Outgoing email, if available
						SidebarCommand[] inboxSidebarCommandsToSet;

						// The sending tasks are read once here, and every closure below uses this
						// same snapshot. Each key is passed to OpenNewEmailTo as the sender, and
						// each value is the label in "New mail ({0})".
						var emailSendTasks = App.InterfaceSettings.GetEmailTasksForSending();
						if ( emailSendTasks.Any() )
						{
							var emailOutSidebarCommand = new SidebarCommand( UIcons.Edit )
								.HookToParentContextMenu()
								.Primary()
								.Tooltip( "New mail".t() );

							// With exactly one sender, the compose command opens a new mail
							// directly. With two or more, it opens a menu with one entry per
							// sender.
							if ( emailSendTasks.Length == 1 )
							{
								emailOutSidebarCommand.OnClick( () =>
									API.Desktop.OpenNewEmailTo( null, emailSendTasks.First().Key ).FireAndForget() );
							}
							else
							{
								emailOutSidebarCommand.OnClickMenu( () => emailSendTasks.Select( kv =>
										new SidebarButton( $"NEW_MAIL_{kv.Key}", UIcons.Edit, "New mail ({0})".tFormat( kv.Value ) )
											.OnClick( () =>
											{
												Tippy.HideAll();
												API.Desktop.OpenNewEmailTo( null, kv.Key ).FireAndForget();
											} ) )
									.ToArray() );
							}

							// When at least one sender exists, the compose command comes first,
							// followed by the connect command.
							inboxSidebarCommandsToSet = new[] { emailOutSidebarCommand, inboxSidebarCommands };
						}
						else
						{
							inboxSidebarCommandsToSet = new[] { inboxSidebarCommands };
						}

						// The expanded flag and the command array are passed at construction.
						// Clicking the Mail header navigates to the inboxes route.
						inboxNav = new SidebarNav( "INBOX_NAV", UIcons.Inbox, "Mail".t(), expanded: true,
								inboxSidebarCommandsToSet )
							.OnClick( () => Router.Navigate( "#/inboxes" ) )
							.ShowDotIfEmpty();

						Current.AddContent( inboxNav );

						// Selection is an exact string match on the hash, so a hash with extra
						// path or query text will not select Mail.
						_sidebarRefreshSelectionItems.Add( () =>
							inboxNav.IsSelected = window.location.hash.Equals( "#/inboxes" ) );

						cmds.Add( new( "Inbox".t(), "i", UIcons.Inbox, () => Router.Navigate( "#/inboxes" ) ) );
						// The sender shortcuts and the Mail tutorial tips below are set up only
						// when at least one sender exists.
						if ( emailSendTasks.Any() )
						{
							var j = 0;
							foreach ( var kv in emailSendTasks )
							{
								j++;
								// The shortcut is "e" when EmailTasks has exactly one entry.
								// Otherwise it is "e+" followed by the sender's 1-based position,
								// so three senders get "e+1", "e+2" and "e+3" in enumeration
								// order.
								cmds.Add( new( "New mail ({0})".tFormat( kv.Value ),
									App.InterfaceSettings.EmailTasks.Count == 1 ? "e" : $"e+{j}",
									UIcons.Edit,
									() => API.Desktop.OpenNewEmailTo( null, kv.Key ).FireAndForget() ) );
							}

							// The second Mail tip shows "⌘" as the modifier key when
							// ElectronBridge.OS is macOS and "Ctrl" on every other system.
							inboxNav.OnRendered( el =>
							{
								FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip1_Inbox,
									Raw( el ),
									TutorialItem
										.Tooltip( "Unified Email Hub".t(),
											"Discover a centralized email hub where you can access, compose, and respond to emails seamlessly.".t() ),
									true );
								FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip1_Inbox_Additional,
									Raw( el ),
									TutorialItem
										.Tooltip( "Quickly write new emails".t(),
											"Compose emails swiftly with the keyboard shortcut {0} + N and enhance your email communication speed.".tFormat( ElectronBridge.OS == OS.MacOS ? "⌘" : "Ctrl" ) ),
									true );
							} );
						}
					}

					// Calendar items
					if ( isDesktop && App.InterfaceSettings.EnableCalendar )
					{
						// Calendar needs desktop mode and EnableCalendar. Unlike Mail, its connect
						// menu is a fixed array of two entries with no blocked-connector check.
						calendarNav = new SidebarNav(
								"CALENDAR_NAV",
								UIcons.CalendarWeek,
								"Calendar".t(),
								expanded: true,
								new SidebarCommand( UIcons.Plus )
									.HookToParentContextMenu()
									.Primary()
									.Tooltip( "Connect new account".t() )
									.OnClickMenu( () => new ISidebarItem[]
									{
										new SidebarButton( "CONNECT_GOOGLE_CALENDAR",
												new ImageIcon( "./assets/img/icons/logos/google-calendar.svg" ),
												"Connect to Google Calendar".t() )
											.OnClick( () =>
											{
												Tippy.HideAll();
												ConnectedApps.TriggerConnectForTaskOfType(
													new UserDataConnectorTaskComponent(
														UserDataConnectorTaskComponent.GOOGLE_CALENDAR ) );
											} ),
										new SidebarButton( "CONNECT_OUTLOOK_CALENDAR",
												new ImageIcon( "./assets/img/icons/logos/outlook.svg" ),
												"Connect to Outlook Calendar".t() )
											.OnClick( () =>
											{
												Tippy.HideAll();
												ConnectedApps.TriggerConnectForTaskOfType(
													new UserDataConnectorTaskComponent(
														UserDataConnectorTaskComponent.OUTLOOK_CALENDAR ) );
											} ),
									} ) )
							.OnClick( () => Router.Navigate( "#/calendar" ) )
							.ShowDotIfEmpty();

						Current.AddContent( calendarNav );

						_sidebarRefreshSelectionItems.Add( () =>
							calendarNav.IsSelected = window.location.hash.Equals( "#/calendar" ) );

						// The calendar keyboard command navigates to the same route that the
						// selection check below tests.
						cmds.Add( new( "Calendar".t(), "e", UIcons.CalendarWeek, () => Router.Navigate( "#/calendar" ) ) );

						calendarNav.OnRendered( el =>
						{
							FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip2_Calendar,
								Raw( el ),
								TutorialItem
									.Tooltip( "Calendar Central".t(),
										"Access, create, and manage events within the calendar hub. Stay organized and keep track of your schedule.".t() ), false );
						} );
					}

					// Chat items
					if ( App.InterfaceSettings.HasChatAI )
					{
						// Here the AI assistant gets only a keyboard command, "a+i". Its label is
						// the selected template's name, or "AI Assistant" when there is no
						// template or name. Its visible button is built later among the footer
						// commands.
						cmds.Add( new( ChatAIView.SelectedAIAssistantTemplate?.Value?.Name ?? "AI Assistant",
							"a+i", UIcons.Code, () => Router.Navigate( "#/chat-ai" ) ) );
					}

					// Contacts items
					if ( isDesktop || App.InterfaceSettings.EnableContacts )
					{
						// Contacts appears on desktop, or elsewhere when both EnableContacts and
						// the enclosing EnableApps are set.
						contactsNav = new SidebarNav( "CONTACTS_NAV", UIcons.Book, "Contacts".t(), expanded: true )
							.OnClick( () => Router.Navigate( "#/contacts" ) );

						Current.AddContent( contactsNav );

						_sidebarRefreshSelectionItems.Add( () =>
							contactsNav.IsSelected = window.location.hash.Equals( "#/contacts" ) );

						cmds.Add( new( "Contacts".t(), "c", UIcons.Book, () => Router.Navigate( "#/contacts" ) ) );

						// PeopleView receives both the nav and the shared refresh list, so it can
						// add child items with their own selection checks.
						PeopleView.LoadSidebar( contactsNav, _sidebarRefreshSelectionItems );

						contactsNav.OnRendered( el =>
						{
							FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip4_Contacts,
								Raw( el ),
								TutorialItem
									.Tooltip( "Contacts & Organizations".t(),
										"Explore all information related to contacts and organizations effortlessly. Streamline your networking and collaboration tasks.".t() ) );
						} );
					}

					// Clipboard items
					if ( App.InterfaceSettings.EnableClipboard && isDesktop &&
					     ElectronBridge.IsRunningOnElectron() && ElectronBridge.OS != OS.Linux )
					{
						// All four conditions must hold for the Clipboard section:
						// EnableClipboard, desktop mode, running under Electron, and an OS other
						// than Linux.
						var clipboardItemsNav = new SidebarNav( "CLIPBOARD_NAV", UIcons.Copy, "Clipboard".t(), expanded: true,
								new SidebarCommand( UIcons.Settings2 )
									.Primary()
									.HookToParentContextMenu()
									.Tooltip( "Clipboard settings".t() )
									.OnClick( () => Router.Navigate( DefaultRoutes.Preferences.Open( "clipboard" ), true ) ) )
							.OnClick( () => Router.Navigate( "#/clipboard" ) );

						_sidebarRefreshSelectionItems.Add( () =>
							clipboardItemsNav.IsSelected = window.location.hash.Equals( "#/clipboard" ) );

						ClipboardView.LoadSidebar( clipboardItemsNav, _sidebarRefreshSelectionItems );
						Current.AddContent( clipboardItemsNav );
						// ClipboardView keeps only a weak reference to the nav, so the nav can
						// still be collected once nothing else refers to it.
						ClipboardView.SidebarItem = new WeakRef<SidebarNav>( clipboardItemsNav );
						cmds.Add( new( "Clipboard".t(), "p", UIcons.Copy, () => Router.Navigate( "#/clipboard" ) ) );

						clipboardItemsNav.OnRendered( el =>
						{
							FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip41_ClipboardHistory,
								Raw( el ),
								TutorialItem
									.Tooltip( "Clipboard History".t(),
										"Effortlessly retrieve any previously copied content from your clipboard repository. Your copied information is always at your fingertips.".t() ), false );
						} );
					}
				}

				// Computer?
				if ( isDesktop )
				{
					// On desktop, the folders section is titled from LocalFolderSource, and its
					// settings command opens the folder-sync modal.
					computerNav = new SidebarNav( "COMPUTER_NAV",
							UIcons.Computer,
							LocalFolderSource.t(),
							expanded: true,
							new SidebarCommand( UIcons.Settings2 )
								.Primary()
								.HookToParentContextMenu()
								.Tooltip( "Manage indexed folders".t() )
								.OnClick( () => new SyncFolderModal().Show() ) )
						.ShowDotIfEmpty();

					// The keyboard command and the refresh closure below use the same fixed folder
					// route string. The two must stay identical or selection will not match.
					cmds.Add( new( LocalFolderSource.t(), "a", UIcons.Computer,
						() => Router.Navigate( "#/spaces/folder?uid=4jf9cbfctmgAi9cxrVk2Te" ) ) );

					// Besides setting selection, each refresh passes a new click action to
					// computerNav. If no FolderInfo exists in SpacesView.Spaces, the action opens
					// the sync modal. Otherwise it navigates to the folder route.
					_sidebarRefreshSelectionItems.Add( () =>
					{
						computerNav.IsSelected = window.location.hash.Equals( "#/spaces/folder?uid=4jf9cbfctmgAi9cxrVk2Te" );

						if ( !SpacesView.Spaces.Values.Any( v => v is FolderInfo ) )
						{
							computerNav.OnClick( () => new SyncFolderModal().Show() );
						}
						else
						{
							computerNav.OnClick( () => Router.Navigate( "#/spaces/folder?uid=4jf9cbfctmgAi9cxrVk2Te" ) );
						}
					} );

					computerNav.OnRendered( el =>
					{
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip3_ComputerFiles,
							Raw( el ),
							TutorialItem
								.Tooltip( "Search Your Files".t(),
									"Simplify your file search by adding your essential folders here. Find and access files from your dvice in one centralized location.".t() ) );
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip13_ComputerFilesAdditional,
							Raw( el ),
							TutorialItem
								.Tooltip( "Search Your Files".t(),
									"Conveniently access and search files on your computer without leaving the app and streamline your file management.".t() ) );
					} );
				}
				else
				{
					// On web builds, Folders starts collapsed and its header toggles collapse.
					// Admins also get a settings command that navigates to workspace integrations.
					// The two branches differ only in that command.
					if ( CurrentUser.IsAdmin )
					{	
						computerNav = new SidebarNav( "COMPUTER_NAV",
								UIcons.Computer,
								"Folders".t(),
								expanded: true,
								new SidebarCommand( UIcons.Settings2 )
									.Primary()
									.HookToParentContextMenu()
									.OnClick( () => Router.Navigate( "#/admin/workspace-integrations" )) )
							.ShowDotIfEmpty();
						
						// The click flips the current state through Collapsed(!IsCollapsed), and
						// Collapse() sets the starting state to closed.
						computerNav.OnClick( () => computerNav.Collapsed( !computerNav.IsCollapsed ) );
						computerNav.Collapse();
						
						// This refresh never sets IsSelected. It collapses the nav when no
						// FolderInfo space exists and calls Show otherwise.
						_sidebarRefreshSelectionItems.Add( () =>
						{
							if ( !SpacesView.Spaces.Values.Any( v => v is FolderInfo ) )
							{
								computerNav.Collapse();
							}
							else
							{
								computerNav.Show();
							}
						} );
					}
					else
					{
						computerNav = new SidebarNav( "COMPUTER_NAV",
								UIcons.Computer,
								"Folders".t(),
								expanded: true )
							.ShowDotIfEmpty();
						
						computerNav.OnClick( () => computerNav.Collapsed( !computerNav.IsCollapsed ) );
						computerNav.Collapse();
						
						_sidebarRefreshSelectionItems.Add( () =>
						{
							if ( !SpacesView.Spaces.Values.Any( v => v is FolderInfo ) )
							{
								computerNav.Collapse();
							}
							else
							{
								computerNav.Show();
							}
						} );
					}
				}

				// computerNav is assigned on every path above, so it is non-null when added here,
				// before Notes.
				Current.AddContent( computerNav );
				
				// Notes
				if ( App.InterfaceSettings.EnableNotes )
				{
					// Desktop gets a new-note command and a command that opens the notes
					// preferences. Other builds get only the new-note command. NewNote is started
					// without awaiting it.
					var sidebarItemsOfNotes = isDesktop
						? new SidebarCommand[]
						{
							new SidebarCommand( UIcons.Plus )
								.Primary()
								.Tooltip( "New note".t() )
								.OnClick( () => _NoteRenderer.NewNote().FireAndForget() ),
							new SidebarCommand( UIcons.Settings2 )
								.Primary()
								.HookToParentContextMenu()
								.Tooltip( "Manage Notes".t() )
								.OnClick( () => Router.Navigate( DefaultRoutes.Preferences.Open( "notes" ), true ) ),
						}
						: new SidebarCommand[]
						{
							new SidebarCommand( UIcons.Plus )
								.Primary()
								.Tooltip( "New note".t() )
								.OnClick( () => _NoteRenderer.NewNote().FireAndForget() )
						};

					notesNav = new SidebarNav( "NOTES_NAV",
							UIcons.Notes,
							"Notes",
							expanded: true,
							sidebarItemsOfNotes )
						.ShowDotIfEmpty();

					// The header click and the keyboard command both navigate to the notes route,
					// which the selection check below tests exactly.
					notesNav.OnClick( () => Router.Navigate( "#/notes" ) );
					cmds.Add( new CommandDefinition( "Notes".t(), "a", UIcons.Notes,
						() => Router.Navigate( "#/notes" ) ) );

					Current.AddContent( notesNav );
					
					_sidebarRefreshSelectionItems.Add( () =>
						notesNav.IsSelected = window.location.hash.Equals( "#/notes" ) );
					
					notesNav.OnRendered( el =>
					{
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip42_Notes,
							Raw( el ),
							TutorialItem
								.Tooltip( "Keep Track of Your Notes".t(),
									"Capture quick notes and access AI-powered drafting features in one place. Simplify your note-taking tasks.".t() ) );
					} );
					
				}
				
				
				// Apps, Feed, etc
				if ( isDesktop || App.InterfaceSettings.EnableApps )
				{
					// Apps is created with expanded set to false. Its plus command navigates to
					// connect-apps and its settings command to configure-apps.
					appsNav = new SidebarNav( "APPS_NAV", UIcons.Box, "Apps".t(), expanded: false,
							new SidebarCommand( UIcons.Plus )
								.Primary()
								.Tooltip( "Connect more apps".t() )
								.Primary()
								.OnClick( () => Router.Navigate( "#/spaces/connect-apps", true ) ),
							new SidebarCommand( UIcons.Settings2 )
								.HookToParentContextMenu()
								.Primary()
								.Tooltip( "Configure connected apps".t() )
								.Primary()
								.OnClick( () => Router.Navigate( "#/spaces/configure-apps", true ) ) )
						.ShowDotIfEmpty();
					
					appsNav.OnRendered( el =>
					{
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip11_Apps,
							Raw( el ),
							TutorialItem
								.Tooltip( "Connect More Apps".t(),
									"Click here to connect more apps and find even more with {0}.".tFormat( App.Name ) ) );
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip12_AppsAdditional,
							Raw( el ),
							TutorialItem
								.Tooltip( "Connect More Apps".t(),
									"Click here to connect more apps and find even more with {0}.".tFormat( App.Name ) ) );
					} );

					cmds.Add( new CommandDefinition( "Apps".t(), "a", UIcons.Box,
						() => Router.Navigate( "#/spaces/apps" ) ) );

					Current.AddContent( appsNav );

					// Apps is selected on the exact apps route, or on any hash containing the
					// connect-apps route, so pages of the connect flow also highlight Apps.
					_sidebarRefreshSelectionItems.Add( () =>
						appsNav.IsSelected = window.location.hash.Equals( "#/spaces/apps" ) ||
						                     window.location.hash.Contains( "#/spaces/connect-apps" ) );

					// Feeds exists only together with Apps, under the same condition. Its settings
					// command opens the feed configuration modal.
					rssNav = new SidebarNav( "RSS_NAV", UIcons.Broadcast2, "Feeds", expanded: true,
						new SidebarCommand( UIcons.Settings2 )
							.HookToParentContextMenu()
							.Primary()
							.Tooltip( "Manage Feeds".t() )
							.OnClick( () => new ConfigRssFeedModal().Show() ) );

					rssNav.OnClick( () => Router.Navigate( "#/spaces/feeds" ) );

					cmds.Add( new CommandDefinition( "Feeds".t(), "a", UIcons.Broadcast2,
						() => Router.Navigate( "#/spaces/feeds" ) ) );

					Current.AddContent( rssNav );

					_sidebarRefreshSelectionItems.Add( () =>
						rssNav.IsSelected = window.location.hash.Equals( "#/spaces/feeds" ) );

					// A second OnRendered callback is passed to appsNav. It registers a third tip
					// on the same Apps element, after Tip11 and Tip12 above.
					appsNav.OnRendered( el =>
					{
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip15_Apps,
							Raw( el ),
							TutorialItem
								.Tooltip( "Your Apps Hub".t(),
									"Find all other apps you connected here. ".t() ) );
					} );
					
					rssNav.OnRendered( el =>
					{
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip16_Feeds,
							Raw( el ),
							TutorialItem
								.Tooltip( "Feeds Hub".t(),
									"Stay updated on news and easily search past feed items.".t() ) );
					} );
				}

				// Spaces always appears on desktop, and elsewhere unless DisableSpaces is set.
				if ( isDesktop || !App.InterfaceSettings.DisableSpaces )
				{
					spacesNav = new SidebarNav( "SPACES_NAV", UIcons.Global, "Spaces".t(), expanded: false,
							new SidebarCommand( UIcons.Plus )
								.Primary()
								.Tooltip( "Create a new space".t() )
								.OnClick( () => SpaceEditorModal.NewSpaceModal() ) )
						.ShowDotIfEmpty();

					// Spaces persists its state the same way as Favorites, under the SpacesOpen
					// key: stored true means open, so the value is negated both ways.
					spacesNav.IsCollapsed = !UserStorage.GetBool( SpacesOpen );
					spacesNav.CollapsedStatus.ObserveFutureChanges(v =>
						UserStorage.SetBool( SpacesOpen, !v ));

					// Other code reaches the Spaces nav through CurrentSpacesNav. The else branch
					// sets the field to null, so it never points at a nav that this sidebar did
					// not build.
					CurrentSpacesNav = spacesNav;

					// Dropping nodes on Spaces opens the new-space modal. Its callback adds the
					// dropped nodes to the space that gets created.
					spacesNav.OnRendered( component => SpacesView.MakeDropTarget( component,
						nodes =>
							SpaceEditorModal.NewSpaceModal( space => AddNodesToSpace( space, nodes ), null, false ) ) );

					spacesNav.OnClick( () => Router.Navigate( "#/spaces" ) );

					cmds.Add( new CommandDefinition( "Spaces".t(), "s+p", UIcons.Global, () => Router.Navigate( "#/spaces" ) ) );

					Current.AddContent( spacesNav );

					_sidebarRefreshSelectionItems.Add( () =>
						spacesNav.IsSelected = window.location.hash.Equals( "#/spaces" ) );
					
					spacesNav.OnRendered( el =>
					{
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip8_Spaces,
							Raw( el ),
							TutorialItem
								.Tooltip( "Organize your Data".t(),
									"Streamline your data organization across apps using spaces. Optimize your workspace for maximum productivity.".t() ) );
						
						FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip19_SpacesAdditional,
							Raw( el ),
							TutorialItem
								.Tooltip( "Drag to Create Spaces".t(),
									"Create new spaces effortlessly by selecting and dragging results here. Organize your content with ease.".t() ) );
					} );
				}
				else
				{
					CurrentSpacesNav = null;
				}

				// Load sidebar items
				SpacesView.LoadPinnedSidebar( pinnedNav, _sidebarPinnedRefreshSelectionItems );

				// Navs of disabled sections are passed as null. Space items add their selection
				// checks to a third list.
				SpacesView.LoadToSidebar( Current, computerNav, inboxNav, calendarNav, appsNav,
					spacesNav, rssNav, _sidebarSpacesRefreshSelectionItems );

				// The third hook runs after the navigation sections and their children have been
				// loaded.
				_actionAfterSidebarMainNavLoaded?.Invoke( Current, _sidebarRefreshSelectionItems );


				// Bottom navigation
				if ( !isDesktop && CurrentUser.IsAdmin )
				{
					// These footer entries are for web builds only: Users for admins, Teams when
					// EnableTeams is set, and a sign-in button for guests when guest accounts are
					// enabled.
					var usersSidebarItem = SidebarItem(
						"USERS",
						"Users".t(),
						UIcons.Accounts,
						"#/users" );
					
					Current.AddFooter( usersSidebarItem );

					_sidebarRefreshSelectionItems.Add( () =>
						usersSidebarItem.IsSelected = window.location.hash.Equals( "#/users" ) );

					cmds.Add( new( "Users".t(), "u", UIcons.Accounts, () => Router.Navigate( "#/users" ) ) );
				}

				if ( !isDesktop && App.InterfaceSettings.EnableTeams )
				{
					var usersSidebarItem = SidebarItem(
						"TEAMS",
						"Teams".t(),
						UIcons.Collaborator,
						"#/teams" );
					
					Current.AddFooter( usersSidebarItem );

					_sidebarRefreshSelectionItems.Add( () =>
						usersSidebarItem.IsSelected = window.location.hash.Equals( "#/teams" ) );

					cmds.Add( new( "Teams".t(), "t", UIcons.Collaborator, () => Router.Navigate( "#/teams" ) ) );
				}

				if ( !isDesktop && App.InterfaceSettings.EnableGuestAccount && CurrentUser.IsGuest )
				{
					// For a guest, the sign-in button calls LoginView.Logout.
					var loginButton = new SidebarButton(
							"SIGN_IN",
							UIcons.Profile,
							"Sign in".t() )
						.OnClick( () => LoginView.Logout() );

					Current.AddFooter( loginButton );
				}

				// Upgrade to Pro?
				if ( !App.IsSetapp & isDesktop )
				{
					// On desktop builds where IsSetapp is false, the upgrade button appears only
					// while the FileContentExtraction feature is off. It is styled Primary once
					// DaysSinceInstall exceeds 7, so it is plain on day 7 and primary from day 8.
					if ( !App.InterfaceSettings.Features.FileContentExtraction )
					{
						var upgradeSidebarItem = new SidebarButton(
								"UPGRADE_TO_PRO",
								Emoji.OK_Hand,
								"Upgrade to Pro".t() )
							.OnClick( () => UpgradeToPro.ShowUpgradeModal( UpgradeToPro.Reason.UpgradeButton ).FireAndForget() );

						if ( App.InterfaceSettings.DaysSinceInstall > 7 )
						{
							upgradeSidebarItem.Primary();
						}

						Current.AddFooter( upgradeSidebarItem );
					}
				}


				// Management preferences
				if ( CurrentUser.IsAdmin )
				{
					// Only admins get the "m" keyboard command, which navigates to the admin about
					// page.
					cmds.Add( new( "Manage".t(), "m", UIcons.Users, () => Router.Navigate( "#/admin/settings/about" ) ) );
				}

				// The preferences and management commands are always created, but which ones reach
				// the footer strip depends on the admin check further down.
				var sidebarPreferencesItem = new SidebarCommand( UIcons.Settings2 )
					.Tooltip( "Preferences".t() )
					.OnClick( () => Router.Navigate( DefaultRoutes.Preferences.Open("general") ) );

				var sidebarManagementItem = new SidebarCommand( UIcons.Users )
					.Tooltip( "Manage".t() )
					.OnClick( () => Router.Navigate( "#/admin/settings/about" ) );

				// These tips attach to the command object instead of a rendered element, and
				// several share sidebarPreferencesItem. This first tip's text differs between the
				// desktop app and web builds.
				FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip5_Preferences,
					sidebarPreferencesItem,
					TutorialItem
						.Tooltip( "App Preferences".t(),
							App.IsDesktopApp
								? "Personalize your app with your favorite theme, decide when to index files, and more.".t()
								: "Personalize {0} with your favorite theme, and more.".tFormat( App.Name ) ) );
				
				FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip44_PersonalizedThemes,
					sidebarPreferencesItem,
					TutorialItem
						.Tooltip( "Personalized Themes".t(),
							"Change the app's appearance to your preference by switching between light and dark modes or selecting from various other themes.".t() )  );
				
				FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip45_AI_OutOfTheBox,
					sidebarPreferencesItem,
					TutorialItem
						.Tooltip( "Your AI Assistant".t(),
							"Unlock your productivity with your own AI Assistant. Open Preferences > AI Assistant to enable it..".t()  ), true  );
				
				// The AI-search tip is registered only when PostOnboardingView.ProposeAISearch is
				// set.
				if ( PostOnboardingView.ProposeAISearch )
				{
					FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip46_AISearch,
						sidebarPreferencesItem,
						TutorialItem
							.Tooltip( "Smarter AI-Search".t(),
								"Enhance your search capabilities with AI-powered features. Click here to enable AI-search and experience smarter, more efficient searches.".t()  ), true  );
				}
				
				FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip47_AboutAndSearchIndexSchedule,
					sidebarPreferencesItem,
					TutorialItem
						.Tooltip( "Indexing Schedule".t(),
							"Customize when Orvanta indexes your files for optimal performance and availability.".t(),
							"", null  ), true  );

				// The help-menu buttons are created on every build, but only the desktop branch
				// without a user guide link places them in a menu.
				var makeSuggestion = new SidebarButton( "MAKE_A_SUGGESTION",
						UIcons.Bulb,
						"Suggest a feature".t() )
					.OnClick( () =>
					{
						ElectronBridge.OpenNewWindow( DocsLinks.Feedback, true );
						Tippy.HideAll();
					} );
				
				// The changelog button is stored in _whatsNewButton. The desktop help menu reads
				// it with a null-forgiving operator, which relies on this assignment coming first.
				_whatsNewButton = new SidebarButton( "WHATS_NEW",
						UIcons.Gifts,
						"Changelog".t() )
					.OnClick( () =>
					{
						ShowWhatsNew().FireAndForget();
						Tippy.HideAll();
					} );

				// emailUs and chatWithUs have no click action yet. emailUs always gets one below,
				// while chatWithUs gets one only in the desktop help branch.
				var emailUs = new SidebarButton( "EMAIL_US",
					UIcons.Edit,
					"Email us".t() );

				var chatWithUs = new SidebarButton( "CHAT_WITH_US",
					UIcons.Comment,
					"Chat with us".t() );

				var checkForUpdates = new SidebarButton( "CHECK_FOR_UPDATES",
						UIcons.Refresh,
						"Check for updates".t() )
					.OnClick( () => CheckForUpdates().FireAndForget() );

				var help = new SidebarCommand( UIcons.Info )
					.Tooltip( "Help".t() );
				
				FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip6_Help,
					help,
					TutorialItem
						.Tooltip( "Learn and Support".t(),
							"Explore the app's documentation for comprehensive guidance on using Orvanta. If you encounter issues, reach out to our support team for assistance.".t() ), true );
				FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip39_LearnAndSupport_AlwaysUpForData,
					help,
					TutorialItem
						.Tooltip( "Changelog".t(),
							"Check out what's new in the latest version. Read up on the latest features and bug-fixes we added to the App.".t() ), true );

				var serverInvite = new SidebarCommand( UIcons.UserHeadset )
					.Tooltip( "Invite Orvanta Support".t() );

				// The shell, logs and monitoring commands navigate to admin routes and are added
				// to the footer only for admins.
				var sidebarCommandShell = new SidebarCommand( UIcons.Terminal )
					.Tooltip( "Shell".t() )
					.OnClick( () => Router.Navigate( "#/admin/shell" ) );

				var logsSidebarCommand = new SidebarCommand( UIcons.AlignJustify )
					.Tooltip( "Logs".t() )
					.OnClick( () => Router.Navigate( "#/admin/logs" ) );

				var monitoringSidebarCommand = new SidebarCommand( UIcons.Frequency )
					.Tooltip( "Monitoring".t() )
					.OnClick( () => Router.Navigate( "#/admin/monitoring" ) );

				// Help is resolved in priority order. A non-blank UserGuideLink makes help open
				// that link. Otherwise desktop builds get a help menu, and all other builds open
				// the documentation site. When a link is set, _helpButton is not assigned here.
				if ( App.InterfaceSettings != null && !string.IsNullOrWhiteSpace(App.InterfaceSettings?.UserGuideLink) )
				{
					help.OnClick( () =>
					{
						ElectronBridge.OpenNewWindow( App.InterfaceSettings.UserGuideLink!, true );
						Tippy.HideAll();
					} );
				}
				else if ( isDesktop )
				{
					// Support
					chatWithUs.OnClick( () =>
					{
						// The plan lookup is not awaited, so the chat opens at once. The plan type
						// is added to the support chat when the continuation runs.
						API.Desktop.GetCurrentPlan().ContinueWith( p =>
						{
							if ( p.IsCompleted )
							{
								SupportChat.AddPlanType( p.Result.PlanType );
							}
						} );
						SupportChat.OpenChat();
						Tippy.HideAll();
					} );

					// Help

					var docs = new SidebarButton( "USER_GUIDE",
							UIcons.Book,
							"User guide".t() )
						.OnClick( () =>
						{
							ElectronBridge.OpenNewWindow( "https://docs.orvanta.example", true );
							Tippy.HideAll();
						} );

					var shortcutCheatsheet = new SidebarButton( "KEYBOARD_SHORTCUTS",
							UIcons.Keyboard,
							"Shortcuts".t() )
						.OnClick( () =>
						{
							ElectronBridge.OpenNewWindow(
								ElectronBridge.OS == OS.MacOS
									? "https://docs.orvanta.example/en/article/keyboard-navigation-1ut05f/#1-keyboard-shortcuts-for-macos"
									: "https://docs.orvanta.example/en/article/keyboard-navigation-1ut05f/#1-keyboard-shortcuts-for-windows",
								true
							);
							Tippy.HideAll();
						} );

					// Every time the menu callback runs, it resets the help command's style and
					// tooltip. It includes the chat entry only while SupportChat.IsActive is true.
					help.OnClickMenu( () =>
					{
						help.Default();
						help.Tooltip( "Help".t() );
						if ( SupportChat.IsActive )
						{
							return new ISidebarItem[]
							{
								docs,
								shortcutCheatsheet,
								_whatsNewButton!,
								makeSuggestion,
								emailUs,
								chatWithUs,
								checkForUpdates
							};
						}

						return new ISidebarItem[]
						{
							docs,
							shortcutCheatsheet,
							_whatsNewButton!,
							makeSuggestion,
							emailUs,
							checkForUpdates
						};
					} );
					
					// _helpButton is assigned only in this desktop branch.
					_helpButton = help;
				}
				else
				{
					help.OnClick( () =>
					{
						ElectronBridge.OpenNewWindow( "https://docs.orvanta.example", true );
						Tippy.HideAll();
					} );
				}

				emailUs.OnClick( () =>
				{
					// The sender is chosen from EmailTasks entries whose key appears in
					// EmailSenderTasks, sorted by value. The first key wins. With no match, a
					// mailto link opens in a new window.
					var sendEmailTasks = App.InterfaceSettings.EmailTasks
						.Where( kv => App.InterfaceSettings.EmailSenderTasks.Contains( kv.Key ) )
						.Where( kv => App.InterfaceSettings.EmailSenderTasks.Contains( kv.Key ) )
						.OrderBy( kv => kv.Value )
						.ToArray();

					if ( sendEmailTasks.Any() )
					{
						// A fixed UID128 is passed as the first argument, together with the chosen
						// sender. The compose commands above pass null in that position.
						var emailTask = new UID.UID128( "HMQRu6J8Ko8KDVZRGhjvN2" );
						var emailSender = sendEmailTasks.Select( kv => kv.Key ).First();
						API.Desktop.OpenNewEmailTo( emailTask, emailSender ).FireAndForget();
					}
					else
					{
						ElectronBridge.OpenNewWindow( "mailto:hello@orvanta.example?subject=Hi!", true );
					}

					Tippy.HideAll();
				} );

				// Support invite?
				if ( CurrentUser.IsAdmin && !App.IsDesktopApp )
				{
					// The invite command gets a click action only for admins on web builds, the
					// same condition under which it is added to the footer.
					serverInvite.OnClick( () =>
					{
						AskForSupportInvite();
						Tippy.HideAll();
					} );
				}

				// Build commands
				var commands = new List<SidebarCommand>();

				// ChatAI?
				if ( App.InterfaceSettings.HasChatAI )
				{
					// The AI command's icon is the selected template's image, falling back to a
					// bundled icon. Its tooltip uses the template's name, falling back to "AI
					// Assistant".
					var sidebarChatAICommand = new SidebarCommand( new ImageIcon( ChatAIView.SelectedAIAssistantTemplate?.Value?.Image ?? "./assets/img/icons/ai.svg")
							.Class( "chat-profile-on-sidebar" ) )
						.Class("sidebar-profile-command")
						.Tooltip( "Chat with {0}".tFormat( ChatAIView.SelectedAIAssistantTemplate?.Value?.Name ?? "AI Assistant" ) )
						.OnClick( () => Router.Navigate( "#/chat-ai" ) );

					commands.Add(sidebarChatAICommand);
					// _chatAIonSidebar holds this command, or null when chat AI is off, so other
					// code never sees a command that is not in the footer.
					_chatAIonSidebar = sidebarChatAICommand;
					
					FrontEnd.Components.Tutorial.RegisterTip( UserTips.Tip40_YourAIAssistant,
						sidebarChatAICommand,
						TutorialItem
							.Tooltip( "Your AI-Assistant Home".t(),
								"Access your AI Assistant, explore past chats, and maximize your interaction with AI-powered features.".t() ), true );
				}
				else
				{
					_chatAIonSidebar = null;
				}

				// The footer strip is filled in order: the AI command if present, then for admins
				// management, preferences, shell, logs and monitoring, and for everyone else only
				// preferences. For example, a non-admin desktop user with chat AI gets AI,
				// preferences, help.
				if ( CurrentUser.IsAdmin )
				{
					commands.Add( sidebarManagementItem );
					commands.Add( sidebarPreferencesItem );
					commands.Add( sidebarCommandShell );
					commands.Add( logsSidebarCommand );
					commands.Add( monitoringSidebarCommand );
				}
				else
				{
					commands.Add( sidebarPreferencesItem );
				}

				// This check uses IsDesktopApp, not isDesktop, matching the condition under which
				// serverInvite got its click action.
				if ( !App.IsDesktopApp && CurrentUser.IsAdmin )
				{
					commands.Add( serverInvite );
				}

				// Help is always the last command in the strip.
				commands.Add( help );

				var preferencesCommands = new SidebarCommands( "FOOTER_COMMANDS", commands.ToArray() );

				// The strip is published in CurrentPreferencesCommands before being added to the
				// footer.
				CurrentPreferencesCommands = preferencesCommands;

				Current.AddFooter( preferencesCommands );

				if ( !ElectronBridge.IsRunningOnElectron() )
				{
					Current.AddFooter( navigationCommands );
				}
				
				// The fourth hook runs after the footer is complete.
				_actionAfterSidebarFooterLoaded?.Invoke( Current, _sidebarRefreshSelectionItems );
				
				// Any ExtraAppCommands from App.Settings are appended after the built-in ones, and
				// the combined list is then handed to CommandManager in a single call.
				if ( App.Settings.ExtraAppCommands != null )
				{
					cmds.AddRange( App.Settings.ExtraAppCommands );
				}
				
				// Main commands
				CommandManager.SetAppCommands( cmds.ToArray() );
			}
		}
	}
}
