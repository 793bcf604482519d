/*
 * Profile data for one user; every field except Username may be null, and the user tab leaves
 * missing ones out.
 */
namespace APP.DTO;

public class User
{
    public string Username { get; set; } = "";
    public string? Url { get; set; }
    public string? ImageUrl { get; set; }
    public int? MalId { get; set; }
    public DateTime? LastOnline { get; set; }
    public string? Location { get; set; }
    public DateTime? Joined { get; set; }
}
