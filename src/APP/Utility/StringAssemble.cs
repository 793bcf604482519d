using APP.DTO;

namespace APP.Utility;

/// <summary>
/// The two labels beside each other on the user tab: the field names and their values, line for line.
/// A field the user doesn't have is left out of both.
/// </summary>
public static class StringAssemble
{
    public static string UserInfo(User user) => string.Join(Environment.NewLine, Fields(user).Select(f => f.Label));

    public static string UserData(User user) => string.Join(Environment.NewLine, Fields(user).Select(f => f.Value));

    private static IEnumerable<(string Label, string? Value)> Fields(User user) =>
        new (string Label, string? Value)[]
        {
            ("MAL ID:", user.MalId?.ToString()),
            ("Last online:", user.LastOnline?.ToString("dd.MM.yyyy HH:mm")),
            ("Location:", user.Location),
            ("Joined:", user.Joined?.ToString("dd.MM.yyyy"))
        }.Where(f => !string.IsNullOrWhiteSpace(f.Value));
}
