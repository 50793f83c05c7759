/*
 * Renders organization nodes as a compact card, a preview and a full page, and builds organization
 * titles that other views embed. A title first shows the domain and then switches to a name taken
 * from the Name field, a local-storage cache, a company metadata lookup, or the domain itself. The
 * full page puts a header with external-link commands above a row that holds tabs (overview,
 * emails, files, tickets when enabled, events, and custom tabs) and a related-nodes panel. The
 * custom renderer definition is loaded once into a static field, checked by Validate, and cleared
 * by ResetDefinition so the next view reloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime;
using System.Web;
using Tesserae;
using Tesserae.HTML;
using static Tesserae.UI;
using Mosaik.API;
using Mosaik.Schema;
using TNT;
using static TNT.T;
using System.Dynamic;
using Newtonsoft.Json;
using Curiosity.Metadata.Models;
using Mosaik.Components.NodeRendering;
using H5;
using Mosaik.Helpers;
using UID;

namespace Mosaik.Components.Nodes
{
	using static Mosaik.UI;

	/// <summary>
	/// Supplies both the renderer and the style for nodes of type "_Organization"; the static
	/// CreateTitle overloads can be used without an instance.
	/// </summary>
	internal sealed class _OrganizationRenderer : INodeRenderer, INodeStyle
	{
		private const string LabelFieldStatic = "Name|Domain";
		/// <summary>
		/// Title of the default first tab built by GetEmpty; ShouldAllowEdit uses it to lock that
		/// tab when it sits at index 0.
		/// </summary>
		private const string ContentTabName = "Content";
		
		public string NodeType => "_Organization";
		public string DisplayName => t("Organization");
		public string LabelField => LabelFieldStatic;
		public string Color => "#136598";
		public string Icon => "building";

		public CardContent CompactView(Node node) =>
			CardContent(Header(this, node, CreateTitle(node), null),
				null);

		/// <summary>
		/// Resolves a display name in this order: a non-empty Name field, then the cached value
		/// under "company-name-" plus the domain, then the metadata lookup, then the domain up to
		/// its first dot, title-cased. A Name found on the node is returned without touching the
		/// cache.
		/// </summary>
		public static async Task<string> GetCompanyNameAsync(Node node)
		{
			var domain = node.GetString("Domain");
			var name = node.GetString("Name");

			if (!string.IsNullOrEmpty(name))
				return name;

			var key = "company-name-" + domain;
			var cached = LocalStorage.Get(key);
			if (!string.IsNullOrEmpty(cached))
				return cached;

			var company = await Metadata.GetCompany(domain, App.IsDesktopApp);
			if (company != null && !string.IsNullOrEmpty(company.name))
			{
				name = company.name;
			}
			else
			{
				// Fallback when the lookup has no name: "acme.co.uk" gives "acme", which is then
				// title-cased.
				name = domain.Substring(0, domain.IndexOf('.')).ToTitleCase();
			}

			// The fallback name is cached as well, so later calls for the same domain return it
			// without another lookup.
			LocalStorage.Set(key, name);
			return name;
		}

		/// <summary>
		/// Builds a logo circle `width` pixels across next to a label; ViewAsync passes 32 and
		/// other callers get the default of 48.
		/// </summary>
		internal static Stack CreateTitle(Node node, int width = 48)
		{
			var domain = node.GetString("Domain");

			var title = TextBlock(domain.ToUpper()).TextLeft().Secondary().SemiBold().XSmall().NoWrap().PL(8);
			// The row is returned at once showing the upper-cased domain; the text is swapped for
			// the resolved name whenever the background task finishes.
			Task.Run(async () => title.Text = (await _OrganizationRenderer.GetCompanyNameAsync(node)).ToUpper()).FireAndForget();

			return HStack().WS().H(width.px()).AlignItemsCenter()
				.Children(
					Metadata.GetCompanyLogo(domain).Circle(width).NoShrink().W(width).H(width),
					title
				);
		}

		/// <summary>
		/// Here the node is known only by UID, so the logo and the label both arrive through async
		/// label lookups and fill in components that are already on screen. `overflowText` lets the
		/// label shrink and cut off with an ellipsis, and a non-empty `subtitle` stacks a smaller
		/// second line under the label.
		/// </summary>
		internal static IComponent CreateTitle(UID128 orgUID, UnitSize imageSize, bool overflowText, string label = null, string subtitle = null)
		{
			var holder = Raw();

			var lbl = TextBlock("").Ellipsis().SemiBold().PL(8);

			Aggregated.GetNodeLabel(orgUID, "Domain", domain =>
			{
				holder.Content(Metadata.GetCompanyLogo(domain).NoShrink().W(imageSize).H(imageSize)).H(imageSize);
			}, false, false);

			// A label that is empty or starts with the UID is treated as unresolved, and the real
			// label is fetched instead.
			if (string.IsNullOrEmpty(label) || label.StartsWith(orgUID))
				API.Aggregated.GetNodeLabel(orgUID, LabelFieldStatic, r => lbl.Text = r, true, false);
			else
				lbl.Text = label;

			// A small fixed width combined with Grow(1) makes the row fill the free space while
			// still letting it shrink, so the Ellipsis on the label can take effect.
			var stack = HStack().AlignItemsCenter().W(10).Grow(1);
            
            if (string.IsNullOrEmpty(subtitle))
            {
				if (overflowText)
					lbl.W(10).Grow(1);

				stack.Children(holder, lbl);
			}
            else
            {
				var subtitleLbl = TextBlock(subtitle).Ellipsis().Secondary().XSmall().PL(8);
				if (overflowText)
				{
					stack.Children(
						holder,
						VStack().W(10).Grow(1).Children(
							lbl.WS(),
							subtitleLbl.WS()));
				}
				else
				{
					stack.Children(holder, VStack().Children(lbl, subtitleLbl));
				}
			}
            
            return stack;
		}

		/// <summary>The organization's logo at the given size; with hideName the name is not shown beside it, only on hover.</summary>
		internal static IComponent CreateTitle(UID128 orgUID, UnitSize size, bool hideName)
		{
			// With the name visible this is just the label overload with overflowText set to true.
			if (!hideName)
				return CreateTitle(orgUID, size, true);

			var holder = Raw();
			Aggregated.GetNodeLabel(orgUID, "Domain", domain =>
			{
				holder.Content(Metadata.GetCompanyLogo(domain).NoShrink().W(size).H(size)).H(size);
			}, false, false);
			// The resolved name is written to the holder element's title attribute, which makes
			// the browser show it as the hover text.
			API.Aggregated.GetNodeLabel(orgUID, LabelFieldStatic, r => holder.Render().title = r, true, false);
			return HStack().AlignItemsCenter().W(10).Grow(1).Children(holder);
		}

		/// <summary>
		/// Uses the same header as CompactView and adds the tab view, sized to 80% of the viewport
		/// in each direction.
		/// </summary>
		public async Task<CardContent> PreviewAsync(Node node, Parameters state)
		{
			NodeRendererDefinition customRenderer = GetCustomRenderer();

			return CardContent(Header(this, node, CreateTitle(node), null),
				CreateView(node, customRenderer)).PreviewHeight(80.vh()).PreviewWidth(80.vw());
		}

		public async Task<IComponent> ViewAsync(Node node, Parameters state)
		{
			string returnTo = "#/contacts";
			// Only the presence of the "return-to" key matters; its value is ignored.
			if (state != null && state.ContainsKey("return-to"))
				returnTo = "#/contacts/organizations";

			NodeRendererDefinition customRenderer = GetCustomRenderer();

			// ExternalLinks is read as a string array, and links that GetExternalLink turns into
			// null are dropped; when the field is missing there are no link commands.
			var titleCommands = node.UnsafeTryGetAs<string[]>("ExternalLinks", out var links) ?
				links
				  .Select(l => _ContactRenderer.GetExternalLink(l, hide: false))
				  .Where(c => c != null)
				  .ToArray()
				: Array.Empty<IComponent>();

			// Header commands from the custom renderer are placed after the external-link buttons.
			titleCommands = titleCommands.Concat(FrontEnd.Components.Nodes.CustomRendererHelper.HeaderCommands(node, customRenderer)).ToArray();
			var container = HubStack(t("People"), returnTo, "#/", new IComponent[] { CreateTitle(node, 32).PL(10) }, titleCommands).S();

			return container.Section(CreateView(node, customRenderer));
		}

		IComponent CreateView(Node node, NodeRendererDefinition customRenderer)
		{
			// Each pivot receives a factory, so the content of a tab is only built when that tab
			// is created by the pivot.
			var pivots = Pivot()
				.S()
				.Pivot("info", PivotTitle("Overview"), () => CreateOverview(node))
				.Pivot("emails", PivotTitle("Emails"), () => CreateEmails(node))
				.Pivot("files", PivotTitle("Files"), () => CreateFiles(node));
			
            if (App.InterfaceSettings.HasTickets)
				pivots.Pivot("tickets", PivotTitle("Tickets"), () => CreateTickets(node));
			
            pivots.Pivot("events", PivotTitle("Events"), () => CreateEvents(node));
			
			// GetCustomRenderer returns a definition that has passed Validate, so ContentView here
			// is a TabsContent with at least one tab.
			var tabContents = customRenderer.ContentView as TabsContent;

			// The first custom tab is not shown; the tabs from the second onward are added after
			// the built-in ones, with their title serving as both id and caption.
			foreach (var tabContent in tabContents.Tabs.Skip(1))
			{
				pivots.Pivot(tabContent.Title, PivotTitle(tabContent.Title), () => tabContent.Content.Render(node, RenderingLocationOption.UIBrowse), false);
			}

			var relatedLabel = UI.Label(t("Related"));
			
            // Lists every node reached from this organization over "_IsRelated" edges; when the
            // search finds nothing, the side label collapses so the panel disappears.
            var related =
				SearchArea()
				.NoFacets()
                .NoSearchBox()
				.Renderer(r => r.WithPosition(SearchAreaPosition.Right)
                .WithNoResultsMessage(hit => {
            		relatedLabel.Collapse();
            		return (Empty());
            	}))
                .SearchFor(new Mosaik.Schema.SearchRequest("").WithTargetQuery(Query.StartAt(node.UID).Out(
					null, "_IsRelated").TakeAll().TakeAll()
                ));
			

			relatedLabel.SetContent(related.H(100).Grow(1));

			// The tabs take the remaining width and the Related panel takes 30% of it.
			IComponent container = HStack()
				.Children(
					pivots,
					relatedLabel.HS().W(30.percent()));

			return container.S();
		}

		private IComponent CreateFiles(Node node)
		{
			return SearchArea().SearchBox(sb => sb.SetSortMode(SortModeEnum.Descending)).OnSearch(sr =>
			{
				// Joins four queries: files that appear in the organization, the attachments of
				// those files, files linked to employees through the listed edges, and attachments
				// of the employees' emails. The hidden facet ORs the file content types together
				// with the two calendar types.
				sr.WithTargetQuery(
					Query.StartAt(node.UID)                                                                 // Node query
						// -- All files directly attached
						.Out(new[] { "_FileEntry" }, new[] { "_AppearsIn" }, null).TakeAll()                // Files that appear directly in the node
						.Union(Query.StartAt(node.UID).Out(new[] { "_FileEntry" }, new[] { "_AppearsIn" }, null).Out(new[] { "_FileEntry" }, new[] { "_HasAttachment" }, null).TakeAll()) // Attachments
						// -- All files belonging to employees
						.Union(Query.StartAt(node.UID).Out(new[] { "_Contact" }, new[] { "_OrganizationOf" }, null)                 // Employees
							.Out(new[] { "_FileEntry" }, new[] { "_AppearsIn", "_Created", "_Modified", "_SentAttachment", "_OwnedByContact" }, null).TakeAll())	// Files that belong to employees
						.Union(Query.StartAt(node.UID).Out(new[] { "_Contact" }, new[] { "_OrganizationOf" }, null)                 // Employees
							.Out(new[] { "_FileEntry" }, new[] { "_AppearsIn", "_SentEmail", "_ReceivedEmail", "_ReceivedEmailCC", "_ReceivedEmailBCC" }, null).Out(new[] { "_FileEntry" }, new[] { "_HasAttachment" }, null).TakeAll())	// Files that belong to employees
				)
				.SetValueFacet("_FileEntry.ContentType", show: false, or: true, collapsed: true, Helpers.FileExtensions.FileTypeToContentType(FilesType.Files).Append("text/calendar").Append("application/ics").ToArray());
			}).S();
		}

		private IComponent CreateEmails(Node node)
		{
			return SearchArea().SearchBox(sb => sb.SetSortMode(SortModeEnum.Descending)).OnSearch(sr =>
			{
				// Returns files that appear in the organization plus the employees' sent and
				// received emails; this facet is also hidden but is set with or: false and has no
				// calendar types.
				sr.WithTargetQuery(
					Query.StartAt(node.UID)                                                                 // Node query
						// -- All files directly attached
						.Out(new[] { "_FileEntry" }, new[] { "_AppearsIn" }, null).TakeAll()                // Files that appear directly in the node
						// -- All emails belonging to employees
						.Union(Query.StartAt(node.UID).Out(new[] { "_Contact" }, new[] { "_OrganizationOf" }, null)                 // Employees
							.Out(new[] { "_FileEntry" }, new[] { "_AppearsIn", "_SentEmail", "_ReceivedEmail", "_ReceivedEmailCC", "_ReceivedEmailBCC" }, null).TakeAll())	// Files that belong to employees
				)
					.SetValueFacet("_FileEntry.ContentType", show: false, or: false, collapsed: true, FileExtensions.FileTypeToContentType(FilesType.Files));
			}).S();
		}

		private IComponent CreateTickets(Node node)
		{
			return SearchArea().SearchBox(sb => sb.SetSortMode(SortModeEnum.Descending)).OnSearch(sr =>
			{
				// Follows the organization to its employees and takes their tickets and ticket
				// comments over any edge type.
				sr.WithTargetQuery(
					Query.StartAt(node.UID)                                                                 // Node query
						// -- All tickets
						.Out(new[] { "_Contact" }, new[] { "_OrganizationOf" }, null)                 // Employees
						.Out(new[] { "_Ticket", "_TicketComment" }, null, null)                 // Find tickets and ticket comments
						.TakeAll()
				);
			}).S();
		}

		private IComponent CreateEvents(Node node)
		{
			return new ContactsEventsView(node.UID);
		}

		private IComponent CreateMetadata(Node node)
		{
			var stack = VStack();

			var dict = node.UnsafeGetAs<object>("Metadata");
			var keys = H5.Core.Object.getOwnPropertyNames(dict);

			var grouped = keys.Select(k => (k, split: k.Split(new char[] { '§' }, 2, default)))
							  .OrderBy(k => k.split.FirstOrDefault())
							  .ToArray();

			string currentSrc = null;
			foreach (var tuple in grouped)
			{
				var src = tuple.split.FirstOrDefault();
				var key = tuple.split.Skip(1).FirstOrDefault();
				var json = H5.Core.es5.JSON.stringify(dict.As<IDictionary<string, object>>()[tuple.k], (k, v) => v, 2);

				if (src != currentSrc)
				{
					var dd = Sources.GetSourceDisplay(src);

					stack.Add(HorizontalSeparator(HStack().Children(
										dd.IconOrImageCompoinent(onBackground: false, colorNonIcons: true).W(24).H(24).AlignCenter(),
										TextBlock(dd.DisplayName).PL(8)
									)).Left());
					currentSrc = src;
				}
				stack.Add(UI.Label(key).Inline().AutoWidth().SetContent(TextBlock(json).BreakSpaces().S()));
			}

			return stack;
		}

		private IComponent CreateNetwork(Node node)
		{
			return Defer(async () =>
			{
				var rs = await Query.StartAt(node.UID).Out("_Contact", "_OrganizationOf").Take(1000).GetUIDsAsync();
				var component = GraphExplorerView.ComponentFor(false, null, null, -1, rs.UIDs.Concat(new[] { node.UID }).ToArray()).S();
				return component;
			}).S();
		}

		private IComponent CreateOverview(Node node)
		{
			// If the company lookup returns null, only a placeholder text is shown. Otherwise the
			// people list is always shown, and the details panel is added to its right only when
			// IsEmpty is false.
			return Defer(async () =>
			{
				var company = await Metadata.GetCompany(node.GetString("Domain"), App.IsDesktopApp);
				if (company != null)
				{
					var isEmpty = IsEmpty(company);
					var stack = VStack().S().Children(
						If(!isEmpty, HorizontalSeparator(t("People"))),
						Neighbors(() => Query.StartAt(node.UID).Out("_Contact", "_OrganizationOf").TakeAll().GetUIDsAsync(),
									new[] { "_Contact" },
									true,
									FacetDisplayOptions.Collapsible,
									null,
									r => r.WrapResults().WithoutRanking().WithResultsPerPage(50).WithCustomizedRenderer((hit, card) => PeopleView.CustomizeCard(hit, card, r), true),
									sb => sb.NoSuggestions().SearchAsYouType(),
									SortModeEnum.Descending).H(10).Grow(1));

					if (isEmpty)
						return stack;
					else
						return SplitView().WS().SplitInMiddle().Right(
							VStack().S().Children(
								HorizontalSeparator("Details"),
								UI.Label(t("Name")).Inline().AutoWidth().SetContent(TextBlock(company.name)),
								UI.Label(t("Founded")).Inline().AutoWidth().SetContent(TextBlock(company.founded)),
								UI.Label(t("Size")).Inline().AutoWidth().SetContent(TextBlock(company.size_range)),
								UI.Label(t("Industry")).Inline().AutoWidth().SetContent(TextBlock(company.industry)),
								HorizontalSeparator(t("External Links")),
								HStack().WS().Wrap().Children(          // Not using a UILabel here to be able to overflow the field in case the content is wide
									GetLink(company.domain, "Website", "fal fa-external-link-alt"),
									GetLink(company.linkedin_url, "LinkedIn", "fab fa-linkedin"),
									GetLink(company.crunchbase_url, "Crunchbase", "fal fa-external-link-alt"),
									GetLink(company.facebook_url, "Facebook", "fab fa-facebook"),
									GetLink(company.twitter_url, "Twitter", "fab fa-twitter")
								),
								HorizontalSeparator(t("Headquarters")),
								GetLocation(company))
								, "").Left(stack, "");
				}
				else
					return TextBlock("Nothing to see here...");
			}).S();
		}

		/// <summary>
		/// True when the company has no name, or when all four social URLs and the location name
		/// are empty; for example, name "Acme" with only linkedin_url set gives false.
		/// </summary>
		private bool IsEmpty(Company company)
		{
			return string.IsNullOrEmpty(company.name) ||
				   (string.IsNullOrEmpty(company.facebook_url) && string.IsNullOrEmpty(company.linkedin_url) && string.IsNullOrEmpty(company.crunchbase_url) && string.IsNullOrEmpty(company.twitter_url) && (company.location == null || string.IsNullOrEmpty(company.location.name)));
		}

		/// <summary>
		/// Null means the definition still has to be loaded. Validate never returns null, so the
		/// lookup runs only once until ResetDefinition clears this field.
		/// </summary>
		static NodeRendererDefinition _contactNodeRenderer = null;

		public static NodeRendererDefinition GetCustomRenderer()
		{
			if (_contactNodeRenderer == null)
			{
				_contactNodeRenderer = SchemaManager.CustomNodeRenderers.TryGetValue("_Organization", out var customRenderer) ? customRenderer : null;
				_contactNodeRenderer = Validate(_contactNodeRenderer);
			}
			return _contactNodeRenderer;
		}

		/// <summary>
		/// The definition is kept only when its ContentView is a TabsContent whose first tab is not
		/// null; a null definition, any other content type, or no tabs at all yields the default
		/// from GetEmpty.
		/// </summary>
		public static NodeRendererDefinition Validate(NodeRendererDefinition definition)
		{
			var tabContent = (definition?.ContentView as TabsContent);
			if (tabContent != null && (tabContent.Tabs.Length >= 1 && tabContent.Tabs[0] is { } tabContent0))
			{
				if (tabContent0.Title == ContentTabName)
				{
					return definition;
				}
				return definition;
			}
			return GetEmpty();
		}

		public static NodeRendererDefinition GetEmpty()
		{
			// The default definition has one locked "Content" tab holding placeholder text, and it
			// suggests the Domain, Name and Metadata fields to users.
			var defaultDefinition = NodeRendererDefinition.GetEmpty();

			defaultDefinition.ContentView = new TabsContent(new[]
				{
					new TabContent(ContentTabName, "address-card", new PlainTextContent("... the organization information will show here ..."))
				}
			);
			defaultDefinition.NodeRendererSettings.UserSuggestionsForFields = new[] { "Domain", "Name", "Metadata" };

			return defaultDefinition;
		}

		public static void ResetDefinition()
		{
			_contactNodeRenderer = null;
		}

		/// <summary>
		/// Returns false only for a TabContent at index 0 titled "Content"; every other object or
		/// position can be edited.
		/// </summary>
		public static bool ShouldAllowEdit(object o, int index)
		{
			var tabContent = o as TabContent;
			if (tabContent != null)
			{
				return index != 0 || tabContent.Title != ContentTabName;
			}
			return true;
		}


		private static IComponent GetLink(string url, string text, string icon)
		{
			if (string.IsNullOrWhiteSpace(url))
				return TextBlock("");
			
			if (!url.Contains("://"))
				url = "https://" + url;

			return Button(text).SetIcon(icon, "", false).OnClick(() => FrontEnd.Desktop.ElectronBridge.OpenNewWindow(url, true));
		}

		/// <summary>
		/// Builds the address for the map from geo first, otherwise from the street address
		/// followed by locality and country. A non-empty location name then replaces this with the
		/// company name plus the location name, and an address that ends up blank shows a message
		/// instead of a map.
		/// </summary>
		private static IComponent GetLocation(Company company)
		{
			string address = null;
			if (company.location != null)
			{
				if (!string.IsNullOrWhiteSpace(company.location.geo))
				{
					address = company.location.geo;
				}
				else if (!string.IsNullOrWhiteSpace(company.location.street_address))
				{
					address = company.location.street_address;
					if (!string.IsNullOrWhiteSpace(company.location.locality))
					{
						address += ", " + company.location.locality + ", " + company.location.country;
					}
				}
				if (!string.IsNullOrWhiteSpace(company.location.name))
				{
					address = company.name + ", " + company.location.name;
				}
				else if (!string.IsNullOrWhiteSpace(company.location.locality))
				{
					address += ", " + company.location.locality + ", " + company.location.country;
				}
			}
			if (string.IsNullOrWhiteSpace(address))
			{
				return HStack().WS().Children(TextBlock(t("No location information to display")));
			}
			return EmbeddedMap(address, 12).WS().H(10).Grow(1);
		}
	}
}
