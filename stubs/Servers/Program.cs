// Stand-ins for the maker's three servers, on the Local profile's addresses of this machine:
// - sign-in service, https://localhost:44356 (/wx/...): plain stand-in; its licence key activation always refuses;
// - algorithm server, wss://localhost:44316/imgmanalgo: drives the client's own image commands; its Authorize always refuses;
// - export daemon, https://localhost:44364/: keeps the uploaded files in memory and serves them back.
// Arguments: the certificate and key (PEM) for localhost.
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.StaticFiles;
using VidSeg.StandIns;

const int AuthPort = 44356, AlgorithmPort = 44316, ExportPort = 44364;
var certificate = X509Certificate2.CreateFromPemFile(args[0], args[1]);

var builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    foreach (var port in new[] { AuthPort, AlgorithmPort, ExportPort })
        kestrel.ListenLocalhost(port, listen => listen.UseHttps(certificate));
});
var app = builder.Build();
app.UseWebSockets();

// Sign-in: login token (of a QR code) -> issued; session token -> when the session began.
var logins = new ConcurrentDictionary<string, bool>();
var sessions = new ConcurrentDictionary<string, DateTime>();
var auth = $"*:{AuthPort}";
app.MapPost("/wx/login_qr", () =>
{
    var token = Guid.NewGuid().ToString("N");
    logins[token] = true;
    return Results.Json(new { url = $"https://localhost:{AuthPort}/wx/qr/{token}", token });
}).RequireHost(auth);
app.MapGet("/wx/login_status", (string? token) =>
{
    if (token == null || !logins.ContainsKey(token))
        return Results.StatusCode(StatusCodes.Status410Gone);
    var session = Guid.NewGuid().ToString("N");
    sessions[session] = DateTime.UtcNow;
    return Results.Json(new { isLoggedIn = true, token = session });
}).RequireHost(auth);
// The session's user; expire is the moment the session began: it grants no paid time.
app.MapGet("/wx/user_info", (string? token) => token != null && sessions.TryGetValue(token, out var began)
    ? Results.Json(new { name = "VidSeg user", head = "", used = 0, locked = false, expire = began })
    : Results.StatusCode(StatusCodes.Status401Unauthorized)).RequireHost(auth);
// Licence server: always refuses.
app.MapGet("/wx/key", () => Results.Json(new { reason = "key not found", code = "200" }, statusCode: StatusCodes.Status400BadRequest))
    .RequireHost(auth);

// Algorithm server.
app.Map("/imgmanalgo", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    await new AlgorithmSession(socket).RunAsync();
}).RequireHost($"*:{AlgorithmPort}");

// Export daemon: export id -> file name -> content.
var exports = new ConcurrentDictionary<string, ConcurrentDictionary<string, byte[]>>();
var export = $"*:{ExportPort}";
app.MapPost("/prepare", (string? token, string? hwid) =>
{
    if (token == null || !sessions.ContainsKey(token))
        return Results.StatusCode(StatusCodes.Status401Unauthorized);
    var id = Guid.NewGuid().ToString("N");
    exports[id] = new ConcurrentDictionary<string, byte[]>();
    return Results.Json(new { Id = id, Uri = $"https://localhost:{ExportPort}/export/{id}" });
}).RequireHost(export);
app.MapPost("/upload", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null || !exports.TryGetValue(form["id"].ToString(), out var files))
        return Results.StatusCode(StatusCodes.Status400BadRequest);
    using var content = new MemoryStream();
    await file.CopyToAsync(content);
    files[file.FileName] = content.ToArray();
    return Results.Ok();
}).RequireHost(export).DisableAntiforgery();
var contentTypes = new FileExtensionContentTypeProvider();
app.MapGet("/export/{id}/{file}", (string id, string file) =>
    exports.TryGetValue(id, out var files) && files.TryGetValue(file, out var content)
        ? Results.File(content, contentTypes.TryGetContentType(file, out var type) ? type : "application/octet-stream")
        : Results.NotFound()).RequireHost(export);

app.Run();
