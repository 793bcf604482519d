// Stand-in for APP's own backend server, which can't be had here. It serves what APP asks for: the users
// (without secrets), the login check, registering, the current season and the images. Its data comes from
// data.json; users registered while it runs are kept in memory only.
using System.Collections.Concurrent;
using System.Text.Json;

WebApplication app = WebApplication.Create(args);
string dir = AppContext.BaseDirectory;
Data data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(dir, "data.json")), JsonSerializerOptions.Web)!;
var users = new ConcurrentDictionary<string, StubUser>(data.Users.ToDictionary(u => u.Username));

string Image(HttpRequest request, string file) => $"{request.Scheme}://{request.Host}/images/{file}";
object Public(HttpRequest request, StubUser u) => new
{
    u.Username,
    Url = u.Url ?? $"{request.Scheme}://{request.Host}/users/{Uri.EscapeDataString(u.Username)}",
    ImageUrl = Image(request, u.Image),
    u.MalId,
    u.LastOnline,
    u.Location,
    u.Joined
};

app.MapGet("/users", (HttpRequest request) => users.Values.Select(u => Public(request, u)));
app.MapGet("/users/{name}", (string name, HttpRequest request) =>
    users.TryGetValue(name, out StubUser? u) ? Results.Ok(Public(request, u)) : Results.NotFound());
app.MapPost("/auth", (Login login) =>
    users.TryGetValue(login.Username, out StubUser? u) && u.Secret == login.Secret ? Results.Ok() : Results.Unauthorized());
app.MapPost("/register", (Login login) =>
    users.TryAdd(login.Username, new StubUser(login.Username, login.Secret, null, "user.png", null, null, null, DateTime.Now))
        ? Results.Ok() : Results.Conflict());
app.MapGet("/season", (HttpRequest request) => data.Season.Select(a => new { a.Title, ImageLarge = Image(request, a.Image) }));
app.MapGet("/images/{file}", (string file) =>
{
    string path = Path.Combine(dir, "images", Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
});
app.Run(app.Configuration["urls"] ?? "http://localhost:5080");

record Login(string Username, string Secret);
record StubUser(string Username, string Secret, string? Url, string Image, int? MalId, DateTime? LastOnline, string? Location, DateTime? Joined);
record StubAnime(string Title, string Image);
record Data(List<StubUser> Users, List<StubAnime> Season);
