using System.Configuration;
using System.Net.Http;
using System.Net.Http.Json;
using APP.DTO;

namespace APP.Utility;

/// <summary>
/// Talks JSON over HTTP with the backend. A failed request is logged and gives null or false.
/// </summary>
public static class BackendComms
{
    private static readonly HttpClient Client = new();

    /// <summary>The backend's address, from the setting BackendUrl in App.config.</summary>
    public static string BaseUrl { get; set; } = ConfigurationManager.AppSettings["BackendUrl"];

    /// <returns>all registered users</returns>
    public static Task<List<User>?> GetUser() => Get<List<User>>("users");

    public static Task<User?> GetUser(string? username) => Get<User>("users/" + Uri.EscapeDataString(username ?? ""));

    public static Task<List<Anime>?> GetSeason() => Get<List<Anime>>("season");

    /// <returns>true if the secret is right</returns>
    public static Task<bool> Auth(string username, string secret) => Post("auth", username, secret);

    /// <returns>true if the user was registered; false if the name is taken</returns>
    public static Task<bool> Register(string username, string secret) => Post("register", username, secret);

    private static async Task<T?> Get<T>(string path) where T : class
    {
        try
        {
            T? result = await Client.GetFromJsonAsync<T>(BaseUrl + path);
            LogBoy.AddToLog("GET " + path);
            return result;
        }
        catch (Exception ex)
        {
            LogBoy.AddToLog($"GET {path} failed: {ex.Message}");
            return null;
        }
    }

    private static async Task<bool> Post(string path, string username, string secret)
    {
        try
        {
            var auth = new Auth() { Username = username, Secret = secret };
            using HttpResponseMessage response = await Client.PostAsJsonAsync(BaseUrl + path, auth);
            LogBoy.AddToLog($"POST {path} {username}: {(int)response.StatusCode} {response.StatusCode}");
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            LogBoy.AddToLog($"POST {path} failed: {ex.Message}");
            return false;
        }
    }
}
