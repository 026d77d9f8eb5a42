using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;

namespace Migration
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Shown while a runbook phase runs (-migration-in-progress &lt;runbook id&gt;); the service ends it.
    /// </summary>
    public class MigrationInProgressForm : Form
    {
        private readonly Label messageText = new() { Font = new Font("Segoe UI", 11F), Location = new Point(25, 29), Size = new Size(527, 90) };

        public MigrationInProgressForm(MergeDialogModel<Runbook, MigrationInProgressBranding> model)
        {
            BackColor = SystemColors.Window;
            ClientSize = new Size(564, 139);
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Controls.Add(messageText);
            Shown += (_, _) => PrivilegeHelper.ApplyHandleAccess(Handle);
            Text = model?.Dialog?.WindowTitle?.Get(CultureHolder.Culture) ?? model?.MergeObject?.Name;
            messageText.Text = model?.Dialog?.MainMessage?.ToReplacedString(model.MergeObject, CultureHolder.Culture);
        }
    }
}
