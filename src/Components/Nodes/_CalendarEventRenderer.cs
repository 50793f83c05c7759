/*
 * Renders calendar event nodes in the Mosaik front end as a compact header, a preview and full
 * view that both load the event through Calendar.GetEvent, a clickable summary card, and a modal.
 * RenderCalendarData builds the shared body. Its split view shows time, locations, source
 * metadata, description and attachments on the left, and organizers, attendees grouped by response
 * and related nodes on the right, all built by local functions that capture the same
 * CalendarEventImported. Start and end times are shifted by TIMEZONE_OFFSET_MINUTES before
 * display, both on the card and in the When label. The card opens ShowCalendarEventModal, which
 * loads the event's node and reuses RenderCalendarData as the modal content. TryGetMeetingImage is
 * a standalone lookup from a meeting URL to a logo path and provider name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Components.NodeRendering;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using Newtonsoft.Json.Linq;
using TNT;
using Tesserae;
using UID;
using static Mosaik.FrontEnd.Helpers.DateTimeHelpers;
using static Tesserae.TextBlock;
using static Tesserae.UI;


namespace Mosaik.Components.Nodes
{
    /// <summary>
    /// Serves as both renderer and style for "_CalendarEvent" nodes. The style members report the
    /// display name, label field, color and icon. The renderer members build the compact, preview
    /// and full views from the node plus the event data fetched for it.
    /// </summary>
    public sealed class _CalendarEventRenderer : INodeRenderer, INodeStyle
    {
        const string ContentTabName = "Content";

        static NodeRendererDefinition _contactNodeRenderer;

        public string NodeType => "_CalendarEvent";
        public string DisplayName => T.t("Event");
        /// <summary>
        /// LabelField and CreateTitle both read _labelFieldStatic, so the field the renderer
        /// reports and the field the header shows cannot drift apart.
        /// </summary>
        public string LabelField => _labelFieldStatic;
        internal static string _labelFieldStatic => "Name";
        public string Color => "#00b00f";
        public string Icon => "calendar-day";

        /// <summary>
        /// Needs only the node and fetches no event data, which is why it can stay synchronous. The
        /// card holds just the header with the upper-cased title.
        /// </summary>
        public CardContent CompactView( Node node )
        {
            return Mosaik.UI.CardContent(
                Mosaik.UI.Header(
                    this,
                    node,
                    CreateTitle( node ).WS()
                )
            );
        }

        /// <summary>
        /// The event fetch must finish before anything is built, because the body needs the full
        /// CalendarEventImported. The result is the CompactView header plus the event body, sized
        /// to 80% of viewport height and width.
        /// </summary>
        public async Task<CardContent> PreviewAsync( Node node, Parameters state )
        {
            var eventData = await Calendar.GetEvent( node.UID );

            return
                Mosaik.UI.CardContent(
                    Mosaik.UI.Header(
                        this,
                        node,
                        CreateTitle( node ).WS()
                    ),
                    CreateView(
                        node,
                        eventData
                    )
                )
                    .PreviewHeight( 80.vh() )
                    .PreviewWidth( 80.vw() );
        }

        /// <summary>
        /// The node argument plays no part in the output. The body comes entirely from the event
        /// data, stretched with S() to fill the card.
        /// </summary>
        static IComponent CreateView(
            Node                   node,
            CalendarEventImported  eventImported
        )
        {
            return RenderCalendarData( eventImported ).S();
        }

        public async Task<IComponent> ViewAsync( Node node, Parameters state )
        {
            // This is the same as the preview.
            var preview = await PreviewAsync( node, state );

            // Render it all out.
            return preview.Merge();
        }

        /// <summary>
        /// Reads the label field through Labels.Get and upper-cases it into a small, secondary,
        /// single-line text block. It is internal static so other components can reuse the same
        /// title without a renderer instance.
        /// </summary>
        internal static IComponent CreateTitle( Node node )
        {
            return
                UI.TextBlock( Labels.Get( node, _labelFieldStatic ).ToUpper() )
                    .SetTextAlign( TextAlign.Left )
                    .Secondary()
                    .SemiBold()
                    .XSmall()
                    .NoWrap();
        }

        /// <summary>
        /// Builds a compact, hoverable summary card with the event name, a date and time line, and
        /// up to five attendee contact bubbles. Clicking the card opens the full event modal.
        /// </summary>
        public static IComponent RenderCalendarDataCard( CalendarEventImported eventImported )
        {
            // The facepile is laid out in reverse and packed toward the end of the row, 12 units
            // from the text before it.
            var relatedFacepile =
                UI.HStack()
                    .HorizontalReverse()
                    .JustifyContent( ItemJustify.End )
                    .ML( 12 );

            // Attendees without a contact are dropped before Take(5), so the limit counts only
            // contacts. With attendees A (no contact), B, C, D, E, F, G, bubbles are made for B
            // through F. The order is reversed before adding, which pairs with HorizontalReverse
            // on the stack.
            foreach ( var contactUID in
                    eventImported.Attendees
                        .Where( a => !UID128.IsNull( a.ContactUID ) )
                        .Take( 5 )
                        .Select( a => a.ContactUID )
                        .Reverse() )
            {
                relatedFacepile.Add(
                    _ContactRenderer.CreateTinyBubbleButton(
                        contactUID,
                        () =>
                        {
                            // contactUID is the foreach variable, so each lambda captures its own
                            // contact and each bubble previews the right one.
                            NodePreview.For( contactUID );
                        }
                    )
                        .Class( "facepile" ) );
            }

            // The minutes are negated before ToOffset. With TIMEZONE_OFFSET_MINUTES at 300, the
            // offset is -05:00, so a 14:00 UTC start shows as 09:00. LabelWhenContent applies the
            // same conversion, so the card and the full view agree.
            var start = eventImported.StartUtc.ToOffset( -TimeSpan.FromMinutes( TIMEZONE_OFFSET_MINUTES ) );
            var end   = eventImported.EndUtc.ToOffset( -TimeSpan.FromMinutes( TIMEZONE_OFFSET_MINUTES ) );

            var title =
                UI.HStack()
                    .AlignItemsCenter()
                    .WS();

            // The line shows the start date, then the start and end times in the culture's short
            // time pattern ("t"). The end date is never printed, so an event spanning two days
            // shows only its start day here.
            title.Add(
                VStack()
                    .PL( 16 )
                    .W( 200 )
                    .Grow()
                    .Children(
                        UI.TextBlock( eventImported.Name ).SemiBold().Medium(),
                        HStack()
                            .JustifyContent( ItemJustify.Between )
                            .Children(
                                UI.TextBlock( $"{start:MMM dd, yyyy}, {start:t} - {end:t}" )
                                    .AlignCenter(),
                                relatedFacepile
                            )
                    )
            );

            var card =
                Card( title )
                    .Compact()
                    .OnClick(
                        ( c, e ) =>
                        {
                            // preventDefault and cancelBubble stop the click from reaching
                            // enclosing elements. A card placed inside another clickable component
                            // then opens only the modal.
                            e.preventDefault();
                            e.cancelBubble = true;

                            // The modal task is not awaited, so the click handler returns at once
                            // while the node load and modal run on their own.
                            ShowCalendarEventModal( eventImported ).FireAndForget();
                        }
                    )
                    .HoverColor()
                ;

            return card;
        }

        /// <summary>
        /// Maps a meeting URL to a bundled logo path and provider name by case-sensitive substring
        /// checks. The first matching branch wins. url must not be null, since Contains is called
        /// on it directly. For example, any URL containing "zoom.us" yields the zoom logo, "Zoom"
        /// and true. A URL matching no branch leaves both outputs null and returns false.
        /// </summary>
        public static bool TryGetMeetingImage( string url, out string img, out string name )
        {
            // Both outputs are cleared first, so a URL matching no branch leaves them null and the
            // final check returns false.
            img  = null;
            name = null;

            if ( url.Contains( "zoom.us" ) || url.Contains( "zoom.com.cn" ) || url.Contains( "zoomgov.com" ) )
            {
                img  = "./assets/img/icons/logos/zoom.svg";
                name = "Zoom";
            }
            else if ( url.Contains( "teams.microsoft.com/" ) )
            {
                img  = "./assets/img/icons/logos/microsoft-teams.svg";
                name = "Teams";
            }
            else if ( url.Contains( "webex.com" ) )
            {
                img  = "./assets/img/icons/logos/webex.svg";
                name = "WebEx";
            }
            else if ( url.Contains( "gotomeet.me" ) )
            {
                img  = "./assets/img/icons/logos/gotomeeting.svg";
                name = "GoToMeeting";
            }
            else if ( url.Contains( "slack" ) )
            {
                // "slack" and "discord" are bare words that match anywhere in the URL, including
                // its path or query. Because earlier branches win, a URL containing both
                // "webex.com" and "slack" is reported as WebEx.
                img  = "./assets/img/icons/logos/slack.svg";
                name = "Slack";
            }
            else if ( url.Contains( "discord" ) )
            {
                img  = "./assets/img/icons/logos/discord.svg";
                name = "Discord";
            }
            else if ( url.Contains( "meet.lync.com" ) || url.Contains( "join.skype.com" ) )
            {
                img  = "./assets/img/icons/logos/skype.svg";
                name = "Skype";
            }
            else if ( url.Contains( "join.me" ) )
            {
                img  = "./assets/img/icons/logos/joinme.svg";
                name = "Join.me";
            }
            else if ( url.Contains( "bluejeans.com" ) )
            {
                img  = "./assets/img/icons/logos/bluejeans.svg";
                name = "BlueJeans";
            }
            else if ( url.Contains( "uberconference.com" ) || url.Contains( "dialpad.com" ) )
            {
                img  = "./assets/img/icons/logos/dialpad.svg";
                name = "DialPad";
            }
            else if ( url.Contains( "jit.si" ) )
            {
                img  = "./assets/img/icons/logos/jitsi.svg";
                name = "Jitsi";
            }
            else if ( url.Contains( "around.co" ) )
            {
                img  = "./assets/img/icons/logos/around.svg";
                name = "Around";
            }
            else if ( url.Contains( "meet.google.com" ) )
            {
                img  = "./assets/img/icons/logos/google-meet.svg";
                name = "Google Meet";
            }

            // Every branch sets both outputs together, so this is true exactly when one branch
            // matched.
            return img != null && name != null;
        }

        /// <summary>
        /// Builds the full event body as a fixed, non-resizable split view whose right side is
        /// sized by RightIsSmaller with 30% and 300px. The helpers after the return statement are
        /// C# local functions that capture eventImported, so every section reads the same event
        /// object, including any Url written into its locations.
        /// </summary>
        public static IComponent RenderCalendarData( CalendarEventImported eventImported )
        {
            var splitView =
                UI.SplitView()
                    .S()
                    .NotResizable()
                    .RightIsSmaller( 30.percent(), 300.px() )
                    .Left(
                        VStack()
                            .S()
                            .Children(
                                UI.Label( T.t( "When" ) )
                                    .SetContent(
                                        LabelWhenContent()
                                    ),
                                LabelLocationContent(),
                                MetadataContents(),
                                If(
                                    string.IsNullOrWhiteSpace( eventImported.Description )
                                    && string.IsNullOrWhiteSpace( eventImported.DescriptionHTML ),
                                    Empty(),
                                    VStack()
                                        .WS()
                                        .H( 10 )
                                        .Grow()
                                        .MinHeight( 200.px() )
                                        .ScrollY()
                                        .Children(
                                            UI.TextBlock( T.t( "Description" ) )
                                                .ML( 4 )
                                                .SemiBold()
                                                .PT( 8 ),
                                            If(
                                                string.IsNullOrWhiteSpace( eventImported.DescriptionHTML ),
                                                UI.TextBlock( eventImported.Description ),
                                                Mosaik.UI.IFrameFromHTML(
                                                    Tesserae.UI.Theme.IsDark
                                                        ? ThemeHelper.MakeDark( eventImported.DescriptionHTML )
                                                        : eventImported.DescriptionHTML
                                                )
                                            )
                                        )
                                ),
                                eventImported.Attachments == null
                                || !eventImported.Attachments.Any()
                                    ? Empty()
                                    : Defer(
                                        async () =>
                                        {
                                            // Defer runs this lambda to produce the attachments
                                            // row. The query starts from the attachment UIDs, and
                                            // TakeAll fetches every match rather than a first
                                            // page.
                                            var rRes =
                                                await Query.StartAt( eventImported.Attachments )
                                                    .TakeAll()
                                                    .GetAsync();

                                            // With no matching nodes the row becomes Empty, so no
                                            // blank button strip is shown.
                                            if ( rRes.Count > 0 )
                                            {
                                                var stack = UI.HStack();
                                                // Styles are cached per node type for this row only.
                                                // Ten attachments of two types call
                                                // NodeRenderer.GetStyle twice.
                                                var sources = new Dictionary<string, INodeStyle>();

                                                foreach ( var node in rRes.Nodes )
                                                {
                                                    var style =
                                                        sources.GetOrAdd(
                                                            node.Type,
                                                            s => NodeRenderer.GetStyle( s )
                                                        );

                                                    var v =
                                                        Labels.TinyNodeLabel(
                                                            node,
                                                            style
                                                        );

                                                    // Each attachment becomes a button showing its tiny
                                                    // label. node is the foreach variable, so each click
                                                    // previews its own node.
                                                    stack.Add(
                                                        UI.Button( "" )
                                                            .ReplaceContent(
                                                                v
                                                            )
                                                            .OnClick(
                                                                () =>
                                                                    NodePreview.For( node.UID )
                                                            )
                                                    );
                                                }

                                                return stack;
                                            }

                                            return Empty();
                                        }
                                    )
                            ), ""
                    );

            // The right column scrolls inside a container capped at 80% of viewport height.
            // Sections run in this order: organizer, accepted, tentative, declined, no response,
            // then related nodes.
            splitView.Right(
                VStack()
                    .S()
                    .Children(
                        VStack()
                            .S()
                            .MaxHeight( 80.vh() )
                            .ScrollY()
                            .Children(
                                LabelOrganizerContent(),
                                AcceptedResponsesLabelContents(),
                                TentativeResponsesLabelContents(),
                                DeclinedResponsesLabelContents(),
                                NoResponsesLabelContents(),
                                RelatedLinkContents()
                            )
                    ), ""
            );

            return splitView;

            // Shows source metadata grouped by source. Keys are split on '§' or on the character
            // with code 31, and the first segment names the source. For example, "Src§Phone"
            // becomes a "Phone" row under the Src header, while a character-31 key is shown only
            // when its second segment is one of the names in the switch below.
            IComponent MetadataContents()
            {
                if ( eventImported.Metadata == null
                     || !eventImported.Metadata.Any() )
                {
                    return Empty();
                }

                // RemoveEmptyEntries makes a leading separator be ignored, so "§Src§Phone" still
                // groups under "Src". A key with no separator at all forms its own group named by
                // the whole key.
                var sections =
                    eventImported.Metadata
                        .GroupBy(
                            kv =>
                                kv.Key
                                    .Split(
                                        new[]
                                        {
                                            '§',
                                            (char) 31,
                                        },
                                        StringSplitOptions.RemoveEmptyEntries
                                    )
                                    .FirstOrDefault()
                        );

                // One stack holds every group. found records whether any value row was added, as
                // opposed to headers only.
                var section = VStack();
                var found   = false;

                foreach ( var group in sections )
                {
                    // A header is added for each group before its rows are known. If no group
                    // contributes a row, found stays false and the whole stack is replaced by
                    // Empty, so headers never appear on their own.
                    var sourceDisplay = Sources.GetSourceDisplay( group.Key );

                    section.Add(
                        UI.HorizontalSeparator(
                            HStack()
                                .Children(
                                    sourceDisplay.IconOrImageCompoinent()
                                        .H( 24 )
                                        .W( 24 )
                                        .AlignCenter(),
                                    UI.TextBlock( sourceDisplay.DisplayName )
                                        .PaddingLeft( 8.px() )
                                )
                        ).Left()
                    );

                    foreach ( var data in group )
                    {
                        // '§' is checked first, so a key containing both separators is handled as
                        // a '§' key. Only the second segment becomes the label: "Src§Phone§Work"
                        // gives "Phone", and "Src§" gives a null label.
                        if ( data.Key.Contains( '§' ) )
                        {
                            var key = data.Key.Split(
                                new[]
                                {
                                    '§',
                                },
                                StringSplitOptions.RemoveEmptyEntries
                            ).Skip( 1 ).FirstOrDefault();

                            section.Add(
                                UI.Label( key )
                                    .SetContent(
                                        UI.TextBlock( data.Value )
                                    )
                            );
                            found = true;
                        }
                        else if ( data.Key.Contains( (char) 31 ) )
                        {
                            // For character-31 keys the second segment selects one of the known
                            // names. Any other name adds nothing and leaves found unchanged.
                            var key = data.Key.Split(
                                new[]
                                {
                                    (char) 31,
                                },
                                StringSplitOptions.RemoveEmptyEntries
                            ).Skip( 1 ).FirstOrDefault();

                            switch ( key )
                            {
                                case "HsInternalMeetingNotes":
                                    section.Add(
                                        UI.Label( T.t( "Internal Meeting Notes" ) )
                                            .SetContent(
                                                UI.TextBlock( data.Value, true )
                                            )
                                    );
                                    found = true;
                                    break;

                                // The value goes through _ContactRenderer.GetExternalLink instead
                                // of plain text, so this row renders as that component rather than
                                // a text block.
                                case "HsMeetingExternalUrl":
                                    section.Add(
                                        UI.Label( T.t( "External Url" ) )
                                            .SetContent(
                                                _ContactRenderer.GetExternalLink(
                                                    data.Value
                                                )
                                            )
                                    );
                                    found = true;
                                    break;

                                case "HsMeetingOutcome":
                                    section.Add(
                                        UI.Label( T.t( "Meeting Outcome" ) )
                                            .SetContent(
                                                UI.TextBlock( data.Value )
                                            )
                                    );
                                    found = true;
                                    break;
                                // HubspotOwnerId is listed explicitly yet adds nothing, the same
                                // outcome as an unlisted name.
                                case "HubspotOwnerId":
                                    break;
                            }
                        }
                    }
                }

                // Returning Empty instead of a stack with only separators keeps the left column
                // free of empty source headers.
                return found
                    ? section
                    : Empty();
            }

            // Builds one attendee row with a 32px face, a name label and a role line, and the
            // whole row opens the contact's preview. Required, Optional and Resource each get a
            // small text line. Any other type shows nothing under the name.
            IComponent InviteeButton( CalendarEventAttendee attendee )
            {
                var imageSize = 32.px();
                var holder    = Raw();

                // The holder first gets the shared no-photo image, then the image from the
                // attendee's photo URL, in that order.
                holder.Content(
                    Image( REQ.New( new[] { "users", "user", "no-photo" } ).GetURL() )
                        .W( imageSize )
                        .H( imageSize )
                        .Cover()
                        .Class( "face" )
                );

                var label =
                    UI.TextBlock( "" )
                        .SetTextAlign( TextAlign.Left )
                        .Ellipsis()
                        .SemiBold();

                holder.Content(
                    Image( _UserRenderer.GetUserPhotoUrl( attendee.ContactUID ) )
                        .W( imageSize )
                        .H( imageSize )
                        .Cover()
                        .Class( "face" )
                );

                // The label starts empty. The callback passed to Aggregated.GetNodeLabel writes
                // the contact's label into label.Text, so the row shows whatever text that
                // callback last set.
                Aggregated.GetNodeLabel(
                    attendee.ContactUID,
                    _ContactRenderer.LabelFieldStatic,
                    r => label.Text = r,
                    true,
                    false
                );

                return
                    UI.Button( "" )
                        .WS()
                        .ReplaceContent(
                            HStack()
                                .P( 8 )
                                .WS()
                                .Children(
                                    holder,
                                    VStack()
                                        .PL( 8 )
                                        .W( 10 )
                                        .Grow()
                                        .JustifyContent( ItemJustify.Center )
                                        .Children(
                                            label,
                                            attendee.Type switch
                                            {
                                                CalendarEventAttendee.AttendeeType.Required
                                                    => UI.TextBlock( T.t( "Required" ) ).SetTextAlign( TextAlign.Left ).Tiny(),
                                                CalendarEventAttendee.AttendeeType.Optional
                                                    => UI.TextBlock( T.t( "Optional" ) ).SetTextAlign( TextAlign.Left ).Tiny(),
                                                CalendarEventAttendee.AttendeeType.Resource
                                                    => UI.TextBlock( T.t( "Resource" ) ).SetTextAlign( TextAlign.Left ).Tiny(),
                                                _
                                                    => Empty(),
                                            }
                                        )
                                )
                        )
                        .OnClick(
                            () =>
                                NodePreview.For( attendee.ContactUID )
                        );
            }

            // Lists nodes reached from the event through outgoing "_IsRelated" edges, using a
            // search area with empty search text, no facets and no search box. When the search
            // returns nothing, the callback collapses relatedStack, so the "Related" separator
            // disappears along with the results.
            IComponent RelatedLinkContents()
            {
                var relatedStack = UI.VStack();

                relatedStack.Add(
                    HorizontalSeparator( UI.TextBlock( T.t( "Related" ) ) ).Left()
                );

                var searchArea = Mosaik.UI.SearchArea()
                    .NoFacets()
                    .NoSearchBox()
                    .Renderer(
                        r => r
                            .WithPosition( SearchAreaPosition.Right )
                            .WithNoResultsMessage(
                                _ =>
                                {
                                    relatedStack.Collapse();
                                    return Empty();
                                }
                            )
                    )
                    .SearchFor(
                        new SearchRequest( "" )
                            .WithTargetQuery(
                                Query.StartAt( eventImported.UID )
                                    .Out( targetLabel: "_IsRelated" )
                                    .TakeAll()
                            )
                    );

                // H(100) combined with Grow lets the results take the remaining height of the
                // column rather than a fixed 100.
                relatedStack.Add(
                    searchArea.H( 100 ).Grow()
                );
                return relatedStack;
            }

            // Formats the event time after the same offset shift as the card, in one of three
            // forms: all-day, same-day or multi-day.
            IComponent LabelWhenContent()
            {
                // make sure that the DateTime are in time zone with sinkronized timezone offset
                var startUtc = eventImported.StartUtc.ToOffset( -TimeSpan.FromMinutes( TIMEZONE_OFFSET_MINUTES ) );
                var endUtc   = eventImported.EndUtc.ToOffset( -TimeSpan.FromMinutes( TIMEZONE_OFFSET_MINUTES ) );

                // An all-day event shows only the start date in long form ("D"), with no times and
                // no end date.
                if ( eventImported.IsAllDay )
                {
                    return UI.TextBlock( startUtc.ToString( "D" ) );
                }

                // same day
                if ( startUtc.Year == endUtc.Year
                     && startUtc.Month == endUtc.Month
                     && startUtc.Day == endUtc.Day )
                {
                    return UI.TextBlock( $"{startUtc:D} {startUtc:HH:mm}-{endUtc:HH:mm} " );
                }

                // other dates
                return
                    UI.TextBlock( $"{startUtc:D} {startUtc:HH:mm} - {endUtc:D} {endUtc:HH:mm} " );
            }

            // The four response lists follow one pattern. The heading and the 16px top padding are
            // added only when the first matching attendee is found, and with no matches an empty
            // VStack is returned rather than Empty(). Filtering is by State alone, so an organizer
            // also appears in its response list.
            IComponent AcceptedResponsesLabelContents()
            {
                var attendees = VStack();
                var found     = false;

                foreach ( var itr in eventImported.Attendees
                             .Where
                             (
                                 a => a.State ==
                                      CalendarEventAttendee.AttendeeStatus.Accepted
                             ) )
                {
                    if ( !found )
                    {
                        attendees.PT( 16.px() )
                            .Add(
                                UI.TextBlock( T.t( "Confirmed" ) ).SemiBold()
                            );
                        found = true;
                    }


                    attendees.Add(
                        InviteeButton( itr )
                    );
                }

                return attendees;
            }

            // Attendees in the Rejected state are listed under the heading "No".
            IComponent DeclinedResponsesLabelContents()
            {
                var attendees = VStack();
                var found     = false;

                foreach ( var itr in eventImported.Attendees
                             .Where
                             (
                                 a => a.State ==
                                      CalendarEventAttendee.AttendeeStatus.Rejected
                             ) )
                {
                    if ( !found )
                    {
                        attendees.PT( 16.px() )
                            .Add(
                                UI.TextBlock( T.t( "No" ) ).SemiBold()
                            );
                        found = true;
                    }

                    attendees.Add(
                        InviteeButton( itr )
                    );
                }

                return attendees;
            }

            // Attendees in the Tentative state are listed under the heading "Maybe".
            IComponent TentativeResponsesLabelContents()
            {
                var attendees = VStack();
                var found     = false;

                foreach ( var itr in eventImported.Attendees
                             .Where
                             (
                                 a => a.State ==
                                      CalendarEventAttendee.AttendeeStatus.Tentative
                             ) )
                {
                    if ( !found )
                    {
                        attendees.PT( 16.px() )
                            .Add(
                                UI.TextBlock( T.t( "Maybe" ) ).SemiBold()
                            );
                        found = true;
                    }

                    attendees.Add(
                        InviteeButton( itr )
                    );
                }

                return attendees;
            }

            // Attendees in the None state are listed under "Not Answered". States outside these
            // four lists appear only under Organizer, and only if the attendee is an organizer.
            IComponent NoResponsesLabelContents()
            {
                var attendees = VStack();
                var found     = false;

                foreach ( var itr in eventImported.Attendees
                             .Where
                             (
                                 a => a.State ==
                                      CalendarEventAttendee.AttendeeStatus.None
                             ) )
                {
                    if ( !found )
                    {
                        attendees.PT( 16.px() )
                            .Add(
                                UI.TextBlock( T.t( "Not Answered" ) ).SemiBold()
                            );
                        found = true;
                    }

                    attendees.Add(
                        InviteeButton( itr )
                    );
                }

                return attendees;
            }

            // A null or empty location list shows nothing. One location gets the singular
            // "Location" label, and several get "Locations" with their buttons in a wrapping row.
            IComponent LabelLocationContent()
            {
                if ( eventImported.Locations == null
                     || !eventImported.Locations.Any() )
                {
                    return Empty();
                }

                return eventImported.Locations.Length == 1
                    ? UI.Label( T.t( "Location" ) )
                        .SetContent
                        (
                            CreateLocationLinkComponent
                            (
                                eventImported.Locations.First()
                            )
                        )
                    : UI.Label( T.t( "Locations" ) )
                        .AutoWidth( 1 )
                        .Inline()
                        .SetContent
                        (
                            UI.HStack()
                                .Wrap()
                                .Children
                                (
                                    eventImported.Locations
                                        .Select( l => CreateLocationLinkComponent( l ) )
                                        .ToArray()
                                )
                        );
            }

            // Turns one location into a button that opens either its URL or a map search. A
            // location with a blank DisplayName yields Empty, even when it has a Url.
            IComponent CreateLocationLinkComponent( EventLocation eventLocation )
            {
                if ( string.IsNullOrWhiteSpace( eventLocation.DisplayName ) )
                {
                    return Empty();
                }

                var indexOfHttp = eventLocation.DisplayName.IndexOf( "https://" );

                if ( indexOfHttp >= 0 )
                {
                    var indexOfSpace = eventLocation.DisplayName.IndexOf( ' ', indexOfHttp );

                    if ( indexOfSpace < 0 )
                    {
                        indexOfSpace = eventLocation.DisplayName.Length;
                    }

                    // The extracted address is written back onto eventLocation, the same object
                    // held in eventImported.Locations. Later renders of this event object see the
                    // Url and take the link icon and direct-open path.
                    eventLocation.Url = eventLocation.DisplayName.Substring( indexOfHttp, indexOfSpace - indexOfHttp );
                }

                // The button text is always the full DisplayName. The icon is Map when there is no
                // Url and Link otherwise, matching what the click will do.
                return
                    UI.Button( eventLocation.DisplayName )
                        .SetIcon(
                            string.IsNullOrWhiteSpace( eventLocation.Url )
                                ? Tesserae.UIcons.Map
                                : Tesserae.UIcons.Link,
                            ""
                        )
                        .Ellipsis()
                        .OnClick
                        (
                            () =>
                            {
                                // Without a Url, the click builds a Google Maps address from, in
                                // order of preference, coordinates, then the address, then the
                                // display name.
                                if ( string.IsNullOrWhiteSpace( eventLocation.Url ) )
                                {
                                    // No address URL, but we can construct one with the display name and/or address field.
                                    string uri;

                                    // Both coordinates must be non-zero. A location whose latitude
                                    // alone is 0.0 falls through to the address or name search.
                                    if ( eventLocation.LatitudeDegrees != 0.0f
                                         && eventLocation.LongitudeDegrees != 0.0f )
                                    {
                                        uri =
                                            $"https://www.google.com/maps/@{eventLocation.LatitudeDegrees},{eventLocation.LongitudeDegrees},15z";
                                    }
                                    else if ( !string.IsNullOrWhiteSpace( eventLocation.Address ) )
                                    {
                                        uri =
                                            $"https://www.google.com/maps/search/{eventLocation.Address}/";
                                    }
                                    else
                                    {
                                        uri =
                                            $"https://www.google.com/maps/search/{eventLocation.DisplayName}/";
                                    }

                                    ElectronBridge.OpenNewWindow( uri );
                                }
                                else
                                {
                                    ElectronBridge.OpenNewWindow( eventLocation.Url );
                                }
                            }
                        );
            }

            // Lists every attendee flagged IsOrganizer under a single "Organizer" label, which is
            // added only when at least one exists. Unlike the response lists, it adds no top
            // padding.
            IComponent LabelOrganizerContent()
            {
                var organizers = VStack();
                var found      = false;

                foreach ( var itr in eventImported.Attendees.Where( a => a.IsOrganizer ) )
                {
                    if ( !found )
                    {
                        organizers.Add(
                            UI.Label( T.t( "Organizer" ) ).SemiBold()
                        );
                        found = true;
                    }

                    organizers.Add(
                        InviteeButton( itr )
                    );
                }

                return organizers;
            }
        }

        /// <summary>
        /// Opens the event in a preview modal at 80% of viewport height and width. The header shows
        /// the event name, or "Calendar Event" when the name is blank, and the body is the same
        /// RenderCalendarData used by PreviewAsync.
        /// </summary>
        public static async Task ShowCalendarEventModal( CalendarEventImported eventImported )
        {
            // The node is loaded first because ShowModalAsPreviewFor takes a node. The passed-in
            // event data is used unchanged for the header and body rather than being fetched
            // again.
            var node = await eventImported.UID.GetNodeAsync();

            await NodePreview.ShowModalAsPreviewFor(
                node,
                ( modal, window, sender ) =>
                {
                    modal.Height = 80.vh();
                    modal.Width  = 80.vw();

                    modal.SetHeader(
                        string.IsNullOrWhiteSpace( eventImported.Name )
                            ? UI.TextBlock( T.t( "Calendar Event" ) )
                                .MediumPlus()
                                .SemiBold()
                            : UI.TextBlock( eventImported.Name )
                                .MediumPlus()
                                .SemiBold()
                    );

                    // The content is rebuilt from eventImported each time the modal opens, so
                    // locations whose Url was filled on an earlier render keep it here.
                    modal.Content( RenderCalendarData( eventImported ) );
                }
            );
        }
    }
}
