// Stand-in for the workspace server: start-up, the built front end as static files, /api and the websocket.
using System.Reflection;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using WorkspaceServer;

var projectDir = typeof(Store).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "ProjectDir")?.Value;
var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = projectDir != null && Directory.Exists(projectDir) ? projectDir : Directory.GetCurrentDirectory()
});
var port = builder.Configuration.GetValue("Port", 5099);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Services.ConfigureHttpJsonOptions(o => { o.SerializerOptions.PropertyNamingPolicy = null; o.SerializerOptions.DictionaryKeyPolicy = null; });

var root = builder.Environment.ContentRootPath;
string Resolve(string p) => Path.GetFullPath(Path.Combine(root, p));
var repo = Resolve("../..");
var store = Store.Load(Resolve(builder.Configuration["Seed"] ?? "seed.json"));
// --OOBECompleted false starts a workspace whose first-run setup is still to be done.
if (builder.Configuration["OOBECompleted"] is { } oobe) store.Settings["OOBECompleted"] = bool.Parse(oobe);
builder.Services.AddSingleton(store);

var app = builder.Build();
app.UseWebSockets();

var types = new FileExtensionContentTypeProvider();
types.Mappings[".wasm"] = "application/wasm";
types.Mappings[".dat"] = "application/octet-stream";
types.Mappings[".blat"] = "application/octet-stream";
types.Mappings[".pdb"] = "application/octet-stream";
types.Mappings[".map"] = "application/json";
types.Mappings[".mjs"] = "text/javascript";
types.Mappings[".js"] = "text/javascript";
void NoCache(HttpResponse r) { r.Headers.CacheControl = "no-store, no-cache, must-revalidate"; r.Headers.Pragma = "no-cache"; }

void ServeDir(string requestPath, string dir)
{
    if (!Directory.Exists(dir)) { Console.WriteLine($"Not found (serves nothing): {dir}"); return; }
    app.UseStaticFiles(new StaticFileOptions
    {
        RequestPath = requestPath,
        FileProvider = new PhysicalFileProvider(dir),
        ContentTypeProvider = types,
        ServeUnknownFileTypes = true,
        OnPrepareResponse = c => NoCache(c.Context.Response)
    });
}

IResult SendFile(HttpContext ctx, string path)
{
    if (!File.Exists(path)) return Results.NotFound();
    NoCache(ctx.Response);
    types.TryGetContentType(path, out var ct);
    return Results.File(path, ct ?? "application/octet-stream", enableRangeProcessing: true);
}

var wwwroot = Resolve(Path.Combine(repo, "src/wwwroot"));
// The page, with MSKNAME set to the workspace's name once one is stored (the front end keeps its storage under it).
IResult Page(HttpContext ctx, string before = "")
{
    NoCache(ctx.Response);
    var html = File.ReadAllText(Path.Combine(wwwroot, "index.html"));
    string name; lock (store.Gate) name = (string)store.Settings["AppName"];
    if (name != null) before = $"<script>var MSKNAME = {System.Text.Json.JsonSerializer.Serialize(name)};</script>\n    " + before;
    return Results.Content(html.Replace("<script src=\"./h5.js\"></script>", before + "<script src=\"./h5.js\"></script>"), "text/html");
}
app.MapGet("/", (HttpContext ctx) => Page(ctx));
app.MapGet("/index.html", (HttpContext ctx) => Page(ctx));
// The desktop app: the same page with the desktop shell stand-in's preload script ahead of the front end.
app.MapGet("/desktop.html", (HttpContext ctx) => Page(ctx, "<script src=\"./desktop-shell.js\"></script>\n    "));
app.MapGet("/desktop-shell.js", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "stubs/DesktopShell/desktop-shell.js")));
app.MapGet("/h5.js", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "stubs/H5/h5.js")));
// The admin package stand-in's scripts, at the address AdminBridge loads them from.
app.MapGet("/Mosaik.FrontEnd.Admin.min.js", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "stubs/AdminPackage/Mosaik.FrontEnd.Admin.min.js")));
app.MapGet("/Mosaik.FrontEnd.Admin.meta.min.js", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "stubs/AdminPackage/Mosaik.FrontEnd.Admin.meta.min.js")));
app.MapGet("/tesserae.css", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "stubs/Tesserae/tesserae.css")));
app.MapGet("/Emoji.css", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "stubs/Tesserae/Emoji.css")));
// The pdf viewer points the pdf.js worker at ./pdf.worker.mjs.
app.MapGet("/pdf.worker.mjs", (HttpContext ctx) => SendFile(ctx, Path.Combine(repo, "node_modules/pdfjs-dist/build/pdf.worker.min.mjs")));
// Looked up per request, so a front end built (or npm packages installed) after start are served too.
void ServeTree(string prefix, string dir) => app.MapGet(prefix + "/{**path}", (HttpContext ctx, string path) =>
{
    var file = Path.GetFullPath(Path.Combine(dir, path ?? ""));
    return file.StartsWith(dir + Path.DirectorySeparatorChar) ? SendFile(ctx, file) : Results.NotFound();
});
var frontEnd = Resolve(builder.Configuration["FrontEndBuild"] ?? "../../src/bin/Debug/net10.0/wwwroot");
// A debug build leaves some _framework files (e.g. from packages) where its static web assets manifest says.
app.MapGet("/_framework/{**path}", (HttpContext ctx, string path) =>
{
    var file = Path.GetFullPath(Path.Combine(frontEnd, "_framework", path ?? ""));
    if (file.StartsWith(frontEnd + Path.DirectorySeparatorChar) && File.Exists(file)) return SendFile(ctx, file);
    var manifest = Directory.Exists(Path.GetDirectoryName(frontEnd)) ? Directory.GetFiles(Path.GetDirectoryName(frontEnd)!, "*.staticwebassets.runtime.json").FirstOrDefault() : null;
    if (manifest == null) return Results.NotFound();
    var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(manifest));
    var at = json?["Root"];
    foreach (var part in ("_framework/" + path).Split('/')) at = at?["Children"]?[part];
    var asset = at?["Asset"];
    return asset == null ? Results.NotFound() : SendFile(ctx, Path.Combine((string)json["ContentRoots"]![(int)asset["ContentRootIndex"]!]!, (string)asset["SubPath"]!));
});
ServeTree("/node_modules", Path.Combine(repo, "node_modules"));
ServeDir("", wwwroot);

// Missing art under /assets is a blank placeholder of the asked kind.
app.MapGet("/assets/{**path}", (HttpContext ctx, string path) =>
{
    var file = Path.GetFullPath(Path.Combine(wwwroot, "assets", path));
    if (file.StartsWith(wwwroot) && File.Exists(file)) return SendFile(ctx, file);
    NoCache(ctx.Response);
    var ext = Path.GetExtension(path).ToLowerInvariant();
    if (ext == ".svg") return Results.Text("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1\" height=\"1\"/>", "image/svg+xml");
    if (ext is ".png" or ".gif" or ".jpg" or ".jpeg" or ".ico" or ".webp" or ".bmp") return Results.File(Placeholder.Png, "image/png");
    return Results.NotFound();
});

app.Map("/api/ws", Socket.Accept);
Endpoints.MapAll(app.MapGroup("/api"), store);

// Anything else under /api is not answered; it is logged so it can be added.
app.Map("/api/{**rest}", (HttpContext ctx) =>
{
    Console.WriteLine($"Unhandled: {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
    ctx.Response.Headers["X-Unhandled"] = "1";
    return Results.NotFound();
});

var desktop = builder.Configuration.GetValue("Desktop", false);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine(desktop ? $"Open http://127.0.0.1:{port}/desktop.html (the desktop app, in the desktop shell stand-in)" : $"Open http://127.0.0.1:{port}/"));
app.Run();
