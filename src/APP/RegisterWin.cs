/*
 * A dialog that logs an existing user in or registers a new one, choosing by whether the typed
 * name is in the user list passed in. OK checks that both fields are filled and then calls the
 * matching backend method. Only on success does it save the login, set Auth, clear Cancelled and
 * close. Every failure shows an error and leaves the dialog open with its fields intact.
 */
using APP.DTO;
using APP.Utility;

namespace APP
{
    public class RegisterWin : Form
    {
        private readonly List<User> _users;

        private System.ComponentModel.IContainer? components;
        private Label nameLabel;
        private TextBox nameBox;
        private Label secretLabel;
        private TextBox secretBox;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// True until a login or registration succeeds; closing the window leaves it true.
        /// </summary>
        public bool Cancelled { get; private set; } = true;

        /// <summary>
        /// The saved login, once Cancelled is false.
        /// </summary>
        public Auth Auth { get; private set; } = new Auth();

        /// <param name="auth">a saved login that was refused; its username is filled in</param>
        /// <param name="users">the registered users: their names log in, any other name is registered</param>
        public RegisterWin(Auth? auth, List<User> users)
        {
            InitializeComponent();
            _users = users;
            // Only the name of the refused login is prefilled; its secret is not reused, so the
            // user must type it again.
            nameBox.Text = auth?.Username ?? "";
        }

        private async void okButton_Click(object? sender, EventArgs e)
        {
            var auth = new Auth() { Username = nameBox.Text, Secret = secretBox.Text };
            if (string.IsNullOrWhiteSpace(auth.Username) || string.IsNullOrWhiteSpace(auth.Secret))
            {
                Main.ShowError("Name und Secret dürfen nicht leer sein");
                return;
            }

            // The match is exact and case-sensitive; a null list counts every name as new, so that
            // name is registered.
            bool known = _users?.Exists(u => u.Username == auth.Username) == true;
            if (known ? !await BackendComms.Auth(auth.Username, auth.Secret)
                    : !await BackendComms.Register(auth.Username, auth.Secret))
            {
                Main.ShowError(known ? "Falsches Secret" : "Fehler beim Registrieren");
                return;
            }

            // The login is saved before Auth and Cancelled change, so a caller that sees Cancelled
            // false finds it already stored.
            await SaveBoy.SaveAuth(auth);
            Auth = auth;
            Cancelled = false;
            Close();
        }

        private void cancelButton_Click(object? sender, EventArgs e)
        {
            Close();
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
            nameLabel = new Label();
            nameBox = new TextBox();
            secretLabel = new Label();
            secretBox = new TextBox();
            okButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            nameLabel.AutoSize = true;
            nameLabel.ForeColor = SystemColors.Control;
            nameLabel.Location = new Point(12, 15);
            nameLabel.Name = "nameLabel";
            nameLabel.Text = "Name:";
            nameBox.Location = new Point(80, 12);
            nameBox.Name = "nameBox";
            nameBox.Size = new Size(200, 23);
            nameBox.TabIndex = 0;
            secretLabel.AutoSize = true;
            secretLabel.ForeColor = SystemColors.Control;
            secretLabel.Location = new Point(12, 44);
            secretLabel.Name = "secretLabel";
            secretLabel.Text = "Secret:";
            secretBox.Location = new Point(80, 41);
            secretBox.Name = "secretBox";
            secretBox.Size = new Size(200, 23);
            secretBox.TabIndex = 1;
            secretBox.UseSystemPasswordChar = true;
            okButton.Location = new Point(124, 76);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 25);
            okButton.TabIndex = 2;
            okButton.Text = "OK";
            okButton.Click += okButton_Click;
            cancelButton.Location = new Point(205, 76);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 25);
            cancelButton.TabIndex = 3;
            cancelButton.Text = "Abbrechen";
            cancelButton.Click += cancelButton_Click;
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(64, 64, 64);
            ClientSize = new Size(292, 113);
            Controls.Add(nameLabel);
            Controls.Add(nameBox);
            Controls.Add(secretLabel);
            Controls.Add(secretBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "RegisterWin";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Register";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
