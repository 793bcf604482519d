using System.Net.Http;

namespace APP.Utility;

public static class WebBoy
{
    private static readonly HttpClient Client = new();

    /// <returns>the image, or null if the download fails</returns>
    public static async Task<Bitmap?> DownloadImage(string url)
    {
        try
        {
            byte[] data = await Client.GetByteArrayAsync(url);
            // The stream stays open, as a Bitmap needs it for its whole life.
            return new Bitmap(new MemoryStream(data));
        }
        catch (Exception ex)
        {
            LogBoy.AddToLog($"Downloading {url} failed: {ex.Message}");
            return null;
        }
    }
}
