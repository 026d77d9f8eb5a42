namespace Migration
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The message-and-OK window that the completion notice and the cached-credentials notice share:
    /// OK ends the user-session program.
    /// </summary>
    public class NoticeForm : Form
    {
        protected readonly Label messageText = new() { Font = new Font("Segoe UI", 11F), Location = new Point(25, 29), Size = new Size(527, 70) };
        protected readonly Button okButton = new() { FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 11.25F), Location = new Point(219, 109), Size = new Size(125, 38), Text = "OK" };

        public NoticeForm()
        {
            BackColor = SystemColors.Window;
            ClientSize = new Size(564, 159);
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopLevel = true;
            Controls.Add(messageText);
            Controls.Add(okButton);
            okButton.Click += (_, _) => Application.Exit();
            Shown += (_, _) => PrivilegeHelper.ApplyHandleAccess(Handle);
        }
    }
}
