using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;

namespace Migration
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Tells the user that the runbook has completed (-runbook-completion-notification &lt;runbook id&gt;).
    /// </summary>
    public class MigrationCompleteForm : Form
    {
        private readonly Label messageText = new() { Font = new Font("Segoe UI", 11F), Location = new Point(25, 29), Size = new Size(527, 70) };
        private readonly Button okButton = new() { FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 11.25F), Location = new Point(219, 109), Size = new Size(125, 38), Text = "OK" };

        public MigrationCompleteForm(MergeDialogModel<Runbook, MigrationCompleteBranding> model, string runbookId)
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
            Text = model?.Dialog?.WindowTitle?.Get(CultureHolder.Culture) ?? model?.MergeObject?.Name ?? runbookId;
            messageText.Text = model?.Dialog?.MainMessage?.ToReplacedString(model.MergeObject, CultureHolder.Culture);
            okButton.Text = model?.Dialog?.OKButton?.Get(CultureHolder.Culture) ?? okButton.Text;
        }
    }
}
