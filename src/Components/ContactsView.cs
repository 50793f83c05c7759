/*
 * Builds a contacts hub with an Organizations section and a People section of clickable cards,
 * filled only after the container is mounted. LoadDataAsync fetches the most popular organizations
 * and contacts and rebuilds both sections. It turns each item into a card with a context menu and
 * drag support, and measures the first card of each kind. A local DoResize routine then collapses
 * the cards that would not fit, and runs again on each ResizeObserver callback. The static Render
 * methods build single cards that can also be used alone; each one opens NodePreview.For on click
 * when no handler is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Curiosity.Metadata.Models;
using H5;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.Components.Nodes;
using Mosaik.Helpers;
using Mosaik.Schema;
using TNT;
using Tesserae;
using UID;
using Boolean = System.Boolean;
using Console = System.Console;
using Event = H5.Core.dom.Event;

namespace Mosaik.Components
{
    public class ContactsView : IComponent
    {
        /// <summary>
        /// Organization cards wrap across rows; DoResize keeps only as many visible as fit in two
        /// rows.
        /// </summary>
        private Stack _orgItems = UI.HStack()
            .WS<Stack>()
            .Wrap();

        /// <summary>
        /// People cards wrap inside the holder and are capped at its full height, so DoResize
        /// limits them to the rows that fit in the holder.
        /// </summary>
        private Stack _peopleItems = UI.HStack()
            .WS<Stack>()
            .Wrap()
            .MaxHeight(100.percent());

        /// <summary>
        /// Its measured width and height are the basis for both card limits in DoResize.
        /// </summary>
        private readonly Stack _peopleItemsHolder;

        /// <summary>
        /// Root section container; LoadDataAsync clears it and adds the titled sections again.
        /// </summary>
        private readonly SectionStack _container;
        
        
        public ContactsView()
        {
            _peopleItemsHolder = UI.HStack()
                .S<Stack>()
                .Children(_peopleItems);
            
            this._container = UI.SectionStack()
                .Id<SectionStack>("app-hub")
                .S<SectionStack>()
                .Background("var(--tss-default-background-color)");
            // Loading waits for mounting because LoadDataAsync measures cards with
            // getBoundingClientRect, which reports zero sizes for elements not in the document.
            this._container.Render().WhenMounted(() =>
            {
                LoadDataAsync().FireAndForget();
            });
        }

        private async Task LoadDataAsync()
        {
            // Both lists are awaited one after the other before any element is touched, so the
            // previous content stays until both have arrived.
            ReadOnlyArray<OrganizationData> topOrgs = await Contacts.ListMostPopularOrganizations();
            ReadOnlyArray<ContactData> topContacts = await Contacts.ListMostPopularContacts();

        
            // Clearing the organization cards and the container first lets the sections be rebuilt
            // from scratch.
            _orgItems.Clear();
            _container.Clear();


            var cardsContacts= new List<IComponent>();
            var cardsOrgs = new List<IComponent>();
            // These sizes come from the first rendered card of each kind and are captured by
            // DoResize; they stay 0 when a list is empty.
            double cardWidth=0;
            double cardContactWidth = 0;
            double cardContactHeight = 0;
            double parentWidth = 0;
            // The Organizations section is added only when at least one organization exists;
            // otherwise the People title gets extra top padding.
            if (topOrgs.Any())
            {
                
                Button btnSearchAllOrgs = UI.Button("")
                    .SetIcon(UIcons.Search, "", TextSize.Small)
                    .Tooltip(T.t("Search on all organizations"), TooltipAnimation.None, TooltipPlacement.Left)
                    .OnClick(() => Router.Navigate("#/contacts/organizations"));
                Mosaik.FrontEnd.Components.Tutorial.RegisterTip(UserTips.ContactsOrgSearchAll, btnSearchAllOrgs, Mosaik.FrontEnd.Components.TutorialItem.Tooltip(TNT.T.t("Organizational Overview"), TNT.T.t("Gain a comprehensive view of the organizations you interact with. Access and search contacts within an organization, emails and files received, and more."),""));

                _container.Title(UI.HubTitle(T.t("Organizations"), "#/contacts/organizations", "#/", null, new[] { btnSearchAllOrgs })
                        .MT(-4))
                    .S<SectionStack>()
                    .Section(_orgItems);
                foreach (OrganizationData org in topOrgs)
                {
                    // Clicking a card opens the organization's node route, overriding
                    // RenderOrganization's default preview.
                    ReplacedResult card = RenderOrganization(org, uid => Router.Navigate(DefaultRoutes.Node(uid)));
                    RenderedSearchResult.HookContextMenuFor(org.As<Node>(), () => Router.Navigate(DefaultRoutes.Node(org.UID)), card);
                    // The drag payload is an anonymous object cast to Node, carrying the uid, a
                    // type tag and the data sources.
                    RenderedSearchResult.MakeDraggable(card.Render(), new{node_uid = org.UID, type = "_Organization", sources = org.Sources}.As<Node>(), _orgItems);
                    cardsOrgs.Add(card);
                    _orgItems.Add(card);
                    // Only the first card is measured (cardWidth is still 0 before that), and
                    // every organization card is assumed to share its width.
                    if (cardWidth < 1)
                    {
                        var rectCard = card.Render().getBoundingClientRect().As<DOMRect>();
                        var rectParent =  _orgItems.Render().getBoundingClientRect().As<DOMRect>();
                        cardWidth = rectCard.width;
                        parentWidth = rectParent.width;
                    }

                }
                // The See more button is not in cardsOrgs, so DoResize never collapses it; it
                // always follows the visible cards.
                _orgItems.Add(UI.Button("")
                    .ReplaceContent(UI.TextBlock(T.t("See more"))
                        .AlignCenter()
                        .TextCenter()
                        .Secondary()
                        .SemiBold())
                    .Class("organization-card-see-more")
                    .OnClick(() => Router.Navigate("#/contacts/organizations")));
            }
            Button btnSearchAllContacts = UI.Button("")
                .SetIcon(UIcons.Search, "", TextSize.Small)
                .Tooltip(T.t("Search on all contacts"), TooltipAnimation.None, TooltipPlacement.Left)
                .OnClick(()=>Router.Navigate("#/contacts/people"));
            Mosaik.FrontEnd.Components.Tutorial.RegisterTip(UserTips.ContactsPeopleSearchAll, btnSearchAllContacts, Mosaik.FrontEnd.Components.TutorialItem.Tooltip(TNT.T.t("All Your Contacts"), TNT.T.t("Search all the contacts you ever interacted with, across all your accounts.")));
            // The People section is always added; its top padding is 8 only when the Organizations
            // section is absent.
            _container.Title(UI.HubTitle(T.t("People"), "#/contacts/people", "#/", null, new[] { btnSearchAllContacts })
                    .PT(topOrgs.Any() ? 0 : 8))
                .Section(_peopleItemsHolder, true);
            if (topContacts.Any())
            {
                _peopleItems.Clear();
                foreach (ContactData contact in topContacts)
                {
                    var card  = RenderContact(contact, uid => Router.Navigate(DefaultRoutes.Node(uid)));
                    RenderedSearchResult.HookContextMenuFor(contact.As<Node>(), () => Router.Navigate(DefaultRoutes.Node(contact.UID)), card);
                    RenderedSearchResult.MakeDraggable(card.Render(), new{node_uid = contact.UID, type = "_Contact", sources = contact.Sources}.As<Node>(), _peopleItems);
                    cardsContacts.Add(card);
                    _peopleItems.Add(card);
                    // As with organizations, the first contact card's size stands for all contact
                    // cards in the row and column counts.
                    if (cardContactWidth < 1)
                    {
                        var rectCard = card.Render().getBoundingClientRect().As<DOMRect>();
                        cardContactWidth = rectCard.width;
                        cardContactHeight = rectCard.height;
                    }
                }

                _peopleItems.Add(UI.Button("")
                        
                        .ReplaceContent(UI.TextBlock(T.t("See more"))
                        .AlignCenter()
                        .TextCenter()
                            .Secondary()
                        .SemiBold()
                    )
                    
                        .Class("contact-card-see-more")
                    .OnClick(()=>Router.Navigate("#/contacts/people")));
            }
            else
            {
                // Empty state: a prompt, an image and a button leading to the connect-apps page
                // replace the contact cards.
                _peopleItems
                    .S<Stack>()
                    .AlignItemsCenter()
                    .Add(UI.VStack()
                        .WS<Stack>()
                        .AlignItemsCenter()
                        .Children(
                            UI.TextBlock(T.t("Connect your apps and your contacts will appear here."))
                                .Secondary()
                                .PB(16),
                            UI.Image("./assets/img/icons/ghost.svg")
                                .W(72)
                                .Contain()
                                .PB(16),
                            UI.Button("Connect Apps")
                                .Primary()
                                .OnClick(() => Router.Navigate("#/spaces/connect-apps"))
                        )
                    );
            }
            // Only _orgItems is observed; the contact limit is recomputed in the same callback.
            var resizeObserver = new ResizeObserver();
            resizeObserver.OnResizeElement = delegate(Event e)
            {
                DoResize();
            };
            resizeObserver.Observe(_orgItems.Render());
            // Applies the limits once right away, without waiting for a resize event.
            DoResize();

            void DoResize()
            {
                var rectParent = this._peopleItemsHolder.Render().getBoundingClientRect().As<DOMRect>();
                parentWidth = rectParent.width;
                // Two rows of organization cards minus one slot for See more. Example: a 1000px
                // holder with 240px cards gives floor 4, so 2*4-1 = 7 cards shown.
                int maxCardsOrgs = (int)(2 * Math.Floor(parentWidth/cardWidth))-1;
                foreach (IComponent cardOrgs in cardsOrgs)
                {
                    // maxCardsOrgs works as a countdown, so the first maxCardsOrgs cards in list
                    // order are shown and the rest are collapsed.
                    if (maxCardsOrgs > 0)
                    {
                        cardOrgs.Show();
                    }
                    else
                    {
                        cardOrgs.Collapse();
                    }

                    maxCardsOrgs--;
                }
                
                var h = rectParent.height;
                // Example: a 1000x300 holder with 200x60 cards gives 5 per row and floor(300/76) =
                // 3 rows, so 15-1 = 14 contacts are shown. The 16 added to the card height is
                // spacing counted per row.
                var cardsPerRow = Math.Floor(parentWidth / cardContactWidth);
                var cardsPerColumn = Math.Floor(h / (cardContactHeight + 16));
                int maxCards = (int)(cardsPerColumn * cardsPerRow) - 1; //1 for the See more
                foreach (IComponent cardsContact in cardsContacts)
                {
                    // Same countdown as for organizations: cards keep their fetched order and the
                    // surplus at the end is collapsed.
                    if (maxCards > 0)
                    {
                        cardsContact.Show();
                    }
                    else
                    {
                        cardsContact.Collapse();
                    }
                    maxCards--;
                }
            }
        }
        
        /// <summary>
        /// The small organization card
        /// </summary>
        public static ReplacedResult RenderOrganization(OrganizationData data, Action<UID128> onClick = null)
        {
            // Without a handler, clicking opens a preview of the node.
            onClick = onClick ?? (uid => NodePreview.For(uid));
            // The title starts as the domain and is replaced by the name when one is known.
            TextBlock title = UI.TextBlock(data.Domain)
                .SemiBold()
                .Ellipsis()
                .PB(8)
                .ML(5);
            
            if (!string.IsNullOrEmpty(data.Name))
            {
                title.Text = data.Name;
            }
            else
            {
                // With no stored name, the company is looked up by domain in the background; the
                // card is returned at once showing the domain, and the title changes only if a
                // non-empty company name comes back.
                Task.Run(async () =>
                {
                    Company company = await Metadata.GetCompany(data.Domain, App.IsDesktopApp);
                    if (company != null && !string.IsNullOrEmpty(company.name))
                    {
                        title.Text = company.name;
                    }
                }).FireAndForget();
            }

            Stack facepile = UI.HStack()
                .HorizontalReverse()
                .JustifyContent(ItemJustify.End)
                .ML(12);
            // Past five members a dots icon is added, whose tooltip counts from MembersCount, e.g.
            // MembersCount 12 gives "and 7 more...".
            if (data.TopMembers.Length > 5)
            {
                facepile.Add(
                    UI.Icon(UIcons.MenuDotsVertical, color: "var(--tss-secondary-foreground-color)")
                        .PT(8)
                        .Tooltip(T.t($"and {data.MembersCount - 5} more..."))
                );
            }
            // Up to five members are added in reverse after the dots icon; the reversed stack
            // draws them back to front, so they read in original order with the dots last. Each
            // bubble opens that contact's preview, not onClick.
            foreach (UID128 contactUID in data.TopMembers.Take(5).Reverse())
            {
                facepile.Add(
                    _ContactRenderer.CreateTinyBubbleButton(contactUID, onClick: ()=>NodePreview.For(contactUID))
                        .Class("facepile")
                );
            }
            
            var logo = Metadata.GetCompanyLogo(data.Domain)
                .Class("organization-card-image");
            var card = UI.Button("")
                .TextLeft()
                .Class("organization-card")

                .ReplaceContent(
                    UI.HStack()
                        .S<Stack>()
                        .Children(logo,
                            UI.VStack()
                                .HS<Stack>()
                                .W(10)
                                .Grow()
                                .P(4)
                                .PL(8)
                                .Children(
                                    title.WS<TextBlock>(),
                                    facepile.WS<Stack>()
                                )
                        )
                )
                .OnClick((c, e) => onClick(data.UID));
            // Returns the title and logo alongside the card, so callers can reach both apart from
            // the button.
            return new ReplacedResult(card, title, logo);
        }
        
        public static IComponent RenderContact(ContactData data, Action<UID128> onClick = null)
        {
            onClick = onClick ?? (uid => NodePreview.For(uid));
            // The email is used as the secondary label only when a non-blank label exists; a blank
            // label gives an empty secondary label.
            string label = data.AsLabelNode().Get(_ContactRenderer.LabelFieldStatic);
            return UI.Button("")
                .Class("contact-card")
                .ReplaceContent(
                    _ContactRenderer.CreateTitle(data.UID, 32.px(), label:label, secondaryLabel:string.IsNullOrWhiteSpace(label)?"":data.Email)
                        .WS<IComponent>()
                )
                .OnClick((c, e)=>onClick(data.UID));
        }
        
        
        public static IComponent RenderContactSmall(ContactData data, Action<UID128> onClick = null)
        {
            onClick = onClick ?? (uid => NodePreview.For(uid));
            
            return UI.Button("")
                .Class("contact-card-small")
                .ReplaceContent(
                    _ContactRenderer.CreateTitle(data.UID, 24.px(), 
                        label: data.Email==null && data.FullName==null?null: data.AsLabelNode().Get(_ContactRenderer.LabelFieldStatic))
                        .WS<IComponent>()
                )
                .Tooltip(data.Email)
                .OnClick((c, e)=>onClick(data.UID));
        }
        
        
        public static IComponent RenderOrganizationSmall(UID128 organizationUID, Action<UID128> onClick = null)
        {
            onClick = onClick ?? (uid => NodePreview.For(uid));
            // Shows only the organization's small title with its name hidden; the email-style
            // tooltip of the contact variant is absent.
            return UI.Button("")
                .Class("contact-card-small")
                .ReplaceContent(
                    _OrganizationRenderer.CreateTitle(organizationUID, size: 24.px(), hideName: true)
                        .WS<IComponent>()
                    )
                .OnClick((c, e)=>onClick(organizationUID));
        }
        
        
        public HTMLElement Render() => this._container.Render();
    }
}
