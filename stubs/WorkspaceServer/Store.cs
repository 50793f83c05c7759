// Stand-in for the workspace server: the in-memory graph (nodes, edges, file contents) and users, loaded from seed.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public sealed class User
{
    public string UID, UserName, PasswordHash, FirstName, LastName, Email;
    public bool IsAdmin, Disabled;
    public JsonObject Preferences = new();
    public Dictionary<string, string> Storage = new();
    public List<string> Pins = new();
    public List<string> Hidden = new();
    public Dictionary<string, DateTimeOffset> Viewed = new();
}

public sealed record Edge(string From, string To, string Type);

public sealed class StoredFile
{
    public string Name, ContentType;
    public byte[] Data;
    public JsonNode Transcript;
}

public sealed class Store
{
    public readonly object Gate = new();
    public readonly Dictionary<string, JsonObject> Nodes = new();
    public readonly List<Edge> Edges = new();
    public readonly Dictionary<string, User> Users = new();
    public readonly Dictionary<string, StoredFile> Files = new();
    public readonly Dictionary<string, string> Blobs = new();
    public readonly Dictionary<string, JsonObject> Spaces = new();
    /// <summary>The data connectors (apps, feeds) and email archives set up in the workspace, by TaskUID; Kind tells which.</summary>
    public readonly Dictionary<string, JsonObject> Tasks = new();
    public readonly Dictionary<string, JsonObject> Chats = new();
    public readonly Dictionary<string, JsonObject> Assistants = new();
    public JsonObject Settings = new();
    /// <summary>The release notes: the latest version and the entries it presents.</summary>
    public JsonObject Changelog = new();
    public StoredFile Logo;

    public static Store Load(string path)
    {
        var s = new Store();
        var seed = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        foreach (var u in seed["users"]!.AsArray())
        {
            var user = new User
            {
                UID = (string)u["UID"], UserName = (string)u["UserName"], PasswordHash = (string)u["PasswordHash"],
                FirstName = (string)u["FirstName"], LastName = (string)u["LastName"], Email = (string)u["Email"],
                IsAdmin = (bool?)u["IsAdmin"] ?? false
            };
            s.Users[user.UID] = user;
            s.Nodes[user.UID] = new JsonObject
            {
                ["UID"] = user.UID, ["Type"] = "_User", ["Timestamp"] = Now(),
                ["UserName"] = user.UserName, ["FullName"] = $"{user.FirstName} {user.LastName}", ["Email"] = user.Email
            };
        }
        foreach (var n in seed["nodes"]!.AsArray())
        {
            var o = n!.DeepClone().AsObject();
            o["Timestamp"] ??= Now();
            s.Nodes[(string)o["UID"]] = o;
        }
        foreach (var e in seed["edges"]!.AsArray())
            s.Edges.Add(new Edge((string)e[0], (string)e[1], (string)e[2]));
        foreach (var (uid, f) in seed["files"]!.AsObject())
            s.Files[uid] = new StoredFile
            {
                Name = (string)f["Name"], ContentType = (string)f["ContentType"],
                Data = f["Base64"] is { } b ? Convert.FromBase64String((string)b) : Encoding.UTF8.GetBytes((string)f["Text"] ?? ""),
                Transcript = f["Transcript"]?.DeepClone()
            };
        foreach (var sp in seed["spaces"]?.AsArray() ?? new JsonArray())
            s.Spaces[(string)sp["TaskUID"]] = sp.DeepClone().AsObject();
        foreach (var t in seed["tasks"]?.AsArray() ?? new JsonArray()) s.Tasks[(string)t["TaskUID"]] = t.DeepClone().AsObject();
        foreach (var c in seed["chats"]?.AsArray() ?? new JsonArray()) s.Chats[(string)c["UID"]] = c.DeepClone().AsObject();
        foreach (var a in seed["assistants"]?.AsArray() ?? new JsonArray()) s.Assistants[(string)a["UID"]] = a.DeepClone().AsObject();
        s.Settings = seed["settings"]?.DeepClone().AsObject() ?? new JsonObject();
        s.Changelog = seed["changelog"]?.DeepClone().AsObject() ?? new JsonObject();
        return s;
    }

    public static string Now() => DateTimeOffset.UtcNow.ToString("o");

    const string Base62 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
    public static string NewUID()
    {
        var bytes = RandomNumberGenerator.GetBytes(22);
        var sb = new StringBuilder(22);
        foreach (var b in bytes) sb.Append(Base62[b % 62]);
        return sb.ToString();
    }

    public static string HashPassword(string password, byte[] salt = null)
    {
        salt ??= RandomNumberGenerator.GetBytes(16);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
        return $"pbkdf2-sha256$100000${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
    }

    public static bool CheckPassword(string password, string stored)
    {
        var parts = (stored ?? "").Split('$');
        if (parts.Length != 4 || password == null) return false;
        var salt = Convert.FromBase64String(parts[2]);
        var expected = Convert.FromBase64String(parts[3]);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, int.Parse(parts[1]), HashAlgorithmName.SHA256, expected.Length);
        return CryptographicOperations.FixedTimeEquals(hash, expected);
    }

    public User FindUser(string userName) =>
        Users.Values.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase)
                                      || string.Equals(u.Email, userName, StringComparison.OrdinalIgnoreCase));

    public JsonObject Node(string uid) { lock (Gate) return uid != null && Nodes.TryGetValue(uid, out var n) ? n : null; }

    public JsonObject AddNode(string type, JsonObject fields, string uid = null)
    {
        fields["UID"] = uid ?? NewUID();
        fields["Type"] = type;
        fields["Timestamp"] = Now();
        lock (Gate) Nodes[(string)fields["UID"]] = fields;
        return fields;
    }

    public bool DeleteNode(string uid)
    {
        lock (Gate)
        {
            Edges.RemoveAll(e => e.From == uid || e.To == uid);
            Files.Remove(uid);
            return Nodes.Remove(uid);
        }
    }

    public void Link(string from, string to, string type, string back = null)
    {
        lock (Gate)
        {
            if (!Edges.Contains(new Edge(from, to, type))) Edges.Add(new Edge(from, to, type));
            if (back != null && !Edges.Contains(new Edge(to, from, back))) Edges.Add(new Edge(to, from, back));
        }
    }

    /// <summary>Removes the edges between a and b; with a type, only a→b of that type and b→a of the back type.</summary>
    public void Unlink(string a, string b, string type = null, string back = null)
    {
        lock (Gate)
            Edges.RemoveAll(e => (e.From == a && e.To == b && (type == null || e.Type == type)) || (e.From == b && e.To == a && (type == null || e.Type == back)));
    }

    /// <summary>Edges leaving uid (both directions are stored as edges of their own), optionally only of some edge types.</summary>
    public List<Edge> EdgesOf(string uid, ICollection<string> edgeTypes = null)
    {
        lock (Gate) return Edges.Where(e => e.From == uid && (edgeTypes == null || edgeTypes.Count == 0 || edgeTypes.Contains(e.Type))).ToList();
    }

    public List<JsonObject> Neighbors(string uid, ICollection<string> nodeTypes = null, ICollection<string> edgeTypes = null)
    {
        lock (Gate)
            return EdgesOf(uid, edgeTypes).Select(e => Nodes.GetValueOrDefault(e.To)).Where(n => n != null)
                .Where(n => nodeTypes == null || nodeTypes.Count == 0 || nodeTypes.Contains((string)n["Type"])).Distinct().ToList();
    }

    /// <summary>Runs a graph walk as the client's Query sends it: StartUIDs (nodes, or ids with edges such as a mail draft's), then Steps of Out / Take / TakeAll / Union.</summary>
    public List<string> Walk(JsonNode query)
    {
        var current = (query?["StartUIDs"] as JsonArray ?? new JsonArray()).Select(u => (string)u).Where(u => u != null && (Nodes.ContainsKey(u) || Edges.Any(e => e.From == u))).Distinct().ToList();
        foreach (var step in query?["Steps"] as JsonArray ?? new JsonArray())
        {
            switch ((string)step["Op"])
            {
                case "Out":
                    var nodeTypes = (step["NodeTypes"] as JsonArray)?.Select(t => (string)t).ToList();
                    var edgeTypes = (step["EdgeTypes"] as JsonArray)?.Select(t => (string)t).ToList();
                    current = current.SelectMany(u => Neighbors(u, nodeTypes, edgeTypes)).Select(n => (string)n["UID"]).Distinct().ToList();
                    break;
                case "Take": current = current.Take((int?)step["Count"] ?? int.MaxValue).ToList(); break;
                case "Union": current = current.Union(Walk(step["Other"])).ToList(); break;
            }
        }
        return current;
    }

    public List<JsonObject> OfType(string type) { lock (Gate) return Nodes.Values.Where(n => (string)n["Type"] == type).ToList(); }

    /// <summary>Plain matching: every word of the query is a substring of some string field of the node (or, withContent, of its file's text).</summary>
    public bool Matches(JsonObject node, string query, bool withContent = true)
    {
        if (string.IsNullOrWhiteSpace(query) || query.Trim() == "*") return true;
        var text = string.Join(" ", node.Where(kv => kv.Key != "UID" && kv.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String)
                                         .Select(kv => (string)kv.Value)) + (withContent ? " " + TextOf((string)node["UID"]) : "");
        return query.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .All(w => text.Contains(w.Trim('"', '*'), StringComparison.OrdinalIgnoreCase));
    }

    public List<JsonObject> Search(string query, ICollection<string> types = null)
    {
        lock (Gate)
            return Nodes.Values.Where(n => types == null || types.Count == 0 || types.Contains((string)n["Type"]))
                .Where(n => Matches(n, query)).OrderByDescending(n => (string)n["Timestamp"]).ToList();
    }

    /// <summary>The text content of a stored file: text (plain, markdown, code, mail) as it is, the strings drawn in a PDF; empty otherwise.</summary>
    public string TextOf(string uid)
    {
        StoredFile f;
        lock (Gate) if (uid == null || !Files.TryGetValue(uid, out f)) return "";
        if (IsText(f.ContentType)) return Encoding.UTF8.GetString(f.Data);
        if (f.ContentType == "application/pdf")
            return string.Join("\n", System.Text.RegularExpressions.Regex.Matches(Encoding.Latin1.GetString(f.Data), @"\((.*?)\)\s*Tj").Select(m => m.Groups[1].Value));
        return "";
    }

    public static bool IsText(string contentType) => contentType != null && (contentType.StartsWith("text/") || contentType.StartsWith("message/") || contentType is "application/json" or "application/xml");

    /// <summary>The text a node is shown by: the first of the usual label fields that is set.</summary>
    public static string Label(JsonObject n)
    {
        foreach (var f in new[] { "Name", "Title", "Summary", "Subject", "FullName", "OriginalName", "Query", "Text", "UserName", "DisplayName" })
            if (n[f] is JsonValue v && v.GetValueKind() == JsonValueKind.String && !string.IsNullOrWhiteSpace((string)v)) return (string)v;
        return (string)n["UID"];
    }
}
