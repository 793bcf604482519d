/*
 * Holds a username and secret, which RegisterWin saves as the login.
 */
namespace APP.DTO;

public class Auth
{
    public string Username { get; set; } = "";
    public string Secret { get; set; } = "";
}
