// Stand-in for the workspace server: calendars (_Calendar nodes) and their events (_CalendarEvent nodes).
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static readonly string[] CalendarFields = { "UID", "TaskUID", "Identifier", "DisplayName", "Source", "Color", "TextColor", "UserCanAdd", "DefaultTimeZone" };
    static readonly string[] EventFields = { "UID", "CalendarUID", "Name", "StartUtc", "EndUtc", "IANAStartTimeZone", "IANAEndTimeZone", "IsAllDay", "IsRecurrent", "Recurrence", "Attendees", "Locations", "Description", "DescriptionHTML", "ConferenceUrl", "Attachments", "ShowAs", "ColorId", "Metadata" };

    static void MapCalendar(RouteGroupBuilder auth)
    {
        auth.MapGet("/calendar/calendars", (HttpContext ctx) => Json(Arr(S.OfType("_Calendar").Select(c => CalendarOut(c, Me(ctx))))));
        auth.MapGet("/calendar/calendars/{uid}", (HttpContext ctx, string uid) => S.Node(uid) is { } c && (string)c["Type"] == "_Calendar" ? Json(CalendarOut(c, Me(ctx))) : Results.NotFound());
        // Hiding a calendar is the user's own choice, kept in their storage.
        auth.MapPost("/calendar/calendars/{uid}/visible", (HttpContext ctx, string uid, bool visible) =>
        {
            lock (S.Gate) { if (visible) Me(ctx).Storage.Remove("calendar-hidden:" + uid); else Me(ctx).Storage["calendar-hidden:" + uid] = "true"; }
            Socket.Send("CalendarUpdated", uid, Me(ctx).UID);
            return Results.Ok();
        });
        auth.MapGet("/calendar/calendars/{uid}/first-day-of-week", (string uid) => S.Node(uid) is { } c ? Json((string)c["FirstDayOfWeek"] ?? "") : Results.NotFound());
        auth.MapGet("/calendar/calendars/{uid}/events", (string uid, DateTimeOffset? start, DateTimeOffset? end) =>
            Json(Arr(Events(start, end).Where(e => (string)e["CalendarUID"] == uid).Select(EventOut))));
        auth.MapGet("/calendar/tasks", () => Json(new JsonArray()));
        // Calendars are not synced from anywhere here; a sync just tells open pages to reload.
        auth.MapPost("/calendar/sync", (HttpContext ctx) => { Socket.Send("CalendarUpdated", "", Me(ctx).UID); return Results.Ok(); });

        auth.MapGet("/calendar/events/for/{uid}", (string uid, DateTimeOffset? start, DateTimeOffset? end) =>
        {
            if (S.Node(uid) is not { } who) return Results.NotFound();
            // A contact's events list them as attendee; an organization's list any of its people.
            var people = (string)who["Type"] == "_Organization" ? S.Neighbors(uid, new[] { "_Contact" }).Append(who).ToList() : new List<JsonObject> { who };
            var uids = people.Select(p => (string)p["UID"]).ToHashSet();
            var emails = people.Select(p => (string)p["Email"]).Where(e => e != null).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Json(Arr(Events(start, end).Where(e => Attendees(e).Any(a => uids.Contains((string)a["ContactUID"] ?? "") || emails.Contains((string)a["Email"] ?? ""))).Select(EventOut)));
        });
        auth.MapGet("/calendar/events/now", (HttpContext ctx) =>
        {
            var me = Me(ctx);
            var now = DateTimeOffset.UtcNow;
            return Json(Arr(Events(now.AddHours(-1), now.AddHours(12))
                .Where(e => Attendees(e).Any(a => string.Equals((string)a["Email"], me.Email, StringComparison.OrdinalIgnoreCase)))
                .Where(e => Time(e, "EndUtc") >= now).Select(EventOut)));
        });
        auth.MapGet("/calendar/events/{uid}", (string uid) => S.Node(uid) is { } e && (string)e["Type"] == "_CalendarEvent" ? Json(EventOut(e)) : Results.NotFound());
        auth.MapPost("/calendar/events", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            if (b?["UpdatedEvent"] is not JsonObject ev) return Results.BadRequest("No event.");
            var calendar = (string)b["TargetCalenderData"]?["UID"] ?? (string)ev["CalendarUID"] ?? S.OfType("_Calendar").Select(c => (string)c["UID"]).FirstOrDefault();
            if (S.Node(calendar) is not { } cal || (string)cal["Type"] != "_Calendar") return Results.BadRequest("No such calendar.");
            var fields = new JsonObject();
            foreach (var k in EventFields.Where(k => k != "UID")) if (ev.ContainsKey(k)) fields[k] = ev[k]?.DeepClone();
            fields["CalendarUID"] = calendar;
            fields["Source"] = (string)cal["Source"];
            // The user may edit the events of calendars they can add to.
            fields["UserCanEdit"] = (bool?)cal["UserCanAdd"] ?? false;
            SearchTimes(fields);
            var uid = (string)S.AddNode("_CalendarEvent", fields)["UID"];
            S.Link(uid, calendar, "InCalendar", "HasEvent");
            LinkAttendees(uid);
            CalendarChanged();
            return Json(uid);
        });
        auth.MapPut("/calendar/events/{uid}", async (HttpContext ctx, string uid) =>
        {
            if (S.Node(uid) is not { } e || (string)e["Type"] != "_CalendarEvent") return Results.NotFound();
            if ((await Body(ctx))?["UpdatedEvent"] is not JsonObject ev) return Results.BadRequest("No event.");
            lock (S.Gate)
            {
                foreach (var k in EventFields.Where(k => k is not ("UID" or "CalendarUID"))) if (ev.ContainsKey(k)) e[k] = ev[k]?.DeepClone();
                SearchTimes(e);
                e["Timestamp"] = Store.Now();
            }
            LinkAttendees(uid);
            CalendarChanged();
            NodeChanged(uid, "Update");
            return Results.Ok();
        });
        auth.MapDelete("/calendar/events/{uid}", (string uid) =>
        {
            if (S.Node(uid) is not { } e || (string)e["Type"] != "_CalendarEvent") return Results.NotFound();
            S.DeleteNode(uid);
            CalendarChanged();
            NodeChanged(uid, "Delete");
            return Results.Ok();
        });
        auth.MapPost("/calendar/events/{uid}/attendance", (HttpContext ctx, string uid, string attendance) =>
        {
            if (S.Node(uid) is not { } e || (string)e["Type"] != "_CalendarEvent") return Results.NotFound();
            var me = Me(ctx);
            var a = (attendance ?? "").ToLowerInvariant();
            var state = a.Contains("tentative") || a.Contains("maybe") ? "Tentative" : a.Contains("decline") || a.Contains("reject") || a == "no" ? "Rejected" : a.Contains("accept") || a == "yes" ? "Accepted" : "None";
            lock (S.Gate)
            {
                var mine = Attendees(e).FirstOrDefault(x => string.Equals((string)x["Email"], me.Email, StringComparison.OrdinalIgnoreCase));
                if (mine == null)
                {
                    mine = new JsonObject { ["ContactUID"] = null, ["Email"] = me.Email, ["Name"] = $"{me.FirstName} {me.LastName}", ["Type"] = "Optional", ["IsOrganizer"] = false };
                    ((JsonArray)(e["Attendees"] ??= new JsonArray())).Add(mine);
                }
                mine["State"] = state;
            }
            CalendarChanged();
            return Results.Ok();
        });
        auth.MapGet("/calendar/timezones", () => Json(new JsonArray(TimeZoneInfo.GetSystemTimeZones()
            .Select(z => (JsonNode)new JsonObject { ["IANATimeZoneIdentifier"] = !z.HasIanaId && TimeZoneInfo.TryConvertWindowsIdToIanaId(z.Id, out var iana) ? iana : z.Id, ["DisplayName"] = z.DisplayName, ["UTCOffset"] = z.BaseUtcOffset.ToString() }).ToArray())));
    }

    static List<JsonObject> Attendees(JsonObject e) => (e["Attendees"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new();
    static DateTimeOffset Time(JsonObject e, string field) => DateTimeOffset.TryParse(e[field]?.ToString(), out var t) ? t : DateTimeOffset.MinValue;

    /// <summary>The events overlapping the window; a recurring event gives one copy per occurrence in it (same UID, shifted times).</summary>
    static List<JsonObject> Events(DateTimeOffset? start, DateTimeOffset? end) =>
        S.OfType("_CalendarEvent").SelectMany(e => Occurrences(e, end ?? DateTimeOffset.MaxValue))
         .Where(e => (end == null || Time(e, "StartUtc") < end) && (start == null || Time(e, "EndUtc") > start)).OrderBy(e => Time(e, "StartUtc")).ToList();

    static IEnumerable<JsonObject> Occurrences(JsonObject e, DateTimeOffset until)
    {
        yield return e;
        if (e["Recurrence"] is not JsonObject r || until == DateTimeOffset.MaxValue) yield break;
        DateTimeOffset first = Time(e, "StartUtc"), last = (string)r["EndType"] == "DateUntill" && DateTimeOffset.TryParse(r["End"]?.ToString(), out var u) ? u : until;
        var length = Time(e, "EndUtc") - first;
        int every = Math.Max(1, (int?)r["RepeatInterval"] ?? 1), max = (string)r["EndType"] == "NumberOfOccurrences" ? (int?)r["EndOccurrencesCount"] ?? 1 : int.MaxValue;
        var days = (r["WeekDays"] as JsonArray)?.Select((d, i) => (bool?)d == true ? i : -1).Where(i => i >= 0).ToHashSet() ?? new HashSet<int>();
        int count = 1;
        for (var day = first.AddDays(1); day < until && day <= last && count < max; day = day.AddDays(1))
        {
            var daysSince = (int)(day - first).TotalDays;
            bool hit = (string)r["PatternType"] switch
            {
                "Daily" => daysSince % every == 0,
                "Weekly" => daysSince / 7 % every == 0 && (days.Count == 0 ? day.DayOfWeek == first.DayOfWeek : days.Contains((int)day.DayOfWeek)),
                "Monthly" => day.Day == first.Day && ((day.Year - first.Year) * 12 + day.Month - first.Month) % every == 0,
                "Yearly" => day.Day == first.Day && day.Month == first.Month && (day.Year - first.Year) % every == 0,
                _ => false
            };
            if (!hit) continue;
            count++;
            var copy = e.DeepClone().AsObject();
            copy["StartUtc"] = day.ToString("o");
            copy["EndUtc"] = day.Add(length).ToString("o");
            yield return copy;
        }
    }

    /// <summary>The search card reads an event's times from Start / End: the same instants as StartUtc / EndUtc.</summary>
    static void SearchTimes(JsonObject e)
    {
        e["Start"] = e["StartUtc"]?.DeepClone();
        e["End"] = e["EndUtc"]?.DeepClone();
    }

    static JsonObject EventOut(JsonObject e)
    {
        var o = new JsonObject();
        lock (S.Gate) foreach (var k in EventFields) if (e.ContainsKey(k)) o[k] = e[k]?.DeepClone();
        o["Node"] = Out(e);
        return o;
    }

    static JsonObject CalendarOut(JsonObject c, User me)
    {
        var o = new JsonObject();
        lock (S.Gate)
        {
            foreach (var k in CalendarFields) if (c.ContainsKey(k)) o[k] = c[k]?.DeepClone();
            o["Hidden"] = me.Storage.ContainsKey("calendar-hidden:" + (string)c["UID"]);
            o["Metadata"] = new JsonObject();
        }
        return o;
    }

    /// <summary>Attendees who are known contacts get an edge to the event, so the event shows among their neighbors.</summary>
    static void LinkAttendees(string uid)
    {
        var e = S.Node(uid);
        foreach (var a in Attendees(e))
        {
            var contact = (string)a["ContactUID"] ?? S.OfType("_Contact").FirstOrDefault(c => string.Equals((string)c["Email"], (string)a["Email"], StringComparison.OrdinalIgnoreCase))?["UID"]?.ToString();
            // As a calendar server does: an attendee who has not answered is None, one picked as a contact has its Email.
            a["State"] ??= "None";
            if (contact != null && S.Node(contact) is { } c) { a["Email"] ??= (string)c["Email"]; S.Link(uid, contact, "HasAttendee", "AttendeeOf"); }
        }
    }

    static void CalendarChanged()
    {
        Socket.Send("CalendarUpdated", "");
        Socket.Send("ContactCalendarEventsUpdate", "");
    }
}
