/*
 * Shows a log string in a read-only, non-wrapping, white-on-black text box that fills a dialog
 * centred over its parent.
 */
namespace APP
{
    public class LogWin : Form
    {
        private System.ComponentModel.IContainer? components;
        private RichTextBox logBox;

        public LogWin(string log)
        {
            InitializeComponent();
            // This runs after InitializeComponent, because logBox only exists once that method has
            // created it.
            this.logBox.Text = log;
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
            logBox = new RichTextBox();
            SuspendLayout();
            logBox.BackColor = Color.Black;
            logBox.Dock = DockStyle.Fill;
            logBox.ForeColor = Color.White;
            logBox.Location = new Point(0, 0);
            logBox.Name = "logBox";
            logBox.ReadOnly = true;
            logBox.Size = new Size(800, 450);
            logBox.TabIndex = 0;
            logBox.Text = "";
            logBox.WordWrap = false;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(64, 64, 64);
            ClientSize = new Size(800, 450);
            Controls.Add(logBox);
            Name = "LogWin";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Log";
            ResumeLayout(false);
        }
    }
}
