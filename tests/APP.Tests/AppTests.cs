/*
 * Drives the real Main window and RegisterWin through their named controls and checks the texts
 * shown, the saved login and the log. The saved login is shared between tests, so tests that
 * depend on it clear it first, either directly or through Start. Expected names, profile values
 * and season titles come from the data the backend serves.
 */
using System.Reflection;
using APP.DTO;
using APP.Utility;
using Xunit;
using static APP.Tests.Ui;

namespace APP.Tests;

public class AppTests : IClassFixture<Backend>
{
    /// <summary>
    /// A login the backend accepts; the profile values expected below belong to this user.
    /// </summary>
    private static readonly Auth Hanako = new() { Username = "Hanako", Secret = "sakura" };

    /// <summary>Opens the main window with that login saved and waits until its season list is loaded.</summary>
    private static Main Start(Auth? saved)
    {
        // Clears any login an earlier test saved, so a null argument really starts logged out.
        SaveBoy.DeleteAuth();
        if (saved != null)
        {
            // Task.Run keeps the save's continuations off this blocked thread, and Wait makes sure
            // the login is written before Main is created.
            Task.Run(() => SaveBoy.SaveAuth(saved)).Wait();
        }
        var main = new Main();
        main.Show();
        // A set image list is the sign that the season load has finished.
        Until(() => Get<ListView>(main, "listViewSeason").LargeImageList != null);
        return main;
    }

    private static void AssertUserShown(Main main, string username)
    {
        Until(() => Get<Label>(main, "userLabel").Visible);
        Assert.Equal(username, Get<TabPage>(main, "tabUser").Text);
        Assert.Equal(username, Get<Label>(main, "userLabel").Text);
        Assert.False(Menu(main, "loginToolStripMenuItem").Visible);
    }

    /// <summary>
    /// Joins a multi-line label with pipes so a whole block compares as one string; for example,
    /// lines A and B give "A|B".
    /// </summary>
    private static string Lines(Main main, string label) => Get<Label>(main, label).Text.Replace(Environment.NewLine, "|");

    [Fact]
    public void Start_OpensMainWindowWithTabsAndMenus() => Run(() =>
    {
        Main main = Start(null);
        Assert.Equal("APP - Anime plan program", main.Text);
        Assert.NotNull(main.Icon);
        Assert.Equal(new[] { "YOURNAME", "Season", "Suchen" }, Get<TabControl>(main, "tabControl").TabPages.Cast<TabPage>().Select(t => t.Text));
        Assert.True(Menu(main, "loginToolStripMenuItem").Visible);
    });

    [Fact]
    public void Season_ShowsEachAnimeWithItsCover_OrAnErrorWhenUnreachable() => Run(() =>
    {
        // The expected season is fetched first, so the list is checked against the backend's data
        // and not against fixed titles.
        List<Anime> season = Off(BackendComms.GetSeason)!;
        ListView list = Get<ListView>(Start(null), "listViewSeason");
        Assert.Equal(season.Select(a => a.Title), list.Items.Cast<ListViewItem>().Select(i => i.Text));
        Assert.Equal(season.Count, list.LargeImageList.Images.Count);

        string url = BackendComms.BaseUrl;
        // Points the client at an address with no listener, so the season request fails.
        BackendComms.BaseUrl = "http://127.0.0.1:9/";
        List<string> errors = Dialogs();
        var main = new Main();
        main.Show();
        Until(() => errors.Count > 0);
        // The address is restored as soon as the error appears, before the asserts can throw.
        BackendComms.BaseUrl = url;
        Assert.Equal(new[] { "Fehler beim Season abrufen" }, errors);
        Assert.Empty(Get<ListView>(main, "listViewSeason").Items);
    });

    [Fact]
    public void SavedLogin_KnownUser_FillsUserTab() => Run(() =>
    {
        Main main = Start(Hanako);
        AssertUserShown(main, "Hanako");
        Assert.Equal("https://example.org/profile/Hanako", Get<LinkLabel>(main, "userLinkLabel").Text);
        Assert.Equal("MAL ID:|Last online:|Location:|Joined:", Lines(main, "userLabelInfo"));
        Assert.Equal("4711|13.12.2026 21:30|Berlin|01.04.2019", Lines(main, "userLabelInfoData"));
        Until(() => Get<PictureBox>(main, "userImage").ImageLocation != null);
    });

    [Fact]
    public void SavedLogin_UnknownUserIsDeleted_WrongSecretIsKept() => Run(() =>
    {
        // A saved login whose name the backend does not know is removed at start.
        Start(new Auth() { Username = "Nobody", Secret = "x" });
        Assert.Null(Off(SaveBoy.ReadAuth));

        // A known name with a wrong secret keeps the saved login and leaves the login menu
        // visible.
        Main main = Start(new Auth() { Username = "Hanako", Secret = "wrong" });
        Assert.Equal("wrong", Off(SaveBoy.ReadAuth)!.Secret);
        Assert.True(Menu(main, "loginToolStripMenuItem").Visible);
    });

    [Fact]
    public void Register_NewUser_FillsUserTabAndLogsInAtNextStart() => Run(() =>
    {
        // A fresh name on each run, so registration never collides with users created earlier.
        string name = "Neu" + Guid.NewGuid().ToString("N");
        Main main = Start(null);
        Dialogs(dialog =>
        {
            Get<TextBox>(dialog, "nameBox").Text = name;
            Get<TextBox>(dialog, "secretBox").Text = "geheim";
            Get<Button>(dialog, "okButton").PerformClick();
        });
        Menu(main, "loginToolStripMenuItem").PerformClick();
        AssertUserShown(main, name);
        // A new user has only a join date, so that is the only info line.
        Assert.Equal("Joined:", Lines(main, "userLabelInfo"));

        // Restarting with the login the dialog saved shows that the registration persisted.
        AssertUserShown(Start(Off(SaveBoy.ReadAuth)), name);
    });

    [Fact]
    public void RegisterWin_RefusesEmptyFieldAndWrongSecret_ThenLogsIn() => Run(() =>
    {
        SaveBoy.DeleteAuth();
        // The prefilled name is in the real user list, so OK takes the login path, not
        // registration.
        var reg = new RegisterWin(new Auth() { Username = "Hanako" }, Off(BackendComms.GetUser)!);
        reg.Show();
        List<string> errors = Dialogs();
        Button ok = Get<Button>(reg, "okButton");
        ok.PerformClick();
        Get<TextBox>(reg, "secretBox").Text = "wrong";
        ok.PerformClick();
        // Both messages are awaited because the second one comes after an asynchronous backend
        // call.
        Until(() => errors.Count == 2);
        Assert.Equal(new[] { "Name und Secret dürfen nicht leer sein", "Falsches Secret" }, errors);
        Assert.True(reg.Cancelled && reg.Visible);
        Assert.Null(Off(SaveBoy.ReadAuth));

        Get<TextBox>(reg, "secretBox").Text = "sakura";
        ok.PerformClick();
        // Cancelled turns false only after SaveAuth, so the new secret can be read right away.
        Until(() => !reg.Cancelled);
        Assert.Equal("sakura", Off(SaveBoy.ReadAuth)!.Secret);
    });

    [Fact]
    public void ProfileLink_OpensUserUrl() => Run(() =>
    {
        LinkLabel link = Get<LinkLabel>(Start(Hanako), "userLinkLabel");
        Until(() => link.Visible);
        TextWriter stderr = Console.Error;
        var written = new StringWriter();
        Console.SetError(written);
        // OnLinkClicked is protected, so reflection raises the click for the first link just as
        // the control would.
        typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        // Mono here has no handler for URLs: the browser's start fails and Main reports that.
        Until(() => written.ToString().Length > 0);
        Console.SetError(stderr);
        Assert.Contains("Cannot find the specified file", written.ToString());
    });

    [Fact]
    public void LogMenu_ShowsLogSoFar() => Run(() =>
    {
        Main main = Start(null);
        string shown = "";
        Dialogs(dialog =>
        {
            shown = Get<RichTextBox>(dialog, "logBox").Text;
            dialog.Close();
        });
        Menu(main, "logToolStripMenuItem").PerformClick();
        // Both lines are logged before the menu click: the startup greeting and the season
        // request.
        Assert.Contains("] Hi", shown);
        Assert.Contains("GET season", shown);
    });

    [Fact]
    public void StringAssemble_LeavesOutMissingFieldsLineForLine()
    {
        // Only MalId and Location are set; the null fields leave no blank lines, and the order is
        // kept.
        var user = new User() { MalId = 7, Location = "Köln" };
        Assert.Equal("MAL ID:" + Environment.NewLine + "Location:", StringAssemble.UserInfo(user));
        Assert.Equal("7" + Environment.NewLine + "Köln", StringAssemble.UserData(user));
    }

    [Fact]
    public async Task SaveBoy_SavesReadsAndDeletesLogin()
    {
        // This test uses the stored login directly, so it overwrites whatever another test saved.
        await SaveBoy.SaveAuth(Hanako);
        Assert.Equal("sakura", (await SaveBoy.ReadAuth())!.Secret);
        SaveBoy.DeleteAuth();
        Assert.Null(await SaveBoy.ReadAuth());
    }
}
