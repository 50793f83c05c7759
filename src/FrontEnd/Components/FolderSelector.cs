/*
 * Builds folder pickers as a split view: a lazily loaded folder tree on the left and, once a
 * folder is picked, a search area limited to that folder on the right. Each public entry point
 * fetches the tree from RootFolder and keeps either the non-channel or the channel top-level
 * folders. It then writes the result and the server's current path into two observables that the
 * shared internal builder renders. FolderDetails wraps each schema folder, turns it into nav
 * links, and fetches subfolders when a node is expanded or preloaded. Callers get the component
 * plus an observable that is set whenever a folder link is selected.
 */
using Mosaik.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.FrontEnd.Components
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
	public static class FolderSelector
	{
		/// <summary>
		/// Start point of every tree request. ToNavLink also compares paths against it to refuse
		/// rendering the root itself and to pick the depth-based link styles.
		/// </summary>
		public static readonly UID.UID128 RootFolder = new UID.UID128("RootFoLder111111111111");
		public static readonly UID.UID128 ComputerFolder = new UID.UID128("4jf9cbfctmgAi9cxrVk2Te");
		/// <summary>
		/// Returns without waiting for the network: Load is started but not awaited, so the tree
		/// pane shows "loading..." until Load fills the observables.
		/// </summary>
		public async static Task<(Tesserae.IComponent, Tesserae.IObservable<Folder>)> FolderOnlySelectorComponent()
		{
			var folderStructureSettable = new Tesserae.SettableObservable<FolderDetails>();
			var selectedFolderChainUIDsTreeView = new Tesserae.SettableObservable<Tesserae.ReadOnlyArray<UID.UID128>>();
			async Task Load()
			{
				var response = await API.Folder.GetFolderTree(RootFolder);
				var rootFolder = response.Folder;
				// Only the top level is filtered; deeper levels stay as the server returned them.
				// HasSubfolders is recomputed so that a root whose children were all filtered out
				// reports none.
				rootFolder.Subfolders = rootFolder.Subfolders.Where(f => !IsChannelSource(f.DisplayName)).ToArray();
				rootFolder.HasSubfolders = rootFolder.Subfolders.Any();
				folderStructureSettable.Value = FolderDetails.FromFolder(rootFolder);
				// The returned path becomes the chain of UIDs whose links start selected or
				// expanded.
				selectedFolderChainUIDsTreeView.Value = response.Path;
				return;
			}
			Load().FireAndForget();
			return await FolderSelectorComponentInternal(folderStructureSettable, selectedFolderChainUIDsTreeView, "Select a Folder");
		}
		/// <summary>
		/// Same flow as FolderOnlySelectorComponent, but it keeps only the top-level folders that
		/// IsChannelSource accepts and shows a different prompt when nothing is selected.
		/// </summary>
		public async static Task<(Tesserae.IComponent, Tesserae.IObservable<Folder>)> ChannelSelectorComponent()
		{
			var folderStructureSettable = new Tesserae.SettableObservable<FolderDetails>();
			var selectedFolderChainUIDsTreeView = new Tesserae.SettableObservable<Tesserae.ReadOnlyArray<UID.UID128>>();
			async Task Load()
			{
				var response = await API.Folder.GetFolderTree(RootFolder);
				var rootFolder = response.Folder;
				rootFolder.Subfolders = rootFolder.Subfolders.Where(f => IsChannelSource(f.DisplayName)).ToArray();
				rootFolder.HasSubfolders = rootFolder.Subfolders.Any();
				folderStructureSettable.Value = FolderDetails.FromFolder(rootFolder);
				selectedFolderChainUIDsTreeView.Value = response.Path;
				return;
			}
			Load().FireAndForget();
			return await FolderSelectorComponentInternal(folderStructureSettable, selectedFolderChainUIDsTreeView, "Select a Channel");
		}
		/// <summary>
		/// Case-sensitive substring test on the display name against two fixed source names, so a
		/// name containing either one anywhere counts as a channel source.
		/// </summary>
		static bool IsChannelSource(string source)
		{
			if (source.Contains("Slack") || source.Contains("Teams"))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The left pane re-renders when either observable changes, debounced by 50 ms. The right
		/// pane re-renders per selected folder. searchSubfolders is created once here and starts
		/// true, so the recursive toggle keeps its state when the user switches folders.
		/// </summary>
		private async static Task<(Tesserae.IComponent, Tesserae.IObservable<Folder>)> FolderSelectorComponentInternal(
								Tesserae.SettableObservable<FolderDetails> folderStructureSettable,
								Tesserae.SettableObservable<Tesserae.ReadOnlyArray<UID.UID128>> selectedFolderChainUIDsTreeView,
								string nonSelectedMessage
		)
		{
			var selectedFolder = new Tesserae.SettableObservable<Folder>();
			var searchSubfolders = new Tesserae.SettableObservable<bool>(true);
			Tesserae.SplitView treeView = Tesserae.UI.SplitView().LeftIsSmaller(250.px())
			.Left(Tesserae.UI.Defer(folderStructureSettable, selectedFolderChainUIDsTreeView, async (loadedFolderStructure, selectedFolderChainUIDs) =>
			{
				if (loadedFolderStructure == null)
				{
					return (Tesserae.IComponent)Tesserae.UI.TextBlock("loading...");
				}
				// Fetches the root's children if they are missing before any links are built.
				await loadedFolderStructure.PreloadAsync();
				// Selecting a link writes into selectedFolder, which both drives the right pane
				// and is the observable handed back to callers.
				Tesserae.Nav nav = Tesserae.UI.Nav().NoLinkStyle().SelectMarkerOnRight().Links(loadedFolderStructure.ToRootNavLinks(selectedFolderChainUIDs, selectedFolderUIDs => selectedFolder.Value = selectedFolderUIDs));
				return ScrollBar.InvisibleScroll(Tesserae.UI.Stack().Children(nav));
			}).Debounce(50), "")
			.Right(Tesserae.UI.Defer(selectedFolder, (Folder currentSelectedFolder) => ((Tesserae.IComponent)(currentSelectedFolder == null ? UI.CenteredCardWithBackground(Tesserae.UI.TextBlock(nonSelectedMessage).NoWrap()) : RenderSearchArea(currentSelectedFolder.UID, searchSubfolders))).AsTask()).Debounce(50), "");
			return (treeView, selectedFolder);
		}
		/// <summary>
		/// Rebuilds the whole search area whenever the recursive flag flips. For example, a flag of
		/// false gives the endpoint segments folders/{uid}/is-recursive/false/content/true.
		/// </summary>
		private static Tesserae.IComponent RenderSearchArea(UID.UID128 selectedFolderUID, Tesserae.SettableObservable<bool> recursive)
		{
			async Task<Tesserae.IComponent> Search(bool currentlyRecursive)
			{
				string[] endpoint = new string[] { "folders", $"{selectedFolderUID}", "is-recursive", currentlyRecursive ? "true" : "false", "content", "true" };
				var search = UI.SearchArea(autoHideTooltipsOnFocusOut: true)
					 .SearchBox(sb => sb.Placeholder("Search in this folder"))
					 .AppendToHeader(Mosaik.Components.Nodes._FolderRenderer.SubfolderToggleButton(recursive))
					 .Renderer(r => r.WithNoResultsMessage(sr => GetNoResultsMessageFolderSelector(sr, selectedFolderUID)).WithEndpoint(endpoint))
					 .WithFacets();
				return search;
			}
			return Tesserae.UI.Stack().MT(-2).Children(
			Tesserae.UI.Defer(recursive, (bool currentlyRecursive) => Search(currentlyRecursive)).Debounce(50).H(100.px()).Grow(1)
			);
		}
		/// <summary>
		/// Chooses one of three empty states: no folder yet, a blank query (treated as an empty
		/// folder), or a query with no hits. The last one offers a global search that reuses the
		/// same request's URI query.
		/// </summary>
		private static Tesserae.IComponent GetNoResultsMessageFolderSelector(SearchRequest sr, Optional<UID.UID128> selectedFolderUID)
		{
			var image = Tesserae.UI.Image("./assets/img/icons/no-results.svg").MaxWidth(150.px()).Width(50.percent());
			var readyToSearch = selectedFolderUID.HasValue;
			if (!readyToSearch)
			{
				image = Tesserae.UI.Image("./assets/img/icons/folder.svg").MaxWidth(250.px()).Width(50.percent());
				return Tesserae.UI.VStack().WS().PT(16).PB(16).AlignItemsCenter()
						.Children(
							image,
							Tesserae.UI.TextBlock(TNT.T.t("Select a folder first")).Medium().SemiBold().PT(8)
						);
			}
			// A blank query that still returns nothing means the folder shows no content at all.
			if (string.IsNullOrWhiteSpace(sr.Query.Value))
			{
				return Tesserae.UI.VStack().WS().PT(16).PB(16).AlignItemsCenter()
						.Children(
							image,
							Tesserae.UI.TextBlock(TNT.T.t("This folder is empty!")).Medium().SemiBold().PT(8),
							Tesserae.UI.If(!App.IsDesktopApp, Tesserae.UI.TextBlock(TNT.T.t("... or you do not have permission to access it.")).Tiny().Secondary().PT(16))
						);
			}
			// The permission hints in these messages appear only outside the desktop app.
			return Tesserae.UI.VStack().WS().PT(16).PB(16).AlignItemsCenter()
						.Children(
							image,
							Tesserae.UI.TextBlock(TNT.T.t("Oops!... No more results to show...")).Medium().SemiBold().PT(8),
							Tesserae.UI.If(!App.IsDesktopApp, Tesserae.UI.TextBlock(TNT.T.t("You might not have permission to access some of the results. Please try another search, or remove any filters...")).Tiny().Secondary().PT(16)),
							Tesserae.UI.Button("🧐  Search everywhere").Primary().PT(24).OnClick(() => Tesserae.Router.Navigate("#/search" + sr.ToURIQuery()))
						);
		}
		/// <summary>
		/// Immutable except for SubFoldersIfLoaded, which is filled lazily by PreloadAsync or on
		/// expand.
		/// </summary>
		private sealed class FolderDetails
		{
			public static FolderDetails FromFolder(Mosaik.Schema.Folder folder)
			{
				var uid = folder.UID;
				// Makes sure the path ends with the folder's own UID. For example, ToRoot [R, A]
				// for folder B becomes [R, A, B], while [R, A, B] is kept as is.
				var uidParentPath = folder.ToRoot.Last().Equals(folder.UID) ? folder.ToRoot : folder.ToRoot.Append(folder.UID).ToArray();
				var displayName = folder.DisplayName;
				var hasSubFolders = folder.HasSubfolders;
				// A null Subfolders stays null, meaning "not loaded yet". Loaded children are
				// converted recursively.
				var subFoldersIfLoaded = folder.Subfolders?.Select(FromFolder)?.ToArray();
				var folderType = folder.FolderType;
				return new FolderDetails(uid, uidParentPath, displayName, hasSubFolders, subFoldersIfLoaded, folderType);
			}
			private FolderDetails(UID.UID128 uid, Tesserae.ReadOnlyArray<UID.UID128> uidParentPath, string displayName, bool hasSubFolders, Tesserae.ReadOnlyArray<FolderDetails> subFoldersIfLoaded, FolderType? folderType)
			{
				this.UID = uid;
				this.UIDParentPath = uidParentPath;
				this.DisplayName = displayName;
				this.HasSubFolders = hasSubFolders;
				this.SubFoldersIfLoaded = subFoldersIfLoaded;
				FolderType = folderType;
			}
			public UID.UID128 UID { get; }
			public Tesserae.ReadOnlyArray<UID.UID128> UIDParentPath { get; }
			public string DisplayName { get; }
			public bool HasSubFolders { get; }
			public Tesserae.ReadOnlyArray<FolderDetails> SubFoldersIfLoaded { get; private set; }
			public FolderType? FolderType { get; }
			/// <summary>
			/// Renders only the children, because the root itself is never a link. Sorting is
			/// ordinal, so "B" comes before "a".
			/// </summary>
			public Tesserae.Nav.NavLink[] ToRootNavLinks(Tesserae.ReadOnlyArray<UID.UID128> selectedFolderChainUIDs, Action<Folder> onSelected)
			{
				var subFolders = SubFoldersIfLoaded.ToArray();
				// JsSort sorts the copy in place, so the order inside SubFoldersIfLoaded stays
				// untouched.
				subFolders.JsSort((o, o1) => string.Compare(((FolderDetails)o).DisplayName, ((FolderDetails)o1).DisplayName, StringComparison.Ordinal));
				return subFolders.Select(sf => sf.ToNavLink(selectedFolderChainUIDs, onSelected)).ToArray();
			}
			public Tesserae.Nav.NavLink ToNavLink(Tesserae.ReadOnlyArray<UID.UID128> selectedFolderChainUIDs, Action<Folder> onSelected)
			{
				if (this.UID.Equals(RootFolder))
				{
					throw new Exception("Root folder is rendered separately");
				}
				// Depth comes from UIDParentPath under RootFolder: length 2 is a direct child of
				// the root, which gets the source styling, and length 3 is that child's child.
				// Every other path gets the plain link.
				var link = UIDParentPath.Length == 2 && UIDParentPath.First().Equals(FolderSelector.RootFolder) ? SpecialCaseNavLinkForSource(DisplayName) : UIDParentPath.Length == 3 && UIDParentPath.First().Equals(FolderSelector.RootFolder) ? SpecialCaseNavLinkForFirstSourceChild(DisplayName) : Tesserae.UI.NavLink(DisplayName).XSmall().SemiBold().Class("folder-nav");
				// Three cases: loaded children are rendered now; known but unloaded children are
				// fetched on expand and cached in SubFoldersIfLoaded; otherwise the link is a
				// leaf.
				if (SubFoldersIfLoaded != null)
				{
					var subFolders = SubFoldersIfLoaded.ToArray();
					subFolders.JsSort((o, o1) => string.Compare(((FolderDetails)o).DisplayName, ((FolderDetails)o1).DisplayName, StringComparison.Ordinal));
					link.Links(subFolders.Select(sf => sf.ToNavLink(selectedFolderChainUIDs, onSelected)).ToArray()).CanSelectAndExpand();
				}
				else if (this.HasSubFolders)
				{
					link.LinksAsync(async () =>
					{
						SubFoldersIfLoaded = (await API.Folder.GetSubFolders(this.UID)).Select(FromFolder).ToArray();
						var subFolders = SubFoldersIfLoaded.ToArray();
						subFolders.JsSort((o, o1) => string.Compare(((FolderDetails)o).DisplayName, ((FolderDetails)o1).DisplayName, StringComparison.Ordinal));
						return subFolders.Select(sf => sf.ToNavLink(selectedFolderChainUIDs, onSelected)).ToArray();
					}).CanSelectAndExpand();
				}
				// Every folder on the selected chain is marked, so the ancestors expand down to
				// the selected folder.
				link.SelectedOrExpandedIf(selectedFolderChainUIDs.Contains(this.UID));
				link.OnSelected((_) => onSelected(new Mosaik.Schema.Folder() { DisplayName = DisplayName, UID = UID, FolderType = FolderType, HasSubfolders = HasSubFolders })); //We shouldnt pass by reference the folders
				return link;
			}
			private Tesserae.Nav.NavLink SpecialCaseNavLinkForSource(string displayName)
			{
				// Falls back to a plain text link when the source has no image. Otherwise it shows
				// a 16×16 icon next to the name.
				var sourceData = Sources.GetSourceDisplay(displayName, true, false);
				if (string.IsNullOrEmpty(sourceData.Image))
				{
					return Tesserae.UI.NavLink(displayName).XSmall().SemiBold().Class("folder-nav");
				}
				return Tesserae.UI.NavLink(Tesserae.UI.Button("").ReplaceContent(Tesserae.UI.HStack().WS().AlignItemsCenter().Children(sourceData.IconOrImageCompoinent().W(16).H(16), Tesserae.UI.TextBlock(displayName).Secondary().XSmall().SemiBold().PL(8))).Background("transparent").NoBorder().NoBackground()).Class("folder-nav");
			}
			/// <summary>
			/// Currently yields the same link as the default branch in ToNavLink.
			/// </summary>
			private Tesserae.Nav.NavLink SpecialCaseNavLinkForFirstSourceChild(string displayName)
			{
				return Tesserae.UI.NavLink(displayName).XSmall().SemiBold().Class("folder-nav");
			}
			internal async Task PreloadAsync()
			{
				// Refetches when the children are unknown, or when an empty list contradicts
				// HasSubFolders.
				if (SubFoldersIfLoaded == null || (HasSubFolders && !SubFoldersIfLoaded.Any()))
				{
					var response = await API.Folder.GetSubFolders(this.UID);
					SubFoldersIfLoaded = response.Select(FromFolder).ToArray();
				}
			}
		}
	}
}
