using System.Text.Json;
using APP.DTO;

namespace APP.Utility;

/// <summary>
/// Keeps the login as JSON in a file beside the program.
/// </summary>
public static class SaveBoy
{
    private static readonly string AuthFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "auth.json");

    /// <returns>the saved login, or null if none is saved or it can't be read</returns>
    public static async Task<Auth?> ReadAuth()
    {
        if (!File.Exists(AuthFile))
        {
            return null;
        }

        try
        {
            using FileStream stream = File.OpenRead(AuthFile);
            return await JsonSerializer.DeserializeAsync<Auth>(stream);
        }
        catch (Exception ex)
        {
            LogBoy.AddToLog("Reading the saved login failed: " + ex.Message);
            return null;
        }
    }

    public static async Task SaveAuth(Auth auth)
    {
        using (FileStream stream = File.Create(AuthFile))
        {
            await JsonSerializer.SerializeAsync(stream, auth);
        }
        LogBoy.AddToLog("Saved the login of " + auth.Username);
    }

    public static void DeleteAuth()
    {
        File.Delete(AuthFile);
        LogBoy.AddToLog("Deleted the saved login");
    }
}
