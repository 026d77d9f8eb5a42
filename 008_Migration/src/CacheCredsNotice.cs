using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;

namespace Migration
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Tells the user that the device will ask for the new account at the next sign-in, before the domain
    /// join (-cache-creds &lt;runbook id&gt; /file:&lt;settings&gt;): the user and domain come from the settings file.
    /// </summary>
    public class CacheCredsNotice : Form
    {
        private readonly Label messageText = new() { Font = new Font("Segoe UI", 11F), Location = new Point(25, 29), Size = new Size(527, 70) };
        private readonly Button okButton = new() { FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 11.25F), Location = new Point(219, 109), Size = new Size(125, 38), Text = "OK" };

        public CacheCredsNotice(MergeDialogModel<Runbook, CacheCredsBranding> model, DomainJoinSettings settings)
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
            Text = model?.Dialog?.WindowTitle?.Get(CultureHolder.Culture) ?? model?.Dialog?.LoginText?.Get(CultureHolder.Culture);
            messageText.Text = model?.Dialog?.MainMessage?.ToReplacedString(model.MergeObject, CultureHolder.Culture)
                ?? $"{settings?.TargetNetBiosName}\\{settings?.InitialUsername}";
            okButton.Text = model?.Dialog?.SaveButton?.Get(CultureHolder.Culture) ?? okButton.Text;
        }
    }
}
