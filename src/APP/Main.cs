/*
 * The main window loads any stored login on start. If the backend's user list lacks that username,
 * the stored login is deleted. Otherwise the login is checked with the backend, and on success the
 * Register menu is hidden and the user tab is filled. The season list loads in every case. _auth
 * and _authSucc carry the login state from the load handler to the menu handlers. The Register
 * menu item opens RegisterWin and the Log menu item opens LogWin.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using APP.DTO;
using APP.Utility;

namespace APP;

public class Main : Form
{
    /// <summary>
    /// Cover images for the season list; each image's position matches the ImageIndex of its
    /// ListViewItem.
    /// </summary>
    private readonly ImageList _imageListSeason;
    private Auth? _auth;
    /// <summary>
    /// True only after the backend accepted the stored login; it turns the Register click into a
    /// no-op.
    /// </summary>
    private bool _authSucc;
    private List<Anime>? _seasonAnime;
    private User? _user;

    private System.ComponentModel.IContainer? components;
    private TabControl tabControl;
    private TabPage tabUser;
    private TabPage tabSeason;
    private TabPage tabAddAnime;
    private MenuStrip menuStrip;
    private ToolStripMenuItem memeToolStripMenuItem;
    private ToolStripMenuItem loginToolStripMenuItem;
    private ListView listViewSeason;
    private PictureBox userImage;
    private Label userLabel;
    private Label userLabelInfo;
    private LinkLabel userLinkLabel;
    private Label userLabelInfoData;
    private ToolStripMenuItem logToolStripMenuItem;


    public Main()
    {
        InitializeComponent();
        _imageListSeason = new ImageList();
        _imageListSeason.ImageSize = new Size(128, 200);
        // The backend calls run in the Load handler, so the constructor itself awaits nothing.
        Load += OnLoadEv;
        LogBoy.AddToLog("Hi");
    }

    private async void OnLoadEv(object? sender, EventArgs e)
    {
        _auth = await SaveBoy.ReadAuth();
        if (_auth != null)
        {
            List<User>? users = await BackendComms.GetUser();
            // A user list that cannot be fetched (null) also deletes the stored login, the same as
            // an unknown username.
            if (users == null || users.All(u => u.Username != _auth.Username))
            {
                SaveBoy.DeleteAuth();
                _auth = null;
            }
            else if (await BackendComms.Auth(_auth.Username, _auth.Secret))
            {
                loginToolStripMenuItem.Visible = false;
                _authSucc = true;
                await UpdateUser();
            }
            else
            {
                // The stored login was rejected but is kept, and the Register item stays visible.
                _authSucc = false;
            }
        }

        // The season list loads whether or not a login exists or succeeded.
        await UpdateSeason();
    }

    private async Task UpdateSeason()
    {
        _seasonAnime = await BackendComms.GetSeason();
        if (_seasonAnime == null)
        {
            ShowError("Fehler beim Season abrufen");
        }
        else
        {
            // count is the index of the image just added; for example, the third anime's cover is
            // image 2 and its item gets ImageIndex 2.
            var count = 0;
            foreach (Anime anime in _seasonAnime)
            {
                // Covers download one after another, and each item appears only once its image has
                // arrived; a cover that fails to download is left blank.
                Bitmap? cover = await WebBoy.DownloadImage(anime.ImageLarge);
                // A 1x1 placeholder keeps image positions and item indexes aligned when a download
                // returns null.
                _imageListSeason.Images.Add(cover ?? new Bitmap(1, 1));
                listViewSeason.Items.Add(new ListViewItem()
                {
                    Text = anime.Title,
                    ImageIndex = count++
                });
            }

            listViewSeason.LargeImageList = _imageListSeason;
        }
    }

    private async Task UpdateUser()
    {
        // With no login, _auth?.Username passes null.
        _user = await BackendComms.GetUser(_auth?.Username);
        if (_user == null)
        {
            ShowError("Fehler beim User abrufen");
            return;
        }

        tabUser.Text = _user.Username;
        userLabel.Text = _user.Username;
        userLabel.Visible = true;
        userLinkLabel.Text = _user.Url;
        userLinkLabel.Visible = true;
        userLabelInfo.Text = StringAssemble.UserInfo(_user);
        userLabelInfo.Visible = true;
        userLabelInfoData.Text = StringAssemble.UserData(_user);
        userLabelInfoData.Visible = true;
        // LoadAsync returns at once and the picture arrives later; with a blank URL the built-in
        // image stays.
        if (!string.IsNullOrWhiteSpace(_user.ImageUrl))
        {
            userImage.LoadAsync(_user.ImageUrl!);
        }
    }

    internal static void ShowError(string text)
    {
        MessageBox.Show(text, "FEHLER", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// The menu item is hidden after a successful login, and this guard also stops repeat
    /// registration.
    /// </summary>
    private async void loginToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        if (_authSucc)
        {
            return;
        }

        List<User>? users = await BackendComms.GetUser();
        if (DoRegister(users!))
        {
            // The user tab is refreshed only when the dialog was not cancelled.
            await UpdateUser();
        }
    }

    /// <returns>true if we registered</returns>
    private bool DoRegister(List<User> users)
    {
        // The dialog receives the current login, which may be null, and the fetched user list.
        var reg = new RegisterWin(_auth, users);
        reg.ShowDialog();
        if (reg.Cancelled)
        {
            reg.Dispose();
            return false;
        }
        // Username and secret are copied into a new Auth before the dialog is disposed.
        _auth = new Auth()
        {
            Username = reg.Auth.Username,
            Secret = reg.Auth.Secret
        };
        loginToolStripMenuItem.Visible = false;

        reg.Dispose();
        
        return true;
    }

    private async void userLinkLabel_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_user?.Url))
        {
            return; // idk how this would happen
        }

        try
        {
            var uri = new Uri(_user.Url);
            // Only http and https links open through the shell, and other schemes are ignored; a
            // malformed URL throws in the Uri constructor and lands in the catch.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return;
            }

            Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            await Console.Error.WriteLineAsync(ex.Message);
        }
    }

    private void logToolStripMenuItem_Click(object? sender, EventArgs e)
    {
        // The log is taken as a snapshot when the window opens, and the dialog is disposed after
        // it closes.
        var log = new LogWin(LogBoy.GetLog());
        log.ShowDialog();
        log.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
        tabControl = new TabControl();
        tabUser = new TabPage();
        userLabelInfoData = new Label();
        userLinkLabel = new LinkLabel();
        userLabelInfo = new Label();
        userLabel = new Label();
        userImage = new PictureBox();
        tabSeason = new TabPage();
        listViewSeason = new ListView();
        tabAddAnime = new TabPage();
        menuStrip = new MenuStrip();
        memeToolStripMenuItem = new ToolStripMenuItem();
        loginToolStripMenuItem = new ToolStripMenuItem();
        logToolStripMenuItem = new ToolStripMenuItem();
        tabControl.SuspendLayout();
        tabUser.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)userImage).BeginInit();
        tabSeason.SuspendLayout();
        menuStrip.SuspendLayout();
        SuspendLayout();
        tabControl.Controls.Add(tabUser);
        tabControl.Controls.Add(tabSeason);
        tabControl.Controls.Add(tabAddAnime);
        tabControl.Dock = DockStyle.Fill;
        tabControl.Location = new Point(0, 24);
        tabControl.Name = "tabControl";
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(984, 837);
        tabControl.TabIndex = 0;
        tabUser.BackColor = Color.FromArgb(64, 64, 64);
        tabUser.Controls.Add(userLabelInfoData);
        tabUser.Controls.Add(userLinkLabel);
        tabUser.Controls.Add(userLabelInfo);
        tabUser.Controls.Add(userLabel);
        tabUser.Controls.Add(userImage);
        tabUser.Location = new Point(4, 24);
        tabUser.Name = "tabUser";
        tabUser.Padding = new Padding(3);
        tabUser.Size = new Size(820, 519);
        tabUser.TabIndex = 0;
        tabUser.Text = "YOURNAME";
        userLabelInfoData.AutoSize = true;
        userLabelInfoData.ForeColor = SystemColors.Control;
        userLabelInfoData.Location = new Point(374, 76);
        userLabelInfoData.Name = "userLabelInfoData";
        userLabelInfoData.Size = new Size(38, 15);
        userLabelInfoData.TabIndex = 4;
        userLabelInfoData.Text = "label1";
        userLabelInfoData.Visible = false;
        userLinkLabel.AutoSize = true;
        userLinkLabel.LinkColor = SystemColors.Highlight;
        userLinkLabel.Location = new Point(264, 51);
        userLinkLabel.Name = "userLinkLabel";
        userLinkLabel.Size = new Size(60, 15);
        userLinkLabel.TabIndex = 3;
        userLinkLabel.TabStop = true;
        userLinkLabel.Text = "linkLabel1";
        userLinkLabel.Visible = false;
        userLinkLabel.VisitedLinkColor = SystemColors.Highlight;
        userLinkLabel.LinkClicked += userLinkLabel_LinkClicked;
        userLabelInfo.AutoSize = true;
        userLabelInfo.ForeColor = SystemColors.Control;
        userLabelInfo.Location = new Point(264, 76);
        userLabelInfo.Name = "userLabelInfo";
        userLabelInfo.Size = new Size(67, 60);
        userLabelInfo.TabIndex = 2;
        userLabelInfo.Text = "MAL ID:\r\nLast online:\r\nLocation:\r\nJoined:";
        userLabelInfo.Visible = false;
        userLabel.AutoSize = true;
        userLabel.Font = new Font("Comic Sans MS", 14F, FontStyle.Bold, GraphicsUnit.Point);
        userLabel.ForeColor = SystemColors.Control;
        userLabel.Location = new Point(264, 18);
        userLabel.Name = "userLabel";
        userLabel.Size = new Size(123, 27);
        userLabel.TabIndex = 1;
        userLabel.Text = "YOURNAME";
        userLabel.Visible = false;
        userImage.ErrorImage = null;
        userImage.Image = (Image)resources.GetObject("userImage.Image");
        userImage.InitialImage = null;
        userImage.Location = new Point(8, 6);
        userImage.Name = "userImage";
        userImage.Size = new Size(250, 250);
        userImage.SizeMode = PictureBoxSizeMode.Zoom;
        userImage.TabIndex = 0;
        userImage.TabStop = false;
        tabSeason.BackColor = SystemColors.ControlDarkDark;
        tabSeason.Controls.Add(listViewSeason);
        tabSeason.Location = new Point(4, 24);
        tabSeason.Name = "tabSeason";
        tabSeason.Padding = new Padding(3);
        tabSeason.Size = new Size(976, 809);
        tabSeason.TabIndex = 1;
        tabSeason.Text = "Season";
        listViewSeason.BackColor = Color.FromArgb(64, 64, 64);
        listViewSeason.BorderStyle = BorderStyle.None;
        listViewSeason.Dock = DockStyle.Fill;
        listViewSeason.ForeColor = SystemColors.Control;
        listViewSeason.GridLines = true;
        listViewSeason.Location = new Point(3, 3);
        listViewSeason.Name = "listViewSeason";
        listViewSeason.ShowGroups = false;
        listViewSeason.Size = new Size(970, 803);
        listViewSeason.TabIndex = 0;
        listViewSeason.TileSize = new Size(300, 64);
        listViewSeason.UseCompatibleStateImageBehavior = false;
        tabAddAnime.BackColor = Color.FromArgb(64, 64, 64);
        tabAddAnime.Location = new Point(4, 24);
        tabAddAnime.Name = "tabAddAnime";
        tabAddAnime.Padding = new Padding(3);
        tabAddAnime.Size = new Size(820, 519);
        tabAddAnime.TabIndex = 2;
        tabAddAnime.Text = "Suchen";
        menuStrip.BackColor = Color.Gray;
        menuStrip.Items.AddRange(new ToolStripItem[] { memeToolStripMenuItem, loginToolStripMenuItem, logToolStripMenuItem });
        menuStrip.Location = new Point(0, 0);
        menuStrip.Name = "menuStrip";
        menuStrip.Size = new Size(984, 24);
        menuStrip.TabIndex = 1;
        menuStrip.Text = "menuStrip";
        memeToolStripMenuItem.Name = "memeToolStripMenuItem";
        memeToolStripMenuItem.Size = new Size(53, 20);
        memeToolStripMenuItem.Text = "Meme";
        loginToolStripMenuItem.Name = "loginToolStripMenuItem";
        loginToolStripMenuItem.Size = new Size(61, 20);
        loginToolStripMenuItem.Text = "Register";
        loginToolStripMenuItem.Click += loginToolStripMenuItem_Click;
        logToolStripMenuItem.Name = "logToolStripMenuItem";
        logToolStripMenuItem.Size = new Size(39, 20);
        logToolStripMenuItem.Text = "Log";
        logToolStripMenuItem.Click += logToolStripMenuItem_Click;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.FromArgb(64, 64, 64);
        ClientSize = new Size(984, 861);
        Controls.Add(tabControl);
        Controls.Add(menuStrip);
        Icon = (Icon)resources.GetObject("$this.Icon");
        Name = "Main";
        Text = "APP - Anime plan program";
        tabControl.ResumeLayout(false);
        tabUser.ResumeLayout(false);
        tabUser.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)userImage).EndInit();
        tabSeason.ResumeLayout(false);
        menuStrip.ResumeLayout(false);
        menuStrip.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
