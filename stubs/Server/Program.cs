/*
 * Stand-in for the school board's server and QuameRio's update server, run on this machine with
 * https under the host names QuameRio uses (../start.sh sets up the certificate and hosts entries).
 * The board reads its staff from board.json and keeps the notifications people add in
 * run/notifications.json. The update server offers the newest releases/QuameRio-Setup-VERSION.exe,
 * signed with update-private-key.pem, whose public half QuameRio embeds.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var root = app.Environment.ContentRootPath;
var board = JsonSerializer.Deserialize<Board>(File.ReadAllText(Path.Combine(root, "board.json")), json)!;
var saved = Path.Combine(root, "run", "notifications.json");
var notifications = File.Exists(saved) ? JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(saved), json)! : [];
var sessions = new ConcurrentDictionary<string, Session>();
using var signingKey = RSA.Create();
signingKey.ImportFromPem(File.ReadAllText(Path.Combine(root, "update-private-key.pem")));

Staff? SignedIn(HttpRequest request) =>
    request.Cookies["session"] is { } token && sessions.TryGetValue(token, out var session) && session.Expires > DateTimeOffset.UtcNow ? session.Staff : null;

object Shown(Item item) => new { id = item.Id.ToString(), kind = item.Kind, title = item.Title, body = item.Body, url = item.Kind == "school_broadcast" ? "/?view=broadcasts" : "/?view=classroom", createdAt = item.CreatedAt };

app.MapGet("/signin", (string? staff, HttpResponse response) =>
{
    var member = board.Staff.FirstOrDefault(x => x.Id == staff);
    if (member is null) return Results.Text("Sign in by opening /signin?staff=ID with one of these staff IDs:\n" + string.Join("\n", board.Staff.Select(x => $"{x.Id}: {x.Name}, {x.Role} at school {x.SchoolId}")));
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    sessions[token] = new(member, DateTimeOffset.UtcNow.AddMinutes(board.SessionMinutes));
    response.Cookies.Append("session", token, new() { Secure = true, HttpOnly = true, Expires = sessions[token].Expires });
    return Results.Redirect("/");
});

app.MapGet("/logout", (HttpRequest request, HttpResponse response) =>
{
    if (request.Cookies["session"] is { } token) sessions.TryRemove(token, out _);
    response.Cookies.Delete("session");
    return Results.Text("Signed out. Open /signin to sign in again.");
});

// The board: who is signed in, the message the page posts about them, and the notifications of
// the chosen view with the message the page posts once they are shown.
app.MapGet("/", (string? view, HttpRequest request) =>
{
    if (SignedIn(request) is not { } staff) return Results.Redirect("/signin");
    var page = new StringBuilder($"Dismissal board: {staff.Name}, {staff.Role} at school {staff.SchoolId}\n\nThis page posts:\n");
    page.AppendLine(JsonSerializer.Serialize(new { type = "quamerio.context", role = staff.Role, schoolId = staff.SchoolId, staffId = staff.Id, classroomIds = staff.ClassroomIds }));
    List<Item> shown;
    lock (notifications) shown = notifications.Where(x => x.SchoolId == staff.SchoolId && (view == "broadcasts" ? x.ClassroomId is null : x.ClassroomId is not null && staff.ClassroomIds.Contains(x.ClassroomId))).ToList();
    page.AppendLine(view == "broadcasts"
        ? JsonSerializer.Serialize(new { type = "quamerio.broadcasts-acknowledged", schoolId = staff.SchoolId, staffId = staff.Id, ids = shown.Select(x => x.Id.ToString()) })
        : JsonSerializer.Serialize(new { type = "quamerio.notifications-viewed", schoolId = staff.SchoolId, staffId = staff.Id, snapshotAt = DateTimeOffset.UtcNow }));
    page.AppendLine(view == "broadcasts" ? "\nSchool broadcasts:" : "\nClassroom notifications:");
    foreach (var item in shown) page.AppendLine($"{item.CreatedAt:u}  {item.ClassroomId ?? "school"}  {item.Title}: {item.Body}");
    return Results.Text(page.ToString());
});

// The feed QuameRio polls: the signed-in school's items after the cursor, for the requested
// classrooms the staff member watches and, with broadcasts=1, the school's broadcasts.
app.MapGet("/api/desktop/notifications", (string? schoolId, string[] classroom, string? broadcasts, long? after, HttpRequest request) =>
{
    if (SignedIn(request) is not { } staff) return Results.Unauthorized();
    if (schoolId != staff.SchoolId) return Results.StatusCode(StatusCodes.Status403Forbidden);
    lock (notifications)
    {
        var items = notifications.Where(x => x.SchoolId == staff.SchoolId && x.Id > (after ?? 0) &&
            (x.ClassroomId is null ? broadcasts == "1" : classroom.Contains(x.ClassroomId) && staff.ClassroomIds.Contains(x.ClassroomId)));
        return Results.Json(new { identity = $"board:{staff.SchoolId}:{staff.Id}", cursor = notifications.Select(x => x.Id).Append(after ?? 0).Max(), notifications = items.Select(Shown) });
    }
});

// A person adds a notification: without a classroom it is a broadcast to the whole school.
app.MapPost("/api/notifications", (NewItem added) =>
{
    lock (notifications)
    {
        var item = new Item(notifications.Count + 1, added.SchoolId, added.ClassroomId, added.ClassroomId is null ? "school_broadcast" : "transportation_change", added.Title, added.Body, DateTimeOffset.UtcNow);
        notifications.Add(item);
        File.WriteAllText(saved, JsonSerializer.Serialize(notifications, json));
        return Results.Json(Shown(item));
    }
});

// Updates: each installer in releases/ is described by its version, address and SHA-256, signed
// with RSA-PSS over "version\nurl\nsha256".
var releases = Path.Combine(root, "releases");
string Installer(string version) => Path.Combine(releases, $"QuameRio-Setup-{version}.exe");

IResult Describe(string version)
{
    if (!File.Exists(Installer(version))) return Results.NotFound();
    var url = $"https://app.example/api/desktop/releases/QuameRio-Setup-{version}.exe";
    using var file = File.OpenRead(Installer(version));
    var sha256 = Convert.ToHexStringLower(SHA256.HashData(file));
    var signature = signingKey.SignData(Encoding.UTF8.GetBytes($"{version}\n{url}\n{sha256}"), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
    return Results.Json(new { version, url, sha256, signature = Convert.ToBase64String(signature) });
}

app.MapGet("/api/desktop/releases/stable.json", () =>
{
    var versions = Directory.Exists(releases) ? Directory.GetFiles(releases, "QuameRio-Setup-*.exe") : [];
    var newest = versions.Select(x => Path.GetFileNameWithoutExtension(x)["QuameRio-Setup-".Length..]).Where(x => Version.TryParse(x, out _)).MaxBy(Version.Parse);
    return newest is null ? Results.NotFound() : Describe(newest);
});
app.MapGet("/windows/{version}.json", (string version) => Describe(version));
app.MapGet("/api/desktop/releases/QuameRio-Setup-{version}.exe", (string version) =>
    File.Exists(Installer(version)) ? Results.File(Installer(version), "application/vnd.microsoft.portable-executable") : Results.NotFound());

app.Run();

record Staff(string Id, string Name, string SchoolId, string Role, string[] ClassroomIds);
record Board(int SessionMinutes, Staff[] Staff);
record Session(Staff Staff, DateTimeOffset Expires);
record Item(long Id, string SchoolId, string? ClassroomId, string Kind, string Title, string Body, DateTimeOffset CreatedAt);
record NewItem(string SchoolId, string? ClassroomId, string Title, string Body);
