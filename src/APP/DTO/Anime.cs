namespace APP.DTO;

public class Anime
{
    public string Title { get; set; } = "";

    /// <summary>URL of the large cover image.</summary>
    public string ImageLarge { get; set; } = "";
}
