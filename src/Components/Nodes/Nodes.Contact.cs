/*
 * Renders "_Contact" nodes as a compact card, a preview and a full page, and offers static helpers
 * that build photo bubbles and name titles for other views. The page and the preview share
 * CreateView, which builds a pivot of emails, files, events, messages and tickets, adds one tab
 * per extra tab of the custom renderer definition, and shows a pane of related nodes beside it.
 * That definition is cached in a static field: GetCustomRenderer loads it lazily from
 * SchemaManager and passes it through Validate, and ResetDefinition clears it so the next call
 * reloads it. Organization links and several labels arrive asynchronously and are inserted into
 * components that have already been returned.
 */
using System;
using Tesserae;
using H5;
using H5.Core;
using static H5.Core.dom;
using static Tesserae.UI;
using static Tesserae.UIcons;
using static Tesserae.IContainerExtensions;
using static Tesserae.IComponentExtensions;
using static Tesserae.UnitSizeExtensions;
using UID;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.Generic;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Components.NodeRendering;
using Mosaik.Components.Nodes;
using Mosaik.Core;
using Mosaik.Schema;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Helpers;
using TNT;

namespace Mosaik.Components.Nodes
{
    public sealed class _ContactRenderer : INodeRenderer, INodeStyle
    {
        private const string ContentTabName = "Content";

        public string NodeType => "_Contact";
        public string DisplayName => T.t("Contact");
        public string LabelField => LabelFieldStatic;

        /// <summary>
        /// Pipe-separated list of fields handed to Labels.Get and GetNodeLabel whenever a contact's
        /// name is needed; CustomDisplayName, written by the edit modal, is listed first.
        /// </summary>
        public static string LabelFieldStatic => "Metadata.CustomDisplayName|FullName|DisplayName|Email";

        #region INodeStyle implementation
        public string Color => "#136598";
        public string Icon => "address-card";
        #endregion INodeStyle implementation

        public CardContent CompactView(Node node)
        {
            return UI.CardContent
            (
                UI.Header(this, node, CreateTitle(node, false).WS(), null, false),
                null
            );
        }

        /// <summary>
        /// Builds the same tabbed view as the full page under a header that includes the contact's
        /// organizations, sized to 80% of the viewport in both directions; state is not read.
        /// </summary>
        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            var customRenderer = GetCustomRenderer();

            var correction = CreateView(node, customRenderer);

            return UI.CardContent(UI.Header(this, node, CreateTitle(node, true).WS(), null), correction).PreviewHeight(80.vh()).PreviewWidth(80.vw());
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            // The "return-to" key only needs to be present, whatever its value, to send the back
            // link to the people list instead of the contacts hub.
            var returnTo = "#/contacts";
            if (state != null && state.ContainsKey("return-to"))
            {
                returnTo = "#/contacts/people";
            }

            var customRenderer = GetCustomRenderer();

            // The send and copy buttons exist only when Email is non-blank, so a contact without
            // an address gets neither.
            var titleCommands = String.IsNullOrWhiteSpace(node.GetString("Email")) ? Array.Empty<IComponent>() : new IComponent[]
            {
                UI.Class(UI.Button(""), "space-command").SetText(node.GetString("Email")).SetIcon(Icons.EnvelopeLight).OnClick((b, e) => SendEmail(b, node)),
                UI.Class(UI.Button(""), "space-command-icon-only").SetIcon(UIcons.Copy).Tooltip(T.t("Copy")).Large().OnClick((s, e) => ElectronBridge.CopyToClipboard(node.GetString("Email")))
            };

            // Each stored external link becomes an icon button through GetExternalLink, appended
            // after the email commands.
            if (node.UnsafeTryGetAs<string[]>("ExternalLinks", out var links))
                titleCommands = titleCommands.Concat(links.Select(l => GetExternalLink(l)).Where(c => c != null)).ToArray();

            // The edit button always comes after the email and link commands; once the modal
            // hides, whether saved or cancelled, the router is sent to this node's route again.
            titleCommands = titleCommands.Append(UI.Class(UI.Button(""), "space-command-icon-only").SetIcon(UIcons.Edit).Tooltip(T.t("Edit in Curiosity")).Large().OnClick(() => ShowContactEditModal(node, () =>
            {
                Router.Navigate(DefaultRoutes.Node(node.UID), true);
            }))).ToArray();

            // Header commands from the custom renderer definition go last, so the built-in
            // commands keep their places.
            titleCommands = titleCommands.Concat(FrontEnd.Components.Nodes.CustomRendererHelper.HeaderCommands(node, customRenderer)).ToArray();
            var container = UI.HubStack(T.t("People"), returnTo, "#/", new IComponent[] { CreateTitle(node, true).PL(10) }, titleCommands).S().Section(CreateView(node, customRenderer));
            return container;
        }

        /// <summary>
        /// Edits only Metadata.CustomDisplayName; the text box starts with the label the contact
        /// shows now, so saving without changes writes that label as the custom name.
        /// </summary>
        void ShowContactEditModal(Node node, Action onChange)
        {
            // Create the modal
            var name = SimpleModal.BigTextBox(T.t("Enter a name for this contact..."), Mosaik.Helpers.Labels.Get(node, LabelFieldStatic));
            var validator = UI.Validator();
            name.MaxLength = 255;
            var modal = SimpleModal.Modal(SimpleModal.Header(T.t("Edit Contact")));
            var btnCreate = UI.Button(T.t("Save")).Primary().OnClickSpinWhile(async () =>
            {
                await Mosaik.API.Nodes.UpdateAsync(node.UID, new
                {
                    Metadata = new Dictionary<string, string>
                    {
                        { "CustomDisplayName", name.Text }
                    }
                });
                // Clear the label cache
                API.Aggregated.ClearCachedLabel(node.UID);
                // Hiding fires the OnHide handler below, which calls onChange after a save as
                // well.
                modal.Hide();
            });

            name.OnKeyUp((tb, ke) =>
            {
                if (ke.key == "Enter" && validator.IsValid)
                {
                    // Clicking the rendered button sends Enter through the same spin-while save
                    // path as a mouse click.
                    btnCreate.Render().click();
                }
                else if (ke.key == "Escape")
                {
                    modal.Hide();
                }
            });

            validator.OnValidation(v =>
            {
                // The save button is enabled only while the validator reports Valid.
                btnCreate.IsEnabled = v == ValidationState.Valid;
            });

            // Runs validation once up front so the save button starts out in the right enabled
            // state before any key is pressed.
            validator.Revalidate();

            modal.Content(SimpleModal.ContentStack().Children
            (
                UI.HStack().WS().AlignItemsCenter().Children
                (
                    UI.TextBlock(T.t("Name")).SemiBold().Medium(),
                    name
                ),
                UI.HStack().WS().PT(48).JustifyContent(ItemJustify.Between).AlignItemsCenter().Children
                (
                    btnCreate,
                    UI.Button(T.t("Cancel")).OnClick(() => modal.Hide())
                )
            ));

            // Fires on every way of closing, including Save, Cancel and Escape, so onChange cannot
            // tell whether anything was saved.
            modal.OnHide(a => onChange?.Invoke());

            modal.Show();
        }

        /// <summary>
        /// Picks a path by the number of configured email-sending tasks: none opens a mailto
        /// window, exactly one opens a new email through that task, and two or more show a popup
        /// with one button per task.
        /// </summary>
        static void SendEmail(Button btn, Node node)
        {
            var emailSendTasks = App.InterfaceSettings.GetEmailTasksForSending();

            if (emailSendTasks.Length == 0)
            {
                ElectronBridge.OpenNewWindow("mailto:" + node.GetString("Email"));
                return;
            }
            else if (emailSendTasks.Length == 1)
            {
                btn.SpinWhile(
                    async () =>
                    {
                        await Mosaik.API.Desktop.OpenNewEmailTo(node.UID, emailSendTasks.First().Key);
                    }
                );
            }
            else
            {
                var v = UI.VStack();
                // Filled by Tippy.ShowFor below; the button lambdas call it only on click, which
                // comes after ShowFor has set it.
                Action hide = null;

                foreach ((UID128 taskUID, string taskName) in emailSendTasks)
                {
                    v.Add(UI.Button("").WS().SetText(T.t($"Send from {taskName}")).SetIcon(Icons.EnvelopeLight).OnClickSpinWhile(
                        async () =>
                        {
                            await Mosaik.API.Desktop.OpenNewEmailTo(node.UID, taskUID);
                            hide();
                        }
                    ));
                }

                Tippy.ShowFor(btn, v, out hide, TooltipAnimation.Fade, TooltipPlacement.Bottom);

                // Closes the popup when the send button leaves the DOM, so it does not outlive the
                // page it was opened from.
                DomObserver.WhenRemoved(btn.Render(), () => hide());

                return;
            }
        }

        IComponent CreateFooter(Node node)
        {
            return UI.HStack().AlignItemsCenter().Children
            (
                UI.NeighborsLinks(node.UID, "_Organization", "_HasOrganization")
            ).WS();
        }

        internal static IComponent CreateBubble(UID128 contactUID)
        {
            return CreateBubble(contactUID, 32.px(), 32.px());
        }

        /// <summary>
        /// The tooltip starts empty and is set once GetNodeLabel returns the contact's label.
        /// </summary>
        internal static IComponent CreateBubble(UID128 contactUID, UnitSize imageWidth, UnitSize imageHeight)
        {
            var holder = UI.Raw();
            holder.Content(UI.Image(_UserRenderer.GetUserPhotoUrl(contactUID)).W(imageWidth).H(imageHeight).Cover().Class("face"));

            API.Aggregated.GetNodeLabel(contactUID, LabelFieldStatic, r => holder.Tooltip(r));

            return holder;
        }

        internal static IComponent CreateTinyBubbleButton(UID128 contactUID, Action onClick = null)
        {
            return CreateBubbleButton(
                contactUID,
                24.px(), 24.px(),
                onClick
            );
        }

        internal static IComponent CreateBubbleButton(UID128 contactUID, UnitSize imageWidth, UnitSize imageHeight, Action onClick = null)
        {
            var holder = UI.Raw();
            var button = UI.Button("").Compact().NoBackground().NoHover().NoBorder();
            button.ReplaceContent(UI.Image(_UserRenderer.GetUserPhotoUrl(contactUID)).W(imageWidth).H(imageHeight).Cover().Class("face"));
            holder.Content(button);

            // A click handler is attached only when onClick is a real value; without one the
            // button is a plain photo.
            if (Script.IsValue(onClick))
            {
                button.OnClick(onClick);
            }

            API.Aggregated.GetNodeLabel(contactUID, LabelFieldStatic, r => holder.Tooltip(r));

            return holder;
        }

        /// <summary>The contact's photo and name, without a photo URL; secondaryLabel is shown under it, and the two are cut to
        /// the width they have. A name alone takes its own width (a button around it has no room to give), cut only where it meets less.</summary>
        internal static IComponent CreateTitle(UID128 contactUID, UnitSize imageSize, string label = null, string secondaryLabel = null)
            => CreateTitle(contactUID, imageSize, null, !string.IsNullOrEmpty(secondaryLabel), label, secondaryLabel);

        /// <summary>
        /// The default photo is placed first; when imageUrl is given it replaces that photo, and a
        /// load error puts the default photo back, so the holder always ends up with an image.
        /// </summary>
        internal static IComponent CreateTitle(UID128 contactUID, UnitSize imageSize, string imageUrl, bool overflowText, string label = null, string subtitle = null)
        {
            var holder = UI.Raw();
            holder.Content(UI.Image(_UserRenderer.GetUserPhotoUrl(contactUID)).W(imageSize).H(imageSize).Cover().Class("face"));
            var lbl = UI.TextBlock("").Ellipsis().PL(8).SemiBold();

            if (!string.IsNullOrEmpty(imageUrl))
            {
                var image = UI.Image(imageUrl).W(imageSize).H(imageSize).Cover().Class("face");
                var imageDom = image.Render();
                imageDom.onerror = (e) =>
                {
                    // If the image failed to load, set the default image.
                    holder.Content(UI.Image(_UserRenderer.GetUserPhotoUrl(contactUID)).W(imageSize).H(imageSize).Cover().Class("face"));
                };

                holder.Content(image).H(imageSize);
            }

            // A label that is empty or starts with the contact's UID is treated as missing, and
            // the real label is fetched and filled in when it arrives.
            if (string.IsNullOrEmpty(label) || label.StartsWith(contactUID))
            {
                API.Aggregated.GetNodeLabel(contactUID, LabelFieldStatic, r => lbl.Text = r);
            }
            else
            {
                lbl.Text = label;
            }

            // A tiny base width plus Grow(1) lets the row shrink below its content's width so the
            // Ellipsis on the labels can cut long text.
            var stack = UI.HStack().AlignItemsCenter().W(10).Grow(1);
            if (string.IsNullOrEmpty(subtitle))
            {
                if (overflowText)
                {
                    // With overflowText the name gets the same tiny-width-plus-grow rule so it is
                    // cut; without it the name keeps its own width.
                    lbl.W(10).Grow(1);
                }
                stack.Children
                (
                    holder,
                    lbl
                );

                // Only the subtitle-less layout gets the email tooltip on the photo, and only when
                // the contact has a non-empty email.
                API.Aggregated.GetNodeLabel(contactUID, "Email", r =>
                {
                    if (!string.IsNullOrEmpty(r))
                    {
                        holder.Tooltip(r);
                    }
                });
            }
            else
            {
                var subTitle = UI.TextBlock(subtitle).Ellipsis().PL(8).XSmall().Secondary();
                if (overflowText)
                {
                    stack.Children
                    (
                        holder,
                        UI.VStack().W(10).Grow(1).Children
                        (
                            lbl.WS(),
                            subTitle.WS()
                        )
                    );
                }
                else
                {
                    stack.Children
                    (
                        holder,
                        UI.VStack().Children
                        (
                            lbl,
                            subTitle
                        )
                    );
                }
            }

            return stack;
        }

        /// <summary>
        /// Upper-cased label next to a 32px photo; with includeOrganization the organization links
        /// are prepended later by GetCompany, without awaiting it.
        /// </summary>
        internal static IComponent CreateTitle(Node node, bool includeOrganization)
        {
            IComponent ret;
            var holder = UI.Raw();
            holder.Content(UI.Image(_UserRenderer.GetUserPhotoUrl(node.UID)).W(32.px()).H(32.px()).NoShrink().Cover().Class("face"));
            var lbl = UI.TextBlock(Mosaik.Helpers.Labels.Get(node, LabelFieldStatic).ToUpper()).TextLeft().XSmall().Secondary().NoWrap().SemiBold().PL(8);

            if (includeOrganization)
            {
                // get company 
                var stack = UI.HStack().AlignItemsCenter().Children(holder, lbl);
                GetCompany(node, stack).FireAndForget();

                ret = stack;
            }
            else
            {
                ret = UI.HStack().AlignItemsCenter().Children(holder, lbl);
            }

            return ret;
        }

        /// <summary>
        /// Email, events, messages and tickets tabs appear only when their condition holds; the
        /// files tab is always added.
        /// </summary>
        IComponent CreateView(Node node, Mosaik.Components.NodeRendering.NodeRendererDefinition customRenderer)
        {
            var p = UI.Pivot().S();

            if (!String.IsNullOrWhiteSpace(node.GetString("Email")))
            {
                p.Pivot("emails", UI.PivotTitle("Emails"), () => CreateEmails(node));
            }

            p.Pivot("files", UI.PivotTitle("Files"), () => CreateFiles(node));
            if (App.IsDesktopApp && App.InterfaceSettings.CalendarTasks.Any())
                p.Pivot("events", UI.PivotTitle("Events"), () => CreateEvents(node));

            if (App.InterfaceSettings.HasMessages)
                p.Pivot("messages", UI.PivotTitle("Messages"), () => CreateMessages(node));

            if (App.InterfaceSettings.HasTickets)
                p.Pivot("tickets", UI.PivotTitle("Tickets"), () => CreateTickets(node));

            // Skip the first tab and use the rest as custom renderers
            var tabsContent = customRenderer.ContentView as TabsContent;
            // Skip(1) drops the first tab whatever its title; with tabs [Content, Notes, Deals],
            // Notes and Deals become pivots after the built-in ones.
            foreach (var tabContent in tabsContent.Tabs.Skip(1))
            {
                p.Pivot(tabContent.Title, UI.PivotTitle(tabContent.Title), () => tabContent.Content.Render(node, RenderingLocationOption.Explorer), false);
            }

            var relatedStack = UI.VStack().HS()
                .Children
                (
                    UI.HorizontalSeparator(UI.TextBlock(T.t("Related"))).Left()
                );
            // Lists nodes reached from the contact over outgoing _IsRelated edges; with no results
            // the whole Related column is collapsed and nothing is shown.
            var relatedSearch = UI.SearchArea(true).NoFacets().NoSearchBox()
                .Renderer(r => r.WithSelection())
                .Renderer(r => r.WithPosition(SearchAreaPosition.Right).WithNoResultsMessage(_ =>
                {
                    relatedStack.Collapse();
                    return UI.Empty();
                }))
                .SearchFor(new SearchRequest("").WithTargetQuery(
                    Query.StartAt(node.UID).Out(null, "_IsRelated").TakeAll()
                ));
            relatedStack.Add(relatedSearch.H(100).Grow(1));

            // The related column stays between 500px and 30% of the width, beside the pivot.
            return UI.HStack().HS().Children
            (
                p,
                relatedStack
                    .MinWidth(500.px())
                    .MaxWidth(30.percent())
            );
        }

        IComponent CreateEvents(Node node)
        {
            return new ContactsEventsView(node.UID);
        }

        /// <summary>
        /// Unions files linked straight to the contact through the listed edges with attachments of
        /// emails the contact sent, received or appears in, and limits the content-type facet to
        /// document types plus the two calendar types.
        /// </summary>
        IComponent CreateFiles(Node node)
        {
            var results = UI.SearchArea(true)
                .SearchBox(sb => sb.SetSortMode(SortModeEnum.Descending))
                .Renderer(r => r.WithSelection())
                .OnSearch(sr => sr
                    .WithTargetQuery(
                        Query.StartAt(node.UID)
                            .Out(["_FileEntry"], ["_AppearsIn", "_Created", "_Modified", "_SentAttachment", "_OwnedByContact"])
                            .TakeAll()
                        .Union
                        (
                            Query.StartAt(node.UID)
                                .Out(["_FileEntry"], ["_AppearsIn", "_SentEmail", "_ReceivedEmail", "_ReceivedEmailCC", "_ReceivedEmailBCC"])
                                .Out(["_FileEntry"], ["_HasAttachment"])
                                .TakeAll()
                        )
                    )
                    .SetValueFacet("_FileEntry.ContentType", false, false, true, Mosaik.Helpers.FileExtensions.FileTypeToContentType(FilesType.Documents).Append("text/calendar").Append("application/ics").ToArray())
                    );

            return results.S();
        }

        /// <summary>
        /// Lists email-like file entries the contact sent, received (to, CC or BCC) or appears in,
        /// newest first, with the content-type facet set to document types.
        /// </summary>
        IComponent CreateEmails(Node node)
        {
            var results = UI.SearchArea(true)
                .SearchBox(sb => sb.SetSortMode(SortModeEnum.Descending))
                .Renderer(r => r.WithSelection())
                .OnSearch(sr => sr
                    .WithTargetQuery(
                        Query.StartAt(node.UID).Out(["_FileEntry"], ["_AppearsIn", "_SentEmail", "_ReceivedEmail", "_ReceivedEmailCC", "_ReceivedEmailBCC"])
                             .TakeAll()
                    ).SetValueFacet("_FileEntry.ContentType", false, true, true, Mosaik.Helpers.FileExtensions.FileTypeToContentType(FilesType.Documents)));

            return results.S();
        }

        /// <summary>
        /// Lists every Metadata property grouped by source, with one source header per group
        /// followed by each property's JSON value.
        /// </summary>
        IComponent CreateMetadata(Node node)
        {
            var v = UI.VStack();

            var metadata = node.UnsafeGetAs<dynamic>("Metadata");
            string[] propertyNames = H5.Core.Object.getOwnPropertyNames(metadata);

            var keys = propertyNames.Where(k => CurrentUser.IsAdmin || !k.Contains('\u001f'))
                .Select(k => (k, k.Split(new char[] { '§', '\u001f' }, 2)))
                .OrderBy(k => k.Item2.FirstOrDefault())
                .ToArray();
            string lastSource = null;

            foreach ((var key, var parts) in keys)
            {
                var source = parts.FirstOrDefault();
                var label = parts.Skip(1).FirstOrDefault();

                // Values are serialized as JSON indented by two spaces, so objects and arrays show
                // their structure.
                string value = H5.Core.es5.JSON.stringify((object)metadata[key], (k, v) => v, 2);

                // Keys are sorted by source, so comparing with the previous source adds one header
                // per source group.
                if (source != lastSource)
                {
                    var sourceDisplay = Sources.GetSourceDisplay(source, false, false);
                    v.Add(UI.HorizontalSeparator(UI.HStack().Children(sourceDisplay.IconOrImageCompoinent().CenterV().H(24).W(24), UI.TextBlock(sourceDisplay.DisplayName).PL(8))).Left());
                    lastSource = source;
                }

                v.Add(UI.Label(label).Inline().AutoSize().SetContent(UI.TextBlock(value).BreakSpaces()));
            }

            return v;
        }

        IComponent CreateTickets(Node node)
        {
            var results = UI.SearchArea(true)
                .Renderer(r => r.WithSelection())
                .OnSearch(sr => sr
                    .WithTargetQuery(
                        Query.StartAt(node.UID).Out(["_Ticket", "_TicketComment"])
                    ));

            return results.S();
        }

        IComponent CreateMessages(Node node)
        {
            var results = UI.SearchArea(true)
                .Renderer(r => r.WithoutRanking().WithSelection())
                .OnSearch(sr => sr
                    .WithTargetQuery(
                        Query.StartAt(node.UID).Out(["_Message"]).TakeAll()
                    )
                    .WithSortMode(SortModeEnum.Descending));

            return results.S();
        }

        /// <summary>A button opening the link in a new window; with hide it is made collapsed, to be shown later.</summary>
        public static IComponent GetExternalLink(string url, bool tooltip = false, bool hide = false)
        {
            // TryMatchUrl may rewrite url through ref; the rewritten url is the one opened, the
            // provider's known icon is preferred over the fallback icon, and an unmatched url
            // yields an empty text block.
            if (ExternalLinksHelper.TryMatchUrl(ref url, out var providerName, out var fallbackIcon, out var knownIcon))
            {
                var button = knownIcon.HasValue ?
                    UI.Class(UI.Button(""), "space-command-icon-only").SetIcon(knownIcon.Value).OnClick(() => ElectronBridge.OpenNewWindow(url)) :
                    UI.Class(UI.Button(""), "space-command-icon-only").SetIcon(fallbackIcon).OnClick(() => ElectronBridge.OpenNewWindow(url));
                if (tooltip)
                {
                    button.Tooltip(T.t($"Open on {providerName}"));
                }
                if (hide) button.Collapse();
                return button;
            }
            return UI.TextBlock("");
        }
        /// <summary>
        /// Each organization is prepended with a chevron, so for organizations A then B the row
        /// ends up B, &gt;, A, &gt;, photo, name.
        /// </summary>
        private static async Task GetCompany(Node node, Stack stack)
        {
            // get company
            var companyNodes = await Query.StartAt(node.UID).Out("_Organization", "_HasOrganization").GetAsync();
            if (companyNodes.Nodes.Any())
            {
                foreach (var cn in companyNodes.Nodes)
                {
                    var ln = UI.Button("").H(32).ReplaceContent(_OrganizationRenderer.CreateTitle(cn, 32))
                    .OnClick(() => Router.Navigate(DefaultRoutes.Node(cn.UID), false)).NoPadding().NoMinSize();

                    // The tooltip uses the organization's Name, else its Domain, else no tooltip.
                    if (cn.UnsafeTryGetAs<string>("Name", out string companyName))
                    {
                        ln.Tooltip(companyName);
                    }
                    else if (cn.UnsafeTryGetAs<string>("Domain", out string companyDomain))
                    {
                        ln.Tooltip(companyDomain);
                    }
                    stack.Prepend(UI.ChevronRight());
                    stack.Prepend(ln);
                }
            }
        }

        /// <summary>
        /// Default definition: a single "Content" tab with placeholder text, plus the contact
        /// fields suggested to users when editing the renderer.
        /// </summary>
        public static NodeRendererDefinition GetEmpty()
        {
            var emptyRender = NodeRendererDefinition.GetEmpty();
            emptyRender.ContentView = new TabsContent(
                new TabContent(ContentTabName, "address-card", new PlainTextContent("... the contact information will show here ...", false))
            );

            emptyRender.NodeRendererSettings.UserSuggestionsForFields = new[] {
                "Email", "FirstName", "FullName", "LastName", "CanonicalName", "DisplayName", "JobTitle", "Phones", "OtherEmails", "Metadata", "ExternalLinks"
            };

            return emptyRender;
        }

        /// <summary>
        /// Any definition whose ContentView is TabsContent comes back unchanged, whatever its first
        /// tab; a null definition or any other content view is replaced by GetEmpty.
        /// </summary>
        public static NodeRendererDefinition Validate(NodeRendererDefinition definition)
        {
            if (definition?.ContentView is TabsContent tc)
            {
                if (tc.Tabs.Length >= 1 && tc.Tabs[0] is TabContent tnc && tnc.Title == ContentTabName)
                {
                    return definition;
                }
                else
                {
                    // Ignore any other tabs
                    return definition;
                }
            }

            return GetEmpty();
        }

        /// <summary>
        /// Null means not loaded yet; after GetCustomRenderer runs it holds a definition, since
        /// Validate never returns null.
        /// </summary>
        static NodeRendererDefinition _contactNodeRenderer;

        public static NodeRendererDefinition GetCustomRenderer()
        {
            if (_contactNodeRenderer == null)
            {
                // A missing "_Contact" entry becomes null here, which Validate turns into the
                // empty default.
                _contactNodeRenderer = SchemaManager.CustomNodeRenderers.TryGetValue("_Contact", out var result) ? result : null;
                _contactNodeRenderer = Validate(_contactNodeRenderer);
            }

            return _contactNodeRenderer;
        }

        /// <summary>
        /// Only clears the cache; the next GetCustomRenderer call reads SchemaManager again.
        /// </summary>
        public static void ResetDefinition()
        {
            _contactNodeRenderer = null;
        }

        /// <summary>
        /// Returns false only for a TabContent at index 0 titled "Content", so that built-in tab
        /// stays locked while every other tab or object can be edited.
        /// </summary>
        public static bool ShouldAllowEdit(object o, int index)
        {
            if (o is TabContent tabContent)
            {
                return (index == 0 && tabContent.Title == ContentTabName) ? false : true;
            }

            return true;
        }
    }
}
